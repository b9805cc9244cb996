using System.Linq;
using DORRAVEL.IHearYou.Backup;
using DORRAVEL.IHearYou.Core.DataModel;
using DORRAVEL.IHearYou.Core.ViewModel;
using DORRAVEL.Models.Fitting;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework;
using Xunit;

namespace DORRAVEL.IHearYou.Tests
{
    /// <summary>Change tubes, and Backup &amp; restore, run as a user would from the host.</summary>
    public class TubeAndBackupTests
    {
        private static decimal FirstOutputCalibration(HearingAid aid) =>
            aid.EulearDevice.Properties[StandardPropertyItemIds.CalibrationModule]["1"].AsNumericCollection().Values[0];

        private static void Reconnect(HostSession session) => session.Run("go Home", "run ToggleConnection", "run ToggleConnection");

        [Fact]
        public void TubeChangeReachesTheAid()
        {
            // Answer: no online backup.
            using var session = new HostSession(dialogAnswers: "n\n").Connected();

            session.Run("go ChangingTubes", "run ChangeTubeCommand @AvailableTubes[3]");
            Reconnect(session);

            var left = session.Setup.HearingAids[audEar.Left];
            var right = session.Setup.HearingAids[audEar.Right];
            Assert.Equal(new Tube(TubeFamily.EarHook, TubeSize.M), left.Tube);
            // EarHook50 to EarHook adds the ear-hook curve: 12 dB in the first bin.
            Assert.Equal(12m, FirstOutputCalibration(left));
            Assert.Equal(new Tube(TubeFamily.EarHook50, TubeSize.M), right.Tube);
            Assert.Equal(0m, FirstOutputCalibration(right));
        }

        [Fact]
        public void BackupThenRestoreReturnsTheAidsToTheBackedUpState()
        {
            // Answers: no online backup; remove Telecoil; cancel the selector; pick the created backup (between the
            // saves' automatic backups); take the matching one for the right ear.
            using var session = new HostSession(dialogAnswers: "n\ny\nc\n2\ny\n").Connected();
            // A first fitting save also runs the backup code once, so the two created backups lie well within the
            // one second that pairs them.
            session.Run("go Volume", "run LeftSide.VolumeUpCommand", "run SaveCommand");
            var volumes = Assert.IsType<VolumeViewModel>(session.Screen);
            var backedUp = (volumes.LeftSide.Volume, volumes.RightSide.Volume);
            session.Run("go BackupRestore", "run CreateCommand");
            session.Run("go Volume", "run LeftSide.VolumeDownCommand", "run RightSide.VolumeDownCommand", "run SaveCommand");
            session.Run("go SwitchPrograms", "run AllPrograms[1].Remove", "run SaveCommand");
            Assert.DoesNotContain(2, session.Setup.HearingAids[audEar.Left].AllPrograms.Keys);

            session.Run("go BackupRestore", "run LeftVM.SelectBackupCommand");
            var screen = Assert.IsType<BackupRestoreViewModel>(session.Screen);
            Assert.Null(screen.LeftVM.SelectedBackup);
            Assert.False(screen.SaveCommand.CanExecute(null));

            session.Run("run LeftVM.SelectBackupCommand");
            Assert.Equal(SessionTypeID.BackupDevice, screen.RightVM.SelectedBackup.SessionInfo.SessionType);
            session.Run("run SaveCommand");
            Reconnect(session);

            session.Run("go Volume");
            volumes = Assert.IsType<VolumeViewModel>(session.Screen);
            Assert.Equal(backedUp, (volumes.LeftSide.Volume, volumes.RightSide.Volume));
            foreach (var aid in session.Setup.HearingAids.ConnectedHearingAids)
                Assert.Equal(new[] { ProgramCode.QuietProgram, ProgramCode.Telecoil }, aid.AllPrograms.OrderBy(p => p.Key).Select(p => p.Value.ProgramCode));
        }

        [Fact]
        public void LocalBackupIsListedAndReadBackWithTheSameContent()
        {
            using var session = new HostSession(dialogAnswers: "n\n").Connected();
            session.Run("go BackupRestore", "run CreateCommand");

            // A new manager on the same folder, as after a restart.
            var manager = new FileLocalBackupManager(System.IO.Path.Combine(session.DataFolder, "backups"));
            var summary = Assert.Single(manager.AvailableBackups(), b => b.Ear == audEar.Left);
            Assert.Equal("L1000001", summary.SerialId);
            Assert.Equal(SessionTypeID.BackupDevice, summary.SessionType);

            var left = session.Setup.HearingAids[audEar.Left];
            var now = SessionBackupFactory.GetSessionBackup(left.PlatformModel, left.EulearDevice, new SessionInfo(System.DateTime.Now, false, SessionTypeID.BackupDevice), null);
            var read = manager.RetrieveBackupAsync(summary).Result;
            Assert.Equal(now.EulearProperties, read.EulearProperties);
            Assert.Equal(now.Programs.Select(p => (p.Index, p.ProgramCode)), read.Programs.Select(p => (p.Index, p.ProgramCode)));
            Assert.Equal(summary.BackupTimeInUTC, read.SessionInfo.BackupTimeInUTC);
        }
    }
}
