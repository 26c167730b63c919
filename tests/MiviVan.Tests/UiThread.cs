using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;

namespace MiviVan.Tests
{
    // Word's UI thread in the tests: a click runs on the test's thread, and what the add-in posts back runs there
    // one step at a time, as the dispatcher runs it; an exception that an async void handler posts is thrown here.
    internal sealed class UiThread : SynchronizationContext
    {
        private readonly BlockingCollection<Action> _steps = new BlockingCollection<Action>();
        private int _pending;

        internal TimeSpan LongestStep { get; private set; }

        public override void Post(SendOrPostCallback callback, object state)
        {
            _steps.Add(() => callback(state));
        }

        public override void OperationStarted()
        {
            Interlocked.Increment(ref _pending);
        }

        public override void OperationCompleted()
        {
            // Posted, not decremented here, so a Take() blocked in Run wakes up and sees the count
            // fall.
            _steps.Add(() => Interlocked.Decrement(ref _pending));
        }

        // runs the click and each step it posts until every async void method it started has ended
        internal void Run(Action click)
        {
            var previous = Current;
            SetSynchronizationContext(this);
            try
            {
                Step(click);
                // A click that starts no async void method leaves _pending at 0, and Run returns
                // after it.
                while (Volatile.Read(ref _pending) > 0)
                {
                    // Take blocks until something is posted.
                    Step(_steps.Take());
                }
            }
            finally
            {
                // The previous context is restored even when a step throws.
                SetSynchronizationContext(previous);
            }
        }

        private void Step(Action step)
        {
            var watch = Stopwatch.StartNew();
            step();
            if (watch.Elapsed > LongestStep)
            {
                LongestStep = watch.Elapsed;
            }
        }
    }
}
