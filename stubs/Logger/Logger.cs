// Stand-in for the maker's DORRAVEL.Logger library (not served): log levels, the logger interface, an in-memory
// ring of recent lines that the host hands to the crash reporter, and the static logger writing to the same ring.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace DORRAVEL.Logger
{
    /// <summary>
    /// Severity of a logged line.
    /// </summary>
    public enum LogLevel
    {
        Debug,
        Info,
        Warn,
        Error
    }

    /// <summary>
    /// Receives log lines and hands back the most recent ones.
    /// </summary>
    public interface ILogger
    {
        void Log(string message, LogLevel level);

        /// <summary>
        /// Returns the last <paramref name="count"/> lines, oldest first, one per text line.
        /// </summary>
        string GetLatestLoggedData(int count);
    }

    /// <summary>
    /// Keeps the most recent lines in memory and also writes each line to the console (errors
    /// and warnings to standard error). All instances and <see cref="DORRAVELLogger"/> share one
    /// ring, so a crash report sees every line of the process.
    /// </summary>
    public class RecentLinesLogger : ILogger
    {
        /// <summary>
        /// How many lines the ring keeps.
        /// </summary>
        public const int Capacity = 2000;

        private static readonly Queue<string> Lines = new Queue<string>();
        private static readonly object Gate = new object();

        /// <summary>
        /// Writer for Debug and Info lines; null keeps them in memory only. Defaults to the console.
        /// </summary>
        public static TextWriter Output { get; set; } = Console.Out;

        /// <summary>
        /// Writer for Warn and Error lines; null keeps them in memory only. Defaults to standard error.
        /// </summary>
        public static TextWriter ErrorOutput { get; set; } = Console.Error;

        public void Log(string message, LogLevel level)
        {
            Append(message, level);
        }

        public string GetLatestLoggedData(int count)
        {
            lock (Gate)
            {
                var all = Lines.ToArray();
                var skip = Math.Max(0, all.Length - Math.Max(0, count));
                return string.Join(Environment.NewLine, all, skip, all.Length - skip);
            }
        }

        internal static void Append(string message, LogLevel level)
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}";
            lock (Gate)
            {
                Lines.Enqueue(line);
                while (Lines.Count > Capacity)
                {
                    Lines.Dequeue();
                }
            }

            var writer = level >= LogLevel.Warn ? ErrorOutput : Output;
            writer?.WriteLine(line);
        }
    }

    /// <summary>
    /// Static entry point of the logger, for code that has no <see cref="ILogger"/> at hand. Lines
    /// go to the same ring as <see cref="RecentLinesLogger"/>, tagged with the caller.
    /// </summary>
    public static class DORRAVELLogger
    {
        public static void Log(string message, LogLevel level, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            RecentLinesLogger.Append($"{Path.GetFileName(file)}:{line} {member}: {message}", level);
        }
    }
}
