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
            lock (locker)
            {
                if (running)
                {
                    return;
                }
                running = true;
            }
            action();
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
            lock (locker)
            {
                if (subRunning)
                {
                    return;
                }
                subRunning = true;
            }
            action();
        }

        public static void SubOnComplete()
        {
            lock (locker)
            {
                subRunning = false;
            }
        }
    }
}
