// Calls each operation of the two SOAP clients of src/IHearYou/Web against a server (first argument, default
// http://127.0.0.1:5080/), building each client as a caller would: new XClient(new BasicHttpBinding(), new EndpointAddress(...)).
using System;
using System.ComponentModel;
using System.ServiceModel;
using System.Threading.Tasks;
using DORRAVEL.IHearYou.Web;

namespace WebClients
{
    internal static class Program
    {
        private static async Task<int> Main(string[] args)
        {
            var server = new Uri(args.Length > 0 ? args[0] : "http://127.0.0.1:5080/");
            var calibrations = new CalibrationDataServiceClient(new BasicHttpBinding(),
                new EndpointAddress(new Uri(server, "CalibrationDataService.svc")));
            var errors = new Service1Client(new BasicHttpBinding(), new EndpointAddress(new Uri(server, "Service1.svc")));
            // One serial number is used for both inserts and for the get and count calls, so the
            // queries ask for the records this run just sent.
            const int serial = 40123;
            try
            {
                foreach (int tube in new[] { 1, 2 })
                {
                    // The tube number varies the arrays so the two records can be told apart when
                    // printed back. Tube 1 sends gains [11, 11, 12] and outputs [100, 100]; tube 2
                    // sends gains [12, 11, 12] and outputs [100, 99].
                    var calibration = new Calibration
                    {
                        SerialNumber = serial, Tube = tube, GainReference = 90, MicSensitivity = -38,
                        GainCals = new[] { 10 + tube, 11, 12 }, OutputCals = new[] { 100, 101 - tube }
                    };
                    // An event cannot be passed as a value, so each call hands Call two lambdas
                    // that attach and detach its handler, plus a lambda that starts the operation.
                    await Call<AsyncCompletedEventArgs>(h => calibrations.InsertCalibrationCompleted += h,
                        h => calibrations.InsertCalibrationCompleted -= h, () => calibrations.InsertCalibrationAsync(calibration));
                    Console.WriteLine($"InsertCalibration: serial {serial}, tube {tube}: sent");
                }

                var got = await Call<GetCalibrationsBySerialNumberCompletedEventArgs>(h => calibrations.GetCalibrationsBySerialNumberCompleted += h,
                    h => calibrations.GetCalibrationsBySerialNumberCompleted -= h, () => calibrations.GetCalibrationsBySerialNumberAsync(serial));
                // got.Result is only read after Call has returned, and Call has already thrown if
                // the operation reported an error.
                Console.WriteLine($"GetCalibrationsBySerialNumber({serial}): {got.Result.Length} calibration(s)");
                foreach (var c in got.Result)
                {
                    Console.WriteLine($"  serial {c.SerialNumber}, tube {c.Tube}, gain reference {c.GainReference}, mic sensitivity {c.MicSensitivity}, "
                                      + $"gains [{string.Join(", ", c.GainCals)}], outputs [{string.Join(", ", c.OutputCals)}]");
                }

                var count = await Call<CountCalibrationsBySerialNumberCompletedEventArgs>(h => calibrations.CountCalibrationsBySerialNumberCompleted += h,
                    h => calibrations.CountCalibrationsBySerialNumberCompleted -= h, () => calibrations.CountCalibrationsBySerialNumberAsync(serial));
                Console.WriteLine($"CountCalibrationsBySerialNumber({serial}): {count.Result}");

                await Call<AsyncCompletedEventArgs>(h => errors.SendIHearYouErrorEmailCompleted += h,
                    h => errors.SendIHearYouErrorEmailCompleted -= h, () => errors.SendIHearYouErrorEmailAsync("Example error report: <none>"));
                Console.WriteLine("SendIHearYouErrorEmail: sent");
                return 0;
            }
            catch (Exception e)
            {
                // The first failing call ends the run, so any later operations are skipped. The
                // exit code is 1, against 0 when every call succeeds.
                Console.Error.WriteLine($"failed: {e.GetType().Name}: {e.Message}");
                return 1;
            }
        }

        /// <summary>
        /// Starts one event-based call and waits for its Completed event, which is raised on a thread-pool thread;
        /// a transport error or SOAP fault is thrown.
        /// </summary>
        private static async Task<T> Call<T>(Action<EventHandler<T>> subscribe, Action<EventHandler<T>> unsubscribe, Action start)
            where T : AsyncCompletedEventArgs
        {
            // RunContinuationsAsynchronously stops the awaiting code from running inline inside
            // TrySetResult on the thread that raises the Completed event.
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            // TrySetResult ignores any further raise of the event rather than throwing.
            EventHandler<T> handler = (sender, e) => done.TrySetResult(e);
            // The handler is attached before the call starts, so a completion raised straight away
            // is not missed.
            subscribe(handler);
            try
            {
                start();
                // WaitAsync throws a TimeoutException after 30 seconds of waiting. It only stops
                // the waiting; nothing here cancels the call itself.
                T result = await done.Task.WaitAsync(TimeSpan.FromSeconds(30));
                if (result.Error != null)
                {
                    throw result.Error;
                }

                return result;
            }
            finally
            {
                // Detaching in finally keeps handlers from piling up on the client's event; the
                // insert loop raises the same event twice on one client.
                unsubscribe(handler);
            }
        }
    }
}
