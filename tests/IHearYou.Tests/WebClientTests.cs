/*
 * Calls the generated SOAP clients over BasicHttpBinding against a ControlServer run in the same
 * process. Call turns their event-based async methods into awaitable calls. Each test starts its
 * own server, builds the endpoint from server.Address plus the service file name, and checks what
 * the server stored or returns.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using DORRAVEL.IHearYou.Web;
using ServerStandIn;
using Xunit;

namespace DORRAVEL.IHearYou.Tests
{
    /// <summary>The generated SOAP clients, built as a caller would, against the server stand-in run in-process.</summary>
    public class WebClientTests
    {
        [Fact]
        public async Task InsertedCalibrationsAreCountedAndReadBackBySerialNumber()
        {
            using var server = new ControlServer();
            server.Start(0);
            var client = new CalibrationDataServiceClient(new BasicHttpBinding(),
                new EndpointAddress(server.Address + "CalibrationDataService.svc"));
            // Two of the three calibrations share serial number 77, and each insert is awaited
            // before the next starts, so their order is fixed.
            foreach (var calibration in new[]
                     {
                         new Calibration { SerialNumber = 77, Tube = 2, GainCals = new[] { 10, -3 } },
                         new Calibration { SerialNumber = 78, Tube = 9 },
                         new Calibration { SerialNumber = 77, Tube = 3 }
                     })
            {
                await Call<AsyncCompletedEventArgs>(h => client.InsertCalibrationCompleted += h,
                    h => client.InsertCalibrationCompleted -= h, () => client.InsertCalibrationAsync(calibration));
            }

            var count = await Call<CountCalibrationsBySerialNumberCompletedEventArgs>(h => client.CountCalibrationsBySerialNumberCompleted += h,
                h => client.CountCalibrationsBySerialNumberCompleted -= h, () => client.CountCalibrationsBySerialNumberAsync(77));
            var back = (await Call<GetCalibrationsBySerialNumberCompletedEventArgs>(h => client.GetCalibrationsBySerialNumberCompleted += h,
                h => client.GetCalibrationsBySerialNumberCompleted -= h, () => client.GetCalibrationsBySerialNumberAsync(77))).Result;

            // Only the two entries for 77 count, they come back in insert order with tubes 2 and
            // 3, and the gain array survives the round trip.
            Assert.Equal(2, count.Result);
            Assert.Equal(new[] { 2, 3 }, back.Select(c => c.Tube));
            Assert.Equal(new[] { 10, -3 }, back[0].GainCals);
        }

        [Fact]
        public async Task OneWayErrorEmailReachesTheServer()
        {
            using var server = new ControlServer();
            server.Start(0);
            var client = new Service1Client(new BasicHttpBinding(), new EndpointAddress(server.Address + "Service1.svc"));

            await Call<AsyncCompletedEventArgs>(h => client.SendIHearYouErrorEmailCompleted += h,
                h => client.SendIHearYouErrorEmailCompleted -= h, () => client.SendIHearYouErrorEmailAsync("trace <1>"));

            // The text reaches the server exactly as sent, angle brackets included.
            Assert.Equal(new[] { "trace <1>" }, server.ErrorEmails);
        }

        /// <summary>Starts one event-based call and waits for its Completed event (raised on another thread).</summary>
        private static async Task<T> Call<T>(Action<EventHandler<T>> subscribe, Action<EventHandler<T>> unsubscribe, Action start)
            where T : AsyncCompletedEventArgs
        {
            // Continuations run asynchronously, so the awaiting test does not resume on the thread
            // that raised Completed.
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            EventHandler<T> handler = (sender, e) => done.TrySetResult(e);
            // Subscribing before start means a call that completes at once is not missed.
            subscribe(handler);
            start();
            // If no event arrives within 30 seconds, the wait throws TimeoutException and the test
            // fails.
            T result = await done.Task.WaitAsync(TimeSpan.FromSeconds(30));
            // Removing the handler keeps it from seeing the Completed events of later calls on the
            // same client.
            unsubscribe(handler);
            // A server fault arrives in Error rather than as a thrown exception, so it is checked
            // here for every call.
            Assert.Null(result.Error);
            return result;
        }
    }
}
