/*
 * Wraps a callback and up to three arguments as an IWorkItem, so schedulers can run them later
 * through Perform. The arguments are stored when the item is built and passed when it runs. Only
 * the three-argument form returns itself to a pool afterwards.
 */
using System;
using System.Collections.Generic;

namespace BrariTro.Episode1.Components
{
    public class WorkItem : IWorkItem
    {
        public Action Callback { get; set; }

        public void Perform()
        {
            Callback();
        }
    }

    public class WorkItem1<T> : IWorkItem
    {
        public Action<T> Callback { get; set; }
        public T Arg1 { get; set; }

        public void Perform()
        {
            Callback(Arg1);
        }
    }

    public class WorkItem2<T1, T2> : IWorkItem
    {
        public Action<T1, T2> Callback { get; set; }
        public T1 Arg1 { get; set; }
        public T2 Arg2 { get; set; }

        public void Perform()
        {
            Callback(Arg1, Arg2);
        }
    }

    /// <summary>
    /// A work item that goes back to its Pool once performed.
    /// </summary>
    public class WorkItem3<T1, T2, T3> : IWorkItem
    {
        public Action<T1, T2, T3> Callback { get; set; }
        public T1 Arg1 { get; set; }
        public T2 Arg2 { get; set; }
        public T3 Arg3 { get; set; }
        public Queue<WorkItem3<T1, T2, T3>> Pool { get; set; }

        public void Perform()
        {
            // The item goes back to the pool only after the callback returns. Its Arg values are
            // not cleared, so they stay referenced until the item is reused.
            Callback(Arg1, Arg2, Arg3);
            if (Pool != null)
            {
                // The pool is locked because items may be taken from it and returned to it on
                // different threads.
                lock (Pool)
                {
                    Pool.Enqueue(this);
                }
            }
        }
    }
}
