using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DORRAVEL.IHearYou.Helpers
{
    /// <summary>
    /// Chains every batch of work after the previous batch, so batches run one at a time in call
    /// order.
    /// </summary>
    public class ContinuationTaskDoer : ITaskDoer
    {
        /// <summary>
        /// Starts from a task so the first batch has something to await.
        /// </summary>
        private Task continuationTarget = Task.Factory.StartNew(() => { });

        private object taskLock = new object();

        public ContinuationTaskDoer(Action<Exception> defaultUnhandledExceptionHandler)
        {
            if(defaultUnhandledExceptionHandler == null)
            {
                throw new ArgumentNullException();
            }

            DefaultUnhandledExceptionHandler = defaultUnhandledExceptionHandler;
        }

        public Action<Exception> DefaultUnhandledExceptionHandler { get; }

        /// <summary>
        /// Performs a series of synchronous tasks sequentially on a background worker thread.
        /// Any unhandled exceptions are handled by the default handler.
        /// </summary>
        public Task DoTasks(params Action[] tasks)
        {
            // A handler that always returns false sends every exception to the default handler.
            return DoTasks(ex => false, tasks.AsEnumerable());
        }

        /// <summary>
        /// Performs a series of synchronous tasks sequentially on a background worker thread.
        /// Any unhandled exceptions are handled by the default handler.
        /// </summary>
        public Task DoTasks(IEnumerable<Action> tasks)
        {
            return DoTasks(ex => false, tasks);
        }

        /// <summary>
        /// Performs a series of synchronous tasks sequentially on a background worker thread.
        /// Handles any unhandled exceptions by evaluating the given predicate:
        ///     If <paramref name="handler"/> returns true, the exception will be deemed 'handled'.
        ///     If false, the exception will be handled by the default handler.
        /// </summary>
        public Task DoTasks(Func<Exception, bool> handler, params Action[] tasks)
        {
            return DoTasks(handler, tasks.AsEnumerable());
        }
        
        /// <summary>
        /// Performs a series of asynchronous tasks sequentially on a background worker thread.
        /// Any unhandled exceptions are handled by the default handler.
        /// </summary>
        public Task DoAsyncTasks(params Func<Task>[] tasks)
        {
            return DoAsyncTasks(ex => false, tasks);
        }

        /// <summary>
        /// Performs a series of asynchronous tasks sequentially on a background worker thread.
        /// Handles any unhandled exceptions by evaluating the given predicate:
        ///     If <paramref name="handler"/> returns true, the exception will be deemed 'handled'.
        ///     If false, the exception will be handled by the default handler.
        /// </summary>
        public Task DoAsyncTasks(Func<Exception, bool> handler, params Func<Task>[] tasks)
        {
            return DoAsyncTasks(handler, tasks.AsEnumerable());
        }

        /// <summary>
        /// Performs a series of synchronous tasks sequentially on a background worker thread.
        /// Handles any unhandled exceptions by evaluating the given predicate:
        ///     If <paramref name="handler"/> returns true, the exception will be deemed 'handled'.
        ///     If false, the exception will be handled by the default handler.
        /// </summary>
        public Task DoTasks(Func<Exception, bool> handler, IEnumerable<Action> tasks)
        {
            // Each action runs on a thread-pool thread via Task.Run, and is only started when its
            // turn comes.
            return DoAsyncTasks(handler, tasks.Select(a => (Func<Task>)(() => Task.Run(a))));
        }

        /// <summary>
        /// Performs a series of asynchronous tasks sequentially on a background worker thread.
        /// Handles any unhandled exceptions by evaluating the given predicate:
        ///     If <paramref name="handler"/> returns true, the exception will be deemed 'handled'.
        ///     If false, the exception will be handled by the default handler.
        /// </summary>
        public Task DoAsyncTasks(Func<Exception, bool> handler, IEnumerable<Func<Task>> tasks)
        {
            // Reading and replacing the chain target under the lock keeps two callers from both
            // continuing from the same task.
            lock (taskLock)
            {
                // ContinueWithAsync reads the current target synchronously before its first await,
                // so it captures the previous batch before this assignment replaces it.
                continuationTarget = ContinueWithAsync(handler, tasks);
                return continuationTarget;
            }
        }

        private async Task ContinueWithAsync(Func<Exception, bool> exceptionHandler, IEnumerable<Func<Task>> tasksToBeExecuted)
        {
            // ConfigureAwait(false) keeps later tasks off the caller's synchronisation context.
            // A faulted earlier batch is not this batch's failure, so its exception is not rethrown here.
            try { await continuationTarget.ConfigureAwait(false); } catch { }
            foreach (var task in tasksToBeExecuted)
            {
                try
                {
                    // An exception from one task does not stop the rest of the batch.
                    await task().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    var isHandled = false;
                    try
                    {
                        isHandled = exceptionHandler(ex);
                    }
                    catch
                    {
                        // A handler that throws counts as not handled, so the original exception
                        // still reaches the default handler.
                        isHandled = false;
                    }
                    if (!isHandled)
                    {
                        // If the default handler throws, the rest of the batch is skipped and the
                        // returned task faults; later batches still run because they ignore the
                        // fault of the batch they wait for.
                        DefaultUnhandledExceptionHandler(ex);
                    }
                }
            }
        }
    }
}
