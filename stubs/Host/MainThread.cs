// Stands in for Android's main (UI) thread with its Looper and Handler, which the
// Xamarin.Forms Android platform uses for Device.BeginInvokeOnMainThread, Device.StartTimer,
// the animation ticker and the SynchronizationContext that brings UI awaits back.
// One dedicated thread runs a queue; any thread (a test's, stdin's) can post to it and wait.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;

namespace StandIn.Host
{
    /// <summary>The phone's main thread: a dedicated thread running posted work in order.</summary>
    public sealed class MainThread
    {
        private sealed class WorkItem
        {
            public Action Action;
            public bool Quiet;
        }

        private readonly BlockingCollection<WorkItem> _queue = new BlockingCollection<WorkItem>();
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private readonly Thread _thread;
        private long _lastActivityMs;
        private int _pendingLoud;
        private volatile bool _busyLoud;
        private volatile bool _busy;

        /// <summary>Raised (on the main thread) for an exception thrown by posted work.</summary>
        public event Action<Exception> UnhandledException;

        public MainThread()
        {
            _thread = new Thread(Run) { Name = "Main", IsBackground = true };
            _thread.Start();
        }

        /// <summary>True on the main thread itself.</summary>
        public bool IsCurrent => Thread.CurrentThread == _thread;

        /// <summary>True while the main thread is running work (or is blocked inside it).</summary>
        public bool IsBusy => _busy;

        /// <summary>Milliseconds since anything happened: work posted, started or ended, a dialog shown.</summary>
        public long QuietForMs => _clock.ElapsedMilliseconds - Interlocked.Read(ref _lastActivityMs);

        /// <summary>Notes that something happened, so waiting for quiet starts over.</summary>
        public void MarkActivity()
        {
            Interlocked.Exchange(ref _lastActivityMs, _clock.ElapsedMilliseconds);
        }

        /// <summary>Queues work. Quiet work (animation frames) does not count as activity.</summary>
        public void Post(Action action, bool quiet = false)
        {
            if (action == null) return;
            if (!quiet)
            {
                Interlocked.Increment(ref _pendingLoud);
                MarkActivity();
            }
            _queue.Add(new WorkItem { Action = action, Quiet = quiet });
        }

        /// <summary>Runs work on the main thread and waits for it (inline when already there).
        /// Exceptions are rethrown to the caller. Returns false when the timeout ran out first.</summary>
        public bool Invoke(Action action, int timeoutMs = Timeout.Infinite)
        {
            if (IsCurrent)
            {
                action();
                return true;
            }
            Exception error = null;
            var done = new ManualResetEventSlim(false);
            Post(() =>
            {
                try { action(); }
                catch (Exception e) { error = e; }
                finally { done.Set(); }
            });
            if (!done.Wait(timeoutMs)) return false;
            if (error != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            return true;
        }

        /// <summary>
        /// Waits until the main thread has been idle, with nothing queued, for settleMs; or, when
        /// a dialog is waiting for the user, until nothing has happened for settleMs even if the
        /// main thread is blocked (the app may be waiting on that dialog). backgroundBusy (requests
        /// in flight) also holds it off. Gives up after maxWaitMs.
        /// </summary>
        public bool WaitQuiet(int settleMs, int maxWaitMs, Func<bool> dialogPending = null, Func<bool> backgroundBusy = null)
        {
            var sw = Stopwatch.StartNew();
            while (true)
            {
                bool quietLongEnough = QuietForMs >= settleMs;
                if (quietLongEnough && Volatile.Read(ref _pendingLoud) == 0 && !_busyLoud
                    && (backgroundBusy == null || !backgroundBusy()))
                    return true;
                if (quietLongEnough && dialogPending != null && dialogPending()) return true;
                if (sw.ElapsedMilliseconds >= maxWaitMs) return false;
                Thread.Sleep(10);
            }
        }

        private void Run()
        {
            SynchronizationContext.SetSynchronizationContext(new MainSynchronizationContext(this));
            foreach (var item in _queue.GetConsumingEnumerable())
            {
                _busy = true;
                if (!item.Quiet)
                {
                    _busyLoud = true;
                    Interlocked.Decrement(ref _pendingLoud);
                    MarkActivity();
                }
                try
                {
                    item.Action();
                }
                catch (Exception e)
                {
                    try { UnhandledException?.Invoke(e); } catch { }
                }
                finally
                {
                    if (!item.Quiet)
                    {
                        MarkActivity();
                        _busyLoud = false;
                    }
                    _busy = false;
                    // Work may have changed the current SynchronizationContext; put ours back.
                    if (!(SynchronizationContext.Current is MainSynchronizationContext))
                        SynchronizationContext.SetSynchronizationContext(new MainSynchronizationContext(this));
                }
            }
        }

        /// <summary>Like Android's UI SynchronizationContext: awaits on the main thread come back to it.</summary>
        private sealed class MainSynchronizationContext : SynchronizationContext
        {
            private readonly MainThread _main;

            public MainSynchronizationContext(MainThread main)
            {
                _main = main;
            }

            public override void Post(SendOrPostCallback d, object state) => _main.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => _main.Invoke(() => d(state));

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
