using System;
using System.Threading;

namespace DORRAVEL.IHearYou.Host
{
    /// <summary>
    /// The synchronisation context the host runs commands under, standing in for the phone's UI thread: it counts
    /// the async work started under it (async void commands, awaits that resume on it), so the host can wait until
    /// a step has finished before it prints.
    /// </summary>
    public class WorkTracker : SynchronizationContext
    {
        private int _outstanding;

        public bool IsIdle => Volatile.Read(ref _outstanding) == 0;

        public override void OperationStarted() => Interlocked.Increment(ref _outstanding);

        public override void OperationCompleted() => Interlocked.Decrement(ref _outstanding);

        /// <summary>Continuations run on the thread pool, under this context, and count until they have run.</summary>
        public override void Post(SendOrPostCallback d, object state)
        {
            OperationStarted();
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    Run(() => d(state));
                }
                finally
                {
                    OperationCompleted();
                }
            });
        }

        public override void Send(SendOrPostCallback d, object state) => d(state);

        /// <summary>Runs the action under this context.</summary>
        public void Run(Action action)
        {
            var previous = Current;
            SetSynchronizationContext(this);
            try
            {
                action();
            }
            finally
            {
                SetSynchronizationContext(previous);
            }
        }
    }
}
