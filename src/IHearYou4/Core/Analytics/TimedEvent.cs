/*
 * Measures one timed analytics event with a stopwatch and reports it once through
 * AnalyticTracker.SendTiming. StartNew begins timing at once, while GetTimer returns a stopped
 * timer that StartTracking must start. EndTrack sends the elapsed time and marks the event
 * complete; a later EndTrack, or one after Dispose, sends nothing.
 */
using DORRAVEL.IHearYou4.Core.Crashlytics;
using MvvmCross.Platform;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace DORRAVEL.IHearYou4.Core.Analytics
{
    public class TimedEvent
    {
        private readonly Stopwatch stopWatch;
        private readonly AnalyticTimedCategory category;
        /// <summary>
        /// Set by the first EndTrack or by Dispose; once true, no timing is sent.
        /// </summary>
        private bool isComplete;

        public static TimedEvent StartNew(AnalyticTimedCategory category)
        {
            return new TimedEvent(Stopwatch.StartNew(), category);
        }

        public static TimedEvent GetTimer(AnalyticTimedCategory category)
        {
            return new TimedEvent(new Stopwatch(), category);
        }

        private TimedEvent(Stopwatch stopWatch, AnalyticTimedCategory category)
        {
            this.stopWatch = stopWatch;
            this.category = category;
        }

        public void StartTracking()
        {
            stopWatch.Start();
        }

        /// <summary>
        /// Only marks the event complete; it neither stops the stopwatch nor sends anything.
        /// </summary>
        public void Dispose()
        {
            isComplete = true;
        }

        public void EndTrack()
        {
            // The caller-info defaults are filled in at this call, so the log shows this method
            // rather than the real caller.
            EndTrack(variable: string.Empty);
        }

        public void EndTrack(string variable,
              [CallerFilePath]string file = "",
              [CallerMemberName]string member = "",
              [CallerLineNumber]int line = 0)
        {
            // A repeat is reported when a CoreCrashReporter resolves, and never sent.
            if (isComplete)
            {
                if (Mvx.TryResolve<CoreCrashReporter>(out var crashReporter))
                    crashReporter.ReportException(new InvalidOperationException($"Caller tried to send Timing Event for {category.ToString()} with Variable {variable}, but Timer has already got expired."));
                return;
            }

            // Marked complete before sending, so a second call is caught even if the send throws.
            isComplete = true;
            // Elapsed is read without stopping the stopwatch, so it counts time up to this call; a
            // GetTimer instance never started reports zero.
            AnalyticTracker.SendTiming(stopWatch.Elapsed, category.ToString(), variable, file, member, line);
        }
    }
}
