// Stand-in for the control server and its SOAP services: the console entry that runs ControlServer and prints what it receives.
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;

namespace ServerStandIn
{
    internal static class Program
    {
        /// <summary>The environment variable read for the port when no argument gives one.</summary>
        private const string PortVariable = "CONTROL_SERVER_PORT";

        private const int DefaultPort = 5080;

        /// <summary>Port: the first argument, else CONTROL_SERVER_PORT, else 5080. Runs until Ctrl+C or SIGTERM.</summary>
        private static void Main(string[] args)
        {
            string text = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable(PortVariable);
            int port = string.IsNullOrEmpty(text) ? DefaultPort : int.Parse(text, CultureInfo.InvariantCulture);

            using var stop = new ManualResetEventSlim();
            using var server = new ControlServer();
            server.Received += line => Console.WriteLine(line.Length <= 600 ? line : line.Substring(0, 600) + $"… ({line.Length} chars)");
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            using var terminate = PosixSignalRegistration.Create(PosixSignal.SIGTERM, context =>
            {
                context.Cancel = true;
                stop.Set();
            });

            server.Start(port);
            Console.WriteLine($"listening on {server.Address} (Ctrl+C stops)");
            stop.Wait();
            server.Stop();
            Console.WriteLine("stopped");
        }
    }
}
