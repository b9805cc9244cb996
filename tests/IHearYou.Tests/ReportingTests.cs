/*
 * Checks what the app reports to analytics, to the crash reporter and to the error channel.
 * Analytics is read from the text hits that the GoogleAnalytics tracker records, and the rest from
 * lines HostSession prints to Output. The tracker is a process-wide static, so tests either clear
 * it or count hits from a baseline before acting. A derived crash reporter captures the log text
 * that CoreCrashReporter attaches. Another test points the online backup at a port with no
 * listener, to show that a failed upload is reported while the save still succeeds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DORRAVEL.IHearYou.Backup;
using DORRAVEL.IHearYou.Core.DataModel;
using DORRAVEL.IHearYou.Core.ViewModel;
using DORRAVEL.IHearYou.Helpers;
using DORRAVEL.IHearYou4.Core.Analytics;
using DORRAVEL.IHearYou4.Core.Crashlytics;
using DORRAVEL.Logger;
using DORRAVEL.Models.Audiology;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using Plugin.GoogleAnalytics;
using Xunit;

namespace DORRAVEL.IHearYou.Tests
{
    /// <summary>The reporting every job feeds: analytics, error traces, the crash reporter and the error channel.</summary>
    public class ReportingTests
    {
        /// <summary>
        /// Reads the shared tracker, so hits from other tests in the same process are visible
        /// unless cleared first.
        /// </summary>
        private static IReadOnlyList<string> Hits => GoogleAnalytics.Current.Tracker.Hits;

        [Fact]
        public void LaunchReportsAnUnsetOnlineBackupAsDisabled()
        {
            // Cleared before the session is built, because the launch events are sent while
            // HostSession starts up.
            GoogleAnalytics.Current.Tracker.ClearHits();
            using var session = new HostSession();

            // An online backup setting that was never set is reported as False.
            Assert.Contains("event Launch IsOnlineBackUpEnabled False 0", Hits);
            Assert.Contains("event Launch BluetoothEnabled True 0", Hits);
        }

        [Fact]
        public void ConnectStartsASessionTaggedWithTheModelsAndDisconnectEndsItAndDropsTheTag()
        {
            using var session = new HostSession();
            // Baseline count, so only hits sent by connecting are examined.
            var before = Hits.Count;
            session.Connected();
            // The expected dimension value is each connected aid's platform model DebugName,
            // joined with underscores in the order the aids are listed.
            var models = string.Join("_", session.Setup.HearingAids.ConnectedHearingAids.Select(ha => ha.PlatformModel.DebugName));
            Assert.Contains("session start True", Hits.Skip(before));
            Assert.Contains($"dimension 1 {models}", Hits.Skip(before));

            session.Run("run ToggleConnection");
            // Cleared after the disconnect, so only the hits from the next navigation remain.
            GoogleAnalytics.Current.Tracker.ClearHits();
            session.Run("go Volume");

            // After the disconnect a screen view is sent alone, with no model dimension attached.
            Assert.Equal(new[] { "screen VolumeScreen" }, Hits);
        }

        [Fact]
        public void ASecondEndOfATimerIsReportedInsteadOfSent()
        {
            using var session = new HostSession();
            var timer = TimedEvent.StartNew(AnalyticTimedCategory.Connect);
            // The first EndTrack sends the timing hit; clearing afterwards isolates what the
            // second call does.
            timer.EndTrack();
            GoogleAnalytics.Current.Tracker.ClearHits();

            timer.EndTrack();

            Assert.Empty(Hits);
            // Ending the same timer again sends nothing and raises an InvalidOperationException in
            // the crash reporter instead.
            Assert.Contains("[crash report] InvalidOperationException: Caller tried to send Timing Event for Connect", session.Output);
        }

        [Fact]
        public void ErrorTracesReachTheCrashReporterAndTheDialogWhileOtherTracesAreOnlyLogged()
        {
            using var session = new HostSession();
            var trace = Mvx.Resolve<IMvxTrace>();

            // A Warning is written to the log only, with no crash report and no dialog.
            trace.Trace(MvxTraceLevel.Warning, "tag", "low battery");
            Assert.Contains("[Warn] tag:Warning:low battery", session.Output);
            Assert.DoesNotContain("[dialog]", session.Output);

            // An Error also goes to the crash reporter and opens the general error dialog.
            trace.Trace(MvxTraceLevel.Error, "tag", "write failed");
            Assert.Contains("[crash report] Exception: tag:Error:write failed", session.Output);
            Assert.Contains("[dialog] Error general", session.Output);
        }

        [Fact]
        public void ATraceWhoseFormatFailsIsReportedAsAnError()
        {
            using var session = new HostSession();

            // "{1}" refers to a second argument, but only one (5) is passed, so formatting fails.
            // The failure is then reported at Error level, naming the original Diagnostic level
            // and the unformatted text.
            Mvx.Resolve<IMvxTrace>().Trace(MvxTraceLevel.Diagnostic, "tag", "value {1}", 5);

            Assert.Contains("[crash report] Exception: tag:Error:Exception during trace of Diagnostic: value {1}", session.Output);
        }

        [Fact]
        public void ErrorsReportedToTheErrorChannelArePrinted()
        {
            using var session = new HostSession();

            Mvx.Resolve<IErrorReporter>().ReportError("no programmer");

            Assert.Contains("[error] no programmer", session.Output);
        }

        [Fact]
        public void CrashReportsCarryTheConnectedAidsAndTheRecentLog()
        {
            using var session = new HostSession().Connected();
            // Built from the session's hearing aids and settings plus the logger and metadata in
            // the Mvx container, so its logs describe the connected aids.
            var reporter = new RecordingCrashReporter(session);

            reporter.ReportException(new InvalidOperationException("boom"));

            var logs = Assert.Single(reporter.Reports).Logs;
            // The attached logs list the connected serials, leave out the computer name and
            // include the recent connection log entry.
            Assert.Contains("Serials: L1000001, R1000002", logs);
            Assert.DoesNotContain("Computer name", logs);
            Assert.Contains("Category:Connection Action:ModelConnected", logs);
        }

        [Fact]
        public void AFailedOnlineBackupIsReportedAndTheSaveStillSucceeds()
        {
            // Listening on port 0 takes a free port from the system. Stopping the listener leaves
            // that port closed, so the backup upload fails to connect.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var closedPort = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Environment.SetEnvironmentVariable(SpeechPerceptionTest.ControlServerPortVariable, closedPort.ToString());
            try
            {
                using var session = new HostSession(dialogAnswers: "y\n").Connected();
                // Raising the right volume makes the right aid dirty so the save has something to
                // write. The "y" accepts the backup.
                session.Run("go Volume", "run RightSide.VolumeUpCommand", "run SaveCommand");

                var clock = Stopwatch.StartNew();
                // The upload runs after the save returns, so this polls every 100 ms for up to 60
                // s for its failure to be reported.
                while (!session.Output.Contains("[crash report] HttpRequestException") && clock.Elapsed < TimeSpan.FromSeconds(60))
                    Thread.Sleep(100);
                Assert.Contains("[crash report] HttpRequestException", session.Output);
                // The save itself finished: the right aid is clean and no saving error was
                // printed.
                Assert.False(session.Setup.HearingAids[audEar.Right].IsDirty);
                Assert.DoesNotContain("Error while saving", session.Output);
            }
            finally
            {
                // Cleared so later sessions in the process use the default port again.
                Environment.SetEnvironmentVariable(SpeechPerceptionTest.ControlServerPortVariable, null);
            }
        }

        /// <summary>Keeps each report with the logs the base class attached.</summary>
        private class RecordingCrashReporter : CoreCrashReporter
        {
            /// <summary>
            /// Passes the base class the logger and metadata from the Mvx container and the
            /// session's hearing aids and settings.
            /// </summary>
            public RecordingCrashReporter(HostSession session)
                : base(Mvx.Resolve<ILogger>(), session.Setup.HearingAids, Mvx.Resolve<ApplicationMetadata>(), session.Setup.Settings)
            {
            }

            /// <summary>
            /// Each entry pairs a reported exception with the log text the base class built for it.
            /// </summary>
            public List<(Exception Exception, string Logs)> Reports { get; } = new List<(Exception, string)>();

            /// <summary>
            /// Crash reporting is reported as always on and App Center analytics as off. The enable
            /// calls do nothing, so no outside service is involved.
            /// </summary>
            public override System.Threading.Tasks.Task<bool> IsCrashEnabled => System.Threading.Tasks.Task.FromResult(true);
            public override System.Threading.Tasks.Task<bool> IsAppCenterAnalyticsEnabled => System.Threading.Tasks.Task.FromResult(false);
            public override System.Threading.Tasks.Task EnableCrashes(bool enabled) => System.Threading.Tasks.Task.CompletedTask;
            public override System.Threading.Tasks.Task EnableAppCenterAnalytics(bool enabled) => System.Threading.Tasks.Task.CompletedTask;

            /// <summary>
            /// Receives the exception with the logs the base class attached and records them
            /// instead of sending them.
            /// </summary>
            protected override void ReportError(Exception exception, string logs) => Reports.Add((exception, logs));
        }
    }
}
