using System;
using System.IO;
using System.Linq;
using DORRAVEL.IHearYou.Host;
using MvvmCross.Core.ViewModels;
using Xunit;

// The host's setup fills one process-wide container, so tests that start it run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DORRAVEL.IHearYou.Tests
{
    /// <summary>
    /// The program started through the host's Setup, as it joins itself, with the answers to its dialogs given in
    /// advance; commands go through the host's console shell.
    /// </summary>
    public sealed class HostSession : IDisposable
    {
        private readonly StringWriter _output = new StringWriter();

        public HostSession(string dialogAnswers = "", string dataFolder = null)
        {
            DataFolder = dataFolder ?? Path.Combine(Path.GetTempPath(), "ihy-tests-" + Guid.NewGuid().ToString("N"));
            Setup = new Setup(new ConsoleIO(new StringReader(dialogAnswers), _output, echo: false), DataFolder);
            Setup.Start(_output);
            Shell = new ConsoleShell(Setup);
        }

        public Setup Setup { get; }
        public ConsoleShell Shell { get; }
        public string DataFolder { get; }

        /// <summary>Everything printed so far: dialogs, crash reports.</summary>
        public string Output => _output.ToString();

        public IMvxViewModel Screen => Setup.Presenter.Current;

        /// <summary>Runs shell commands one after another and returns what the last printed.</summary>
        public string Run(params string[] commands)
        {
            string printed = null;
            foreach (var command in commands)
                printed = Shell.Execute(command);
            return printed;
        }

        /// <summary>Connects through Home's Connect, with the programmer already paired.</summary>
        public HostSession Connected()
        {
            Setup.Adapter.Programmers.Single().Paired = true;
            Run("go Home", "run ToggleConnection");
            return this;
        }

        /// <summary>Lets the work the session started finish before its data folder goes, so none of it reaches the next test.</summary>
        public void Dispose()
        {
            Setup.WaitForIdle();
            if (Directory.Exists(DataFolder))
                Directory.Delete(DataFolder, true);
        }
    }
}
