using System;
using System.IO;

namespace DORRAVEL.IHearYou.Host
{
    /// <summary>
    /// The one input and output of the host: the shell and the dialogs read their answers from the same lines,
    /// in order. Scripted input is echoed so a transcript reads like a session.
    /// </summary>
    public class ConsoleIO
    {
        private readonly TextReader _input;
        private readonly bool _echo;
        private readonly object _readLock = new object();

        public ConsoleIO(TextReader input, TextWriter output, bool echo)
        {
            _input = input;
            Output = TextWriter.Synchronized(output);
            _echo = echo;
        }

        public TextWriter Output { get; }

        public void WriteLine(string text) => Output.WriteLine(text);

        /// <summary>Prints the prompt and reads one line; null at the end of input.</summary>
        public string Ask(string prompt)
        {
            lock (_readLock)
            {
                Output.Write(prompt);
                var line = _input.ReadLine();
                if (_echo)
                    Output.WriteLine(line ?? "<end of input>");
                return line;
            }
        }
    }
}
