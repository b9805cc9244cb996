using System;
using System.Threading;
using MvvmCross.Platform.Core;

namespace DORRAVEL.IHearYou.Host
{
    /// <summary>
    /// The synchronisation context the host runs commands under, standing in for the phone's UI thread: it counts
    /// the async work started under it (async void commands, awaits that resume on it), so the host can wait until
    /// a step has finished before it prints. Like a UI thread, it runs one piece of work at a time: the user's steps,
    /// continuations and property-change notices raised from background tasks take turns.
    /// </summary>
    public class WorkTracker : SynchronizationContext, IMvxMainThreadDispatcher
    {
        private readonly object _uiThread = new object();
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

        /// <summary>Runs the action under this context, when no other work is running under it.</summary>
        public void Run(Action action)
        {
            lock (_uiThread)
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

        public bool RequestMainThreadAction(Action action)
        {
            Run(action);
            return true;
        }
    }
}
