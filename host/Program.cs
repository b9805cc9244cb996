using System;

namespace DORRAVEL.IHearYou.Host
{
    /// <summary>
    /// Starts the app as the phone platform would, then lets the user read the current screen and run its
    /// commands. Commands come from standard input, so a run can be scripted; end of input ends the program.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var console = new ConsoleIO(Console.In, Console.Out, echo: Console.IsInputRedirected);
            var setup = new Setup(console, Environment.GetEnvironmentVariable("IHY_DATA_DIR"));
            setup.Start();
            new ConsoleShell(setup).Run();
            return 0;
        }
    }
}
