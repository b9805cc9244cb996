/*
 * Runs the advanced fine-tuning chart from a HostSession as a user would: it selects a frequency
 * range, nudges the comfort line and compares the result. Each test reads the chart's first series
 * as fitting points. Some also read the simulated aid's live program and its stored memory, to
 * show where an adjustment goes before and after UploadAll and a reconnect.
 */
using System.Collections.Generic;
using System.Linq;
using DORRAVEL.Comms;
using DORRAVEL.IHearYou.Core.DataModel;
using DORRAVEL.IHearYou.Core.ViewModel;
using DORRAVEL.InfoPredict;
using OxyPlot.Series;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.Simulation;
using Xunit;

namespace DORRAVEL.IHearYou.Tests
{
    /// <summary>The fine-tuning chart, run as a user would from the host.</summary>
    public class FineTuningTests
    {
        /// <summary>Raises the comfort line twice and lowers it once over 1000-2000 Hz on the left ear.</summary>
        private static AdvancedFineTuning TuneComfortAt1500Widened(HostSession session)
        {
            // X position 6 and Tap pick the range 1000-2000 Hz; two increases and one decrease
            // leave the comfort target there one step higher.
            session.Run("go AdvancedFineTuning", "set XPosition 6", "run Tap", "run ToggleComfort",
                "run IncreaseVertical", "run IncreaseVertical", "run DecreaseVertical");
            return Assert.IsType<AdvancedFineTuning>(session.Screen);
        }

        /// <summary>The comfort targets the chart's comfort line shows, by frequency.</summary>
        private static Dictionary<int, int> ChartComfort(AdvancedFineTuning screen) =>
            ((LineSeries)screen.Model.Series[0]).ItemsSource.Cast<IFittingPoint>().ToDictionary(p => p.Frequency, p => p.ComfortTarget);

        private static Dictionary<decimal, decimal> ComfortCurve(PropertyGroup program) =>
            ((PointsPropertyItem)program.Flatten().Single(p => p.Key.EndsWith(".ComfortTargets_dBSPL")).Value).Value.ToDictionary(p => p.X, p => p.Y);

        [Fact]
        public void SavedAdjustmentIsReadBackAfterReconnecting()
        {
            // The one "n" answers the one dialog this flow raises.
            using var session = new HostSession(dialogAnswers: "n\n").Connected();
            var tuned = ChartComfort(TuneComfortAt1500Widened(session));

            // UploadAll stores the adjustment; toggling the connection twice disconnects and
            // reconnects, so the chart is built again from what the aid holds.
            session.Run("run UploadAll", "go Home", "run ToggleConnection", "run ToggleConnection", "go AdvancedFineTuning");

            var screen = Assert.IsType<AdvancedFineTuning>(session.Screen);
            // After reconnecting, the screen opens on the left ear again, the one that was tuned.
            Assert.Equal(audEar.Left, screen.Ear);
            Assert.Equal(tuned, ChartComfort(screen));
        }

        [Fact]
        public void AdjustmentChangesOnlyTheSelectedFrequenciesAndReachesTheAidsRam()
        {
            using var session = new HostSession().Connected();
            var before = session.Setup.HearingAids[audEar.Left].LiveProfile.Fitting.Values.ToDictionary(p => p.Frequency);

            var screen = TuneComfortAt1500Widened(session);

            var selected = new[] { 1000, 1500, 2000 };
            foreach (var point in ((LineSeries)screen.Model.Series[0]).ItemsSource.Cast<IFittingPoint>())
            {
                if (selected.Contains(point.Frequency))
                    Assert.Equal(before[point.Frequency].ComfortTarget + 1, point.ComfortTarget);
                else
                    Assert.Equal(before[point.Frequency], point);
            }
            var aid = session.Setup.Adapter.Aid(ProgrammerCable.Left);
            var ram = ComfortCurve(aid.LiveProgram);
            var stored = ComfortCurve((PropertyGroup)aid.Memory["Programs." + aid.LiveProgramIndex]);
            // Without UploadAll the change reaches only the live program: RAM equals stored memory
            // plus one at the selected frequencies and equals it elsewhere.
            Assert.All(ram, kv => Assert.Equal(stored[kv.Key] + (selected.Contains((int)kv.Key) ? 1 : 0), kv.Value));

            // With no ear chosen there is nothing to drag.
            session.Run("set Ear null");
            // ManipulateGraph needs an ear; with Ear null the host reports the command cannot run.
            Assert.Contains("cannot execute now", session.Run("run ManipulateGraph 1"));
        }

        [Fact]
        public void CompareShowsTheOriginalFitting()
        {
            using var session = new HostSession().Connected();
            var original = session.Setup.HearingAids[audEar.Left].LiveProfile.Fitting.Values.ToDictionary(p => p.Frequency, p => p.ComfortTarget);
            var screen = TuneComfortAt1500Widened(session);
            var tuned = ChartComfort(screen);

            // Compare shows the original fitting; a second toggle brings back the tuned curve.
            session.Run("run ToggleCompare");
            Assert.Equal(original, ChartComfort(screen));

            session.Run("run ToggleCompare");
            Assert.Equal(tuned, ChartComfort(screen));
        }
    }
}
