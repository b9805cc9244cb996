/*
 * Drives the Volume and Enhancement screens through HostSession command scripts against simulated
 * aids, then checks both the view models and what reached each aid. The volume tests compare the
 * live program with the program stored in aid memory and count the actions each aid was sent,
 * showing a change is previewed on one side only. The enhancement tests snapshot each ear's live
 * fitting with LiveFitting and compare it after applying, undoing, saving and reconnecting.
 */
using System.Collections.Generic;
using System.Linq;
using DORRAVEL.Comms;
using DORRAVEL.IHearYou.Core.DataModel;
using DORRAVEL.IHearYou.Core.ViewModel;
using DORRAVEL.InfoPredict;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.Simulation;
using Xunit;

namespace DORRAVEL.IHearYou.Tests
{
    /// <summary>The Volume and Enhancements screens, run as a user would from the host.</summary>
    public class VolumeAndEnhancementTests
    {
        /// <summary>
        /// Property path of the comfort targets inside a program; prefixed with "Programs.0." it
        /// names the stored copy in aid memory, and used bare it names the live program.
        /// </summary>
        private const string LiveComfortTargets = "Amplifier3Module.ComfortTargets_dBSPL";

        /// <summary>
        /// The points are gathered into a new list at the time of the call, so a snapshot taken
        /// before a command can be compared with one taken after.
        /// </summary>
        private static List<IFittingPoint> LiveFitting(HostSession session, audEar ear) =>
            session.Setup.HearingAids[ear].LiveProfile.Fitting.Values.ToList();

        [Fact]
        public void VolumeUpIsPreviewedOnItsOwnAidAndMuteTogglesIt()
        {
            using var session = new HostSession().Connected();
            var left = session.Setup.Adapter.Aid(ProgrammerCable.Left);
            var right = session.Setup.Adapter.Aid(ProgrammerCable.Right);
            session.Run("go Volume");
            var volume = Assert.IsType<VolumeViewModel>(session.Screen);
            var start = volume.LeftSide.Volume;
            // Counted before the command so the right aid's write total can be shown unchanged
            // afterwards.
            var rightLiveWrites = right.Sent.Count(a => a.ActionId == "WriteProgramToRam");

            session.Run("run LeftSide.VolumeUpCommand");

            Assert.Equal(start + 2, volume.LeftSide.Volume);
            Assert.Equal(start, volume.RightSide.Volume);
            // With program 0 live, its comfort targets now differ from those stored for program 0,
            // so the step was previewed without being saved.
            Assert.Equal(0, left.LiveProgramIndex);
            Assert.NotEqual(left.Memory["Programs.0." + LiveComfortTargets].ValueAsString(), left.LiveProgram[LiveComfortTargets].ValueAsString());
            Assert.Equal(rightLiveWrites, right.Sent.Count(a => a.ActionId == "WriteProgramToRam"));

            // Mute is a toggle: one press mutes the simulated aid and clears HearingAidActive, a
            // second makes it active again.
            session.Run("run LeftSide.ToggleMuteActiveCommand");
            Assert.Equal(SimulatedAidStatus.Muted, left.Status);
            Assert.False(volume.LeftSide.HearingAidActive);
            session.Run("run LeftSide.ToggleMuteActiveCommand");
            Assert.Equal(SimulatedAidStatus.Active, left.Status);
        }

        [Fact]
        public void VolumeStopsAtTheAidsMaximum()
        {
            using var session = new HostSession().Connected();
            session.Run("go Volume");
            var side = Assert.IsType<VolumeViewModel>(session.Screen).LeftSide;
            var volumes = new List<int> { side.Volume.Value };

            // The 100-press cap ends the loop if CanExecute never turns false.
            while (side.VolumeUpCommand.CanExecute(null) && volumes.Count < 100)
            {
                session.Run("run LeftSide.VolumeUpCommand");
                volumes.Add(side.Volume.Value);
            }

            Assert.Equal(side.MaximumVolume, side.Volume);
            // Successive volumes may rise by 1 or 2 per press, so the last press may be cut short
            // at the maximum but never passes it.
            Assert.All(volumes.Zip(volumes.Skip(1), (a, b) => b - a), step => Assert.InRange(step, 1, 2));
            Assert.Equal(side.MaximumVolume, LiveFitting(session, audEar.Left).Max(p => p.ComfortTarget));
            // Once at the maximum the command is refused, and the script output says so.
            Assert.Contains("cannot execute", session.Run("run LeftSide.VolumeUpCommand"));
        }

        [Fact]
        public void VolumeStepKeepsTheAidsMinimumGains()
        {
            using var session = new HostSession();
            var left = session.Setup.Adapter.Aid(ProgrammerCable.Left);
            // Minimum gains are raised in the stored program before Connected, so they are in
            // place when the host connects.
            foreach (var point in ((PointsPropertyItem)left.Memory["Programs.0.Amplifier3Module.MinGains_dB"]).Value)
                point.Y = 4;
            session.Connected();

            session.Run("go Volume", "run LeftSide.VolumeUpCommand");

            Assert.All(((PointsPropertyItem)left.LiveProgram["Amplifier3Module.MinGains_dB"]).Value, p => Assert.Equal(4m, p.Y));
        }

        [Fact]
        public void EnhancementOnOneEarIsPreviewedSavedAndReadBack()
        {
            using var session = new HostSession(dialogAnswers: "n\n").Connected();
            var leftBefore = LiveFitting(session, audEar.Left);
            var rightBefore = LiveFitting(session, audEar.Right);
            session.Run("go Enhancement", "run ToggleEar");
            Assert.Equal(new[] { audEar.Right }, Assert.IsType<EnhancementViewModel>(session.Screen).EarsToApply);

            // UndoApplyCommand toggles: its first press after a selection applies the enhancement,
            // and a second press undoes it.
            session.Run("run ReduceOwnVoiceHollowSelectedCommand", "run UndoApplyCommand");

            var rightEnhanced = LiveFitting(session, audEar.Right);
            // On the right ear the first comfort target drops by 4, and the left fitting stays
            // untouched.
            Assert.Equal(rightBefore[0].ComfortTarget - 4, rightEnhanced[0].ComfortTarget);
            Assert.Equal(leftBefore, LiveFitting(session, audEar.Left));

            // Disconnecting and reconnecting makes the host read the fitting again, so a match
            // with the enhanced fitting shows the save reached the aid.
            session.Run("run SaveCommand", "go Home", "run ToggleConnection", "run ToggleConnection");
            Assert.Equal(rightEnhanced, LiveFitting(session, audEar.Right));
        }

        [Fact]
        public void UndoRestoresTheFittingOfEachEnhancement()
        {
            using var session = new HostSession().Connected();
            // A louder left aid brings comfort targets close to the output limits.
            session.Run(new[] { "go Volume" }.Concat(Enumerable.Repeat("run LeftSide.VolumeUpCommand", 12)).ToArray());
            var leftBefore = LiveFitting(session, audEar.Left);
            var rightBefore = LiveFitting(session, audEar.Right);
            session.Run("go Enhancement");

            // Each enhancement is applied and then undone in turn, so every pass starts from the
            // same fitting; the left fitting must change when applied, and both ears must match
            // their snapshots once undone.
            foreach (var enhancement in new[] { "ReduceFeedback", "ReduceOwnVoiceHollow", "ReduceSoftSounds", "ReduceSharpSounds" })
            {
                session.Run($"run {enhancement}SelectedCommand", "run UndoApplyCommand");
                Assert.NotEqual(leftBefore, LiveFitting(session, audEar.Left));
                session.Run("run UndoApplyCommand");
                Assert.Equal(leftBefore, LiveFitting(session, audEar.Left));
                Assert.Equal(rightBefore, LiveFitting(session, audEar.Right));
            }
        }
    }
}
