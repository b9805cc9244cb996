using System;
using System.Linq;
using DORRAVEL.IHearYou.Core.DataModel;
using DORRAVEL.IHearYou.Core.ViewModel;
using Xunit;

namespace DORRAVEL.IHearYou.Tests
{
    /// <summary>The start and the connection, run as a user would from the host.</summary>
    public class HostTests
    {
        [Fact]
        public void StartShowsHomeInsideTheSideMenu()
        {
            using var session = new HostSession();

            Assert.IsType<HomeViewModel>(session.Screen);
            var menu = Assert.IsType<NavigationViewModel>(session.Setup.Presenter.CurrentHost);
            Assert.Equal(NavigationViewModel.Section.Home, menu.ChildSection);
            Assert.Contains(menu.MenuItems, m => m.Section == NavigationViewModel.Section.Volume && m.IsVisible);
        }

        [Fact]
        public void ConnectFindsTheIncusThroughTheBluetoothScreenThenDisconnects()
        {
            using var session = new HostSession();

            session.Run("run ToggleConnection");
            Assert.IsType<BluetoothManagementViewModel>(session.Screen);
            session.Run("set SelectedBluetoothDevice @AvailableDevices[0][0]", "run Connect");

            var home = Assert.IsType<HomeViewModel>(session.Screen);
            Assert.Equal(new[] { audEar.Left, audEar.Right }, home.ConnectedEars.OrderBy(e => e));
            Assert.Equal("L1000001", session.Setup.HearingAids[audEar.Left].Serial);

            session.Run("run ToggleConnection");
            Assert.Empty(session.Setup.HearingAids.ConnectedHearingAids);
            Assert.False(home.AnyEarReady);
        }

        [Theory]
        [InlineData("IHY_SIM_INCUS_BATTERY", "1.0", "", "Incus critical battery warning")]
        [InlineData("IHY_SIM_LEFT_EAR", "Right", "1\n", "The Right aid is on the Left cable.")]
        public void ConnectIsRefusedOnACriticalBatteryOrWhenAskedToReattachAnAidOnTheWrongCable(string variable, string value, string answers, string shown)
        {
            Environment.SetEnvironmentVariable(variable, value);
            try
            {
                using var session = new HostSession(answers).Connected();

                Assert.Contains(shown, session.Output);
                Assert.Empty(session.Setup.HearingAids.ConnectedHearingAids);
            }
            finally
            {
                Environment.SetEnvironmentVariable(variable, null);
            }
        }
    }
}
