/*
 * Counts game time in fixed steps and raises Tick each time Interval is reached. It reschedules
 * itself as a synchronized work item on every Perform. Start and Stop only set flags under a lock.
 * A stopped timer leaves its chain at the next Perform, which keeps at most one pending schedule
 * per timer.
 */
using System;
using Microsoft.Xna.Framework;

namespace BrariTro.Episode1.Components
{
    /// <summary>
    /// Raises Tick every Interval of game time while it is started, on the game's update loop
    /// (it runs as a work item of the scheduler's first worker).
    /// </summary>
    public class XNATimer : IWorkItem
    {
        private readonly Game game;
        private TimeSpan elapsed;
        private bool running;
        /// <summary>
        /// This flag is true while a Perform is pending, so Start does not add a second chain.
        /// </summary>
        private bool scheduled;

        public XNATimer(Game game)
        {
            this.game = game;
        }

        public TimeSpan Interval { get; set; }

        public event EventHandler Tick;

        public void Start()
        {
            lock (this)
            {
                running = true;
                // Restarting resets the count, so the first Tick comes a full Interval later.
                elapsed = TimeSpan.Zero;
                if (!scheduled)
                {
                    scheduled = true;
                    WorkItemScheduler.Current.ScheduleSynchronized(this, 0);
                }
            }
        }

        public void Stop()
        {
            lock (this)
            {
                running = false;
            }
        }

        public void Perform()
        {
            lock (this)
            {
                // Stop does not remove the pending item. This check ends the chain, and clearing
                // the flag lets a later Start schedule it again.
                if (!running)
                {
                    scheduled = false;
                    return;
                }
            }
            // Time advances by the target frame time per Perform rather than by measured time. For
            // example, with a 100 ms Interval and 16.67 ms frames, the sixth Perform reaches
            // 100.02 ms and ticks.
            elapsed += game.TargetElapsedTime;
            if (elapsed >= Interval)
            {
                // The overshoot is discarded, so the ticks drift toward slightly longer than
                // Interval.
                elapsed = TimeSpan.Zero;
                if (Tick != null)
                    Tick(this, EventArgs.Empty);
            }
            WorkItemScheduler.Current.ScheduleSynchronized(this, 0);
        }
    }
}
