// Stands in for the phone's network indicator: counts the app's HTTP requests in flight
// (System.Net.Http's diagnostic events), so the screen is printed only after they have
// answered, like a person who waits for the spinner to stop before reading the page.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace StandIn.Host
{
    internal sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        private readonly MainThread _main;
        private int _inFlight;
        private IDisposable _all;

        public HttpWatch(MainThread main)
        {
            _main = main;
        }

        public int InFlight => Math.Max(0, Volatile.Read(ref _inFlight));

        public void Start()
        {
            _all = DiagnosticListener.AllListeners.Subscribe(this);
        }

        void IObserver<DiagnosticListener>.OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                listener.Subscribe(this, (name, a, b) => true);
        }

        void IObserver<KeyValuePair<string, object>>.OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key == "System.Net.Http.HttpRequestOut.Start")
            {
                Interlocked.Increment(ref _inFlight);
                _main.MarkActivity();
            }
            else if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
            {
                Interlocked.Decrement(ref _inFlight);
                _main.MarkActivity();
            }
        }

        void IObserver<DiagnosticListener>.OnCompleted()
        {
        }

        void IObserver<DiagnosticListener>.OnError(Exception error)
        {
        }

        void IObserver<KeyValuePair<string, object>>.OnCompleted()
        {
        }

        void IObserver<KeyValuePair<string, object>>.OnError(Exception error)
        {
        }
    }
}
