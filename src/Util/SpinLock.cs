namespace BrariTro.Util
{
    /// <summary>
    /// A lock that spins the given number of times before it yields the thread.
    /// </summary>
    public class SpinLock
    {
        private int locked;
        private readonly int spins;

        public SpinLock(int spins)
        {
            this.spins = spins;
        }

        public void Lock()
        {
            int n = 0;
            while (System.Threading.Interlocked.CompareExchange(ref locked, 1, 0) != 0)
            {
                if (++n >= spins)
                {
                    System.Threading.Thread.Yield();
                    n = 0;
                }
            }
        }

        public void Unlock()
        {
            System.Threading.Volatile.Write(ref locked, 0);
        }
    }
}
