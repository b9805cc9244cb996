/*
 * Drives the connection-help tutorial and the About screen through a HostSession by text commands
 * such as "run MoveNext" and "go About". After each command the tests check the type of
 * session.Screen. Between commands they change the simulated adapter (Bluetooth power, pairing,
 * whether an aid sits on a cable), so each tutorial check sees a different state. Dialog answers
 * are given up front as newline-separated text and are used in the order dialogs appear.
 */
using System.Linq;
using DORRAVEL.Comms;
using DORRAVEL.IHearYou.Core.ViewModel;
using DORRAVEL.IHearYou4.Core.ViewModels;
using Xunit;

namespace DORRAVEL.IHearYou.Tests
{
    /// <summary>The connection-help tutorial from Home, and the About screen's toggles.</summary>
    public class ConnectionHelpAndAboutTests
    {
        /// <summary>Opens the tutorial from Home and steps forward to its Bluetooth check.</summary>
        private static HostSession AtBluetoothCheck(string dialogAnswers = "")
        {
            var session = new HostSession(dialogAnswers);
            // Three MoveNext steps from the start of the tutorial reach the Bluetooth check; the
            // assert pins it at 30 percent progress.
            session.Run("run ShowConnectionHelpScreen", "run MoveNext", "run MoveNext", "run MoveNext");
            Assert.Equal(30, Assert.IsType<ConnectionHelpBluetoothInstructionViewModel>(session.Screen).ProgressPercentage);
            return session;
        }

        [Fact]
        public void FailedChecksShowTheCheckersDialogAndKeepTheUserOnThePageOrSendThemToTheInstructions()
        {
            // "2" answers the Bluetooth-off dialog and "1" answers the Incus-not-found dialog, in
            // that order.
            using var session = AtBluetoothCheck(dialogAnswers: "2\n1\n");
            session.Setup.Adapter.BluetoothOn = false;
            session.Run("run MoveNext");
            Assert.IsType<ConnectionHelpBluetoothInstructionViewModel>(session.Screen);
            Assert.Contains("[dialog] Tutorial alert message bluetooth off title", session.Output);

            session.Setup.Adapter.BluetoothOn = true;
            session.Run("run MoveNext");
            var check = Assert.IsType<ConnectionHelpBluetoothInstructionViewModel>(session.Screen);
            Assert.Contains("[dialog] Tutorial alert message incus not found title", session.Output);
            // After a failed check the page must leave its loading state, or the user could not
            // try again.
            Assert.False(check.IsLoading);

            session.Setup.Adapter.Programmers.Single().Paired = true;
            session.Setup.Adapter.SetAidPresent(ProgrammerCable.Left, false);
            session.Setup.Adapter.SetAidPresent(ProgrammerCable.Right, false);
            // Pairing lets the Bluetooth check pass. With both cables empty, the ribbon branch's
            // ValidateState stays on the light-on page instead of moving on.
            session.Run("run MoveNext", "run MoveNext", "run RibbonClicked", "run MoveNext", "run ValidateState");
            Assert.IsType<ConnectionHelpRibbonIncusLightOnViewModel>(session.Screen);

            session.Setup.Adapter.SetAidPresent(ProgrammerCable.Left, true);
            // One aid on the left cable is enough for the same ValidateState to advance to the
            // ribbon video.
            session.Run("run ValidateState");
            Assert.IsType<ConnectionHelpRibbonVideoViewModel>(session.Screen);
        }

        [Fact]
        public void PassedChecksLeadThroughTheCableBranchToHomeWhereBothAidsConnect()
        {
            using var session = AtBluetoothCheck();
            session.Setup.Adapter.Programmers.Single().Paired = true;

            // With the programmer already paired, the Bluetooth check succeeds at once and shows
            // the paired page.
            session.Run("run MoveNext");
            Assert.IsType<ConnectionHelpBluetoothAndIncusPairedViewModel>(session.Screen);
            session.Run("run MoveNext", "run MagnetClicked", "run MoveNext", "run NoCommand");
            Assert.IsType<ConnectionHelpMagnetCableFlipViewModel>(session.Screen);
            // Both aids are present by default, so validating the magnet-cable page jumps to the
            // connected page at 100 percent.
            session.Run("run ValidateState");
            Assert.Equal(100, Assert.IsType<ConnectionHelpHAConnectedViewModel>(session.Screen).ProgressPercentage);

            session.Run("run MoveNext", "run MoveNext");
            Assert.IsType<HomeViewModel>(session.Screen);
            Assert.IsType<NavigationViewModel>(session.Setup.Presenter.CurrentHost);
            // Back on Home inside the navigation host, ToggleConnection connects both simulated
            // aids.
            session.Run("run ToggleConnection");
            Assert.Equal(2, session.Setup.HearingAids.ConnectedHearingAids.Count());
        }

        [Fact]
        public void AboutTogglesStoreTheSettingsAndTechnicianModeListsTheAssemblies()
        {
            using var session = new HostSession();
            session.Run("go About");
            var about = Assert.IsType<AboutViewModel>(session.Screen);
            // The About screen starts with backup on and two sections, which is why the assemblies
            // section added by technician mode is the last one.
            Assert.True(about.BackupEnabled);
            Assert.Equal(2, about.AboutDataListContent.Count);

            session.Run("run ToggleBackupEnabled", "run ToggleTechMode");

            Assert.False(session.Setup.Settings.IsOnlineBackupEnabled);
            Assert.True(session.Setup.Settings.IsTechMode);
            var assemblies = about.AboutDataListContent.Last();
            Assert.Equal("Assemblies", assemblies.Title);
            Assert.Contains(assemblies.ChildData, row => row.Title == "DORRAVEL.Models");
            // The first assembly row shows the version of the assembly that holds App.
            Assert.Equal(typeof(App).Assembly.GetName().Version.ToString(), assemblies.ChildData.First().SubTitle);
        }
    }
}
