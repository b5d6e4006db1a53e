/*
 * Queues work items from any thread and runs them once on the game thread during the next Update.
 */
using System.Collections.Generic;
using BrariTro.Episode1.Components;
using Microsoft.Xna.Framework;

namespace BrariTro.Episode1.Utils
{
    /// <summary>
    /// Performs each scheduled work item once, on the next update of the game thread.
    /// </summary>
    public class OneTimeWorker : GameComponent
    {
        private readonly Queue<IWorkItem> items = new Queue<IWorkItem>();

        public OneTimeWorker(Game game)
            : base(game)
        {
        }

        public void Schedule(IWorkItem item)
        {
            lock (items)
            {
                items.Enqueue(item);
            }
        }

        public override void Update(GameTime gameTime)
        {
            IWorkItem[] due;
            lock (items)
            {
                // Items are copied and cleared under the lock, then run outside it. Items
                // scheduled during Perform wait for the next update, and other threads are not
                // blocked while items run.
                due = items.ToArray();
                items.Clear();
            }
            foreach (IWorkItem item in due)
            {
                item.Perform();
            }
        }
    }
}
