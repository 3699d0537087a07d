using System;

namespace MinnanoMeishi
{
    /// <summary>
    /// Guards against double taps: CanInvoke runs its action only while no guarded action is
    /// running, and drops it otherwise. The action, or the navigation it ends with, releases the
    /// guard through OnComplete. SubCanInvoke/SubOnComplete are a second, independent guard.
    /// </summary>
    public static class ProcessManager
    {
        private static readonly object locker = new object();
        private static bool running;
        private static bool subRunning;

        public static void CanInvoke(Action action)
        {
            if (Enter(ref running))
            {
                action();
            }
        }

        public static void OnComplete()
        {
            lock (locker)
            {
                running = false;
            }
        }

        public static void SubCanInvoke(Action action)
        {
            if (Enter(ref subRunning))
            {
                action();
            }
        }

        public static void SubOnComplete()
        {
            lock (locker)
            {
                subRunning = false;
            }
        }

        /// <summary>
        /// Takes the guard if it is free.
        /// </summary>
        private static bool Enter(ref bool busy)
        {
            lock (locker)
            {
                if (busy)
                {
                    return false;
                }
                busy = true;
                return true;
            }
        }
    }
}
