/*
 * Holds one OneTimeWorker per priority level and hands each work item to the worker at that index,
 * from 0 up to MaxPriority. The scheduler built most recently becomes the static Current.
 */
using Microsoft.Xna.Framework;
using BrariTro.Episode1.Utils;
using BrariTro.Util;

namespace BrariTro.Episode1.Components
{
    public class WorkItemScheduler
    {
        public OneTimeWorker[] Workers { get; private set; }
        public int MaxPriority
        {
            get
            {
                return Workers.Length - 1;
            }
        }
        public OneTimeWorker LastWorker
        {
            get
            {
                return Workers[Workers.Length - 1];
            }
        }
        SpinLock spinlock;
        internal WorkItemScheduler(Game game,int priorities)
        {
            Workers= new OneTimeWorker[priorities];
            for(int i =0;i<priorities;i++)
            {
                Workers[i]=new OneTimeWorker(game);
            }
            spinlock = new SpinLock(100);
            Current = this;
        }
        public static WorkItemScheduler Current { get; private set; }
        public void Schedule(IWorkItem wi, int priority)
        {
            Workers[priority].Schedule(wi);
        }
        /// <summary>
        /// Same hand-off as Schedule, but wrapped in spinlock so callers of this method are
        /// serialised against each other; Schedule takes no lock.
        /// </summary>
        public void ScheduleSynchronized(IWorkItem wi, int priority)
        {
            spinlock.Lock();
            Workers[priority].Schedule(wi);
            spinlock.Unlock();
        }
    }
}
