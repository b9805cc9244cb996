/*
 * Checks ContinuationTaskDoer. Each DoTasks or DoAsyncTasks call is a batch that starts only after
 * earlier batches finish. A failure that the batch's own filter accepts is dropped, and any other
 * failure goes to the handler passed to the constructor. A handler that throws fails only its own
 * batch.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DORRAVEL.IHearYou.Helpers;
using Xunit;

namespace DORRAVEL.IHearYou.Tests
{
    public class TaskDoerTests
    {
        [Fact]
        public async Task BatchesRunOneAtATimeInCallOrder()
        {
            var log = new ConcurrentQueue<string>();
            var doer = new ContinuationTaskDoer(ex => { });
            // The 50 ms sleep means b1 would be logged before a1 if the second batch did not wait
            // for the first.
            var first = doer.DoTasks(() => { Thread.Sleep(50); log.Enqueue("a1"); }, () => log.Enqueue("a2"));
            var second = doer.DoAsyncTasks(async () => { await Task.Delay(1); log.Enqueue("b1"); });
            await Task.WhenAll(first, second);
            Assert.Equal(new[] { "a1", "a2", "b1" }, log);
        }

        [Fact]
        public async Task UnhandledFailureGoesToDefaultHandlerAndBatchGoesOn()
        {
            var unhandled = new List<Exception>();
            var doer = new ContinuationTaskDoer(unhandled.Add);
            var ran = false;
            // The filter accepts only TimeoutException. The InvalidOperationException reaches the
            // default handler, and the last task still runs.
            await doer.DoTasks(ex => ex is TimeoutException,
                () => throw new TimeoutException(),
                () => throw new InvalidOperationException("lost"),
                () => ran = true);
            Assert.True(ran);
            Assert.IsType<InvalidOperationException>(Assert.Single(unhandled));
        }

        [Fact]
        public async Task LaterBatchesRunAfterTheDefaultHandlerThrows()
        {
            // The handler rethrows, so the failing batch faults with the handler's exception, and
            // the next batch still runs.
            var doer = new ContinuationTaskDoer(ex => throw new InvalidOperationException("handler failed", ex));
            var failed = doer.DoTasks(() => throw new TimeoutException());
            var ran = false;
            var later = doer.DoTasks(() => ran = true);
            await Assert.ThrowsAsync<InvalidOperationException>(() => failed);
            await later;
            Assert.True(ran);
        }
    }
}
