/*
 * Runs batches of synchronous actions or asynchronous task factories as one Task, with overloads
 * that take an exception handler returning bool.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DORRAVEL.IHearYou.Helpers
{
    public interface ITaskDoer
    {
        Task DoTasks(params Action[] tasks);

        Task DoTasks(IEnumerable<Action> tasks);

        Task DoTasks(Func<Exception, bool> handler, params Action[] tasks);

        Task DoTasks(Func<Exception, bool> handler, IEnumerable<Action> tasks);

        Task DoAsyncTasks(params Func<Task>[] tasks);

        Task DoAsyncTasks(Func<Exception, bool> handler, IEnumerable<Func<Task>> tasks);

        Task DoAsyncTasks(Func<Exception, bool> handler, params Func<Task>[] tasks);

        /// <summary>
        /// An exception handler exposed for callers of these overloads.
        /// </summary>
        Action<Exception> DefaultUnhandledExceptionHandler { get; }
    }
}
