/*
 * Drives the app from a HostSession as a user would: start-up, connecting through the Bluetooth
 * screen or straight from Home, and disconnecting. Tests change the simulated adapter or aid
 * memory between commands. Some set IHY_SIM_* environment variables before a session is built and
 * clear them in finally, because those variables belong to the whole process and would affect
 * later sessions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORRAVEL.Comms;
using DORRAVEL.IHearYou.Core.DataModel;
using DORRAVEL.IHearYou.Core.Models;
using DORRAVEL.IHearYou.Core.ViewModel;
using DORRAVEL.IHearYou.Helpers;
using MvvmCross.Platform;
using TorreVik.Eulear.EulearApi;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework;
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
            // The Volume entry must be visible in the side menu at start-up, before any aid is
            // connected.
            Assert.Contains(menu.MenuItems, m => m.Section == NavigationViewModel.Section.Volume && m.IsVisible);
        }

        [Fact]
        public void ConnectFindsTheIncusThroughTheBluetoothScreenThenDisconnects()
        {
            using var session = new HostSession();

            // With the programmer not paired, ToggleConnection opens the Bluetooth screen instead
            // of connecting.
            session.Run("run ToggleConnection");
            var bluetooth = Assert.IsType<BluetoothManagementViewModel>(session.Screen);
            var incus = bluetooth.AvailableDevices.SelectMany(g => g).Single();
            session.Setup.Adapter.BluetoothOn = false;
            session.Run("set SelectedBluetoothDevice @AvailableDevices[0][0]", "run Connect");
            // A connect attempt with Bluetooth off marks the device as previously failed; a later
            // successful connect clears the mark.
            Assert.True(incus.HasPreviouslyFailed);
            session.Setup.Adapter.BluetoothOn = true;
            session.Run("run Connect");
            Assert.False(incus.HasPreviouslyFailed);

            var home = Assert.IsType<HomeViewModel>(session.Screen);
            Assert.Equal(new[] { audEar.Left, audEar.Right }, home.ConnectedEars.OrderBy(e => e));
            // Serial L1000001 is the one the simulated left aid reports.
            Assert.Equal("L1000001", session.Setup.HearingAids[audEar.Left].Serial);

            session.Run("run ToggleConnection");
            Assert.Empty(session.Setup.HearingAids.ConnectedHearingAids);
            // A second toggle disconnects both aids, and Home stops showing any ear as ready.
            Assert.False(home.AnyEarReady);
        }

        [Fact]
        public void AHiddenHomeNoLongerFollowsTheAids()
        {
            using var session = new HostSession().Connected();
            var hidden = Assert.IsType<HomeViewModel>(session.Screen);
            var changes = new List<string>();
            hidden.PropertyChanged += (sender, e) => changes.Add(e.PropertyName);

            session.Run("go Volume", "go Home", "run ToggleConnection");

            // Going to Volume and back builds a new Home; the old one must not react to the
            // connect, or hidden screens would keep following the aids.
            Assert.NotSame(hidden, session.Screen);
            Assert.DoesNotContain(nameof(HomeViewModel.LeftSideEar), changes);
        }

        /// <summary>Connects from Home, recording each state the Bluetooth status shows.</summary>
        private static List<DeviceState> ConnectRecordingStates(HostSession session)
        {
            // Pairing first lets ToggleConnection connect straight from Home.
            session.Setup.Adapter.Programmers.Single().Paired = true;
            session.Run("go Home");
            var home = Assert.IsType<HomeViewModel>(session.Screen);
            var states = new List<DeviceState>();
            // The handler is attached before the toggle so that every BluetoothState change during
            // the connect is recorded in order.
            home.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(HomeViewModel.BluetoothState))
                    states.Add(home.BluetoothState);
            };
            session.Run("run ToggleConnection");
            return states;
        }

        [Fact]
        public void ConnectStopsWhenNoAidIsFoundOrAnAidsCalibrationIsBad()
        {
            // Both simulated aids are marked absent before the session is built.
            Environment.SetEnvironmentVariable("IHY_SIM_LEFT_AID", "absent");
            Environment.SetEnvironmentVariable("IHY_SIM_RIGHT_AID", "absent");
            try
            {
                using var session = new HostSession();
                Assert.DoesNotContain(DeviceState.Connected, ConnectRecordingStates(session));
                Assert.Contains("Error no hearing aids present", session.Output);
            }
            finally
            {
                Environment.SetEnvironmentVariable("IHY_SIM_LEFT_AID", null);
                Environment.SetEnvironmentVariable("IHY_SIM_RIGHT_AID", null);
            }

            using (var session = new HostSession())
            {
                // Mic delay 0 is out of range.
                session.Setup.Adapter.Aid(ProgrammerCable.Left).Memory[StandardPropertyItemIds.CalibrationModule + ".5"].SetValue(new NumericCollectionPropertyItem("5", new[] { 0m }));
                // A bad calibration stops the connect before the Connected state is shown.
                Assert.DoesNotContain(DeviceState.Connected, ConnectRecordingStates(session));
                Assert.Contains("Error bad hearing aid setting", session.Output);
                // No aid stays connected, and no usage record is stored for the failed connect.
                Assert.Empty(session.Setup.HearingAids.ConnectedHearingAids);
                Assert.Empty(Mvx.Resolve<IncusUsageStore>().IncusUsageRecords);
            }
        }

        [Theory]
        [InlineData("IHY_SIM_INCUS_BATTERY", "1.0", "", "Incus critical battery warning")]
        [InlineData("IHY_SIM_LEFT_EAR", "Right", "1\n", "The Right aid is on the Left cable.")]
        public void ConnectIsRefusedOnACriticalBatteryOrWhenAskedToReattachAnAidOnTheWrongCable(string variable, string value, string answers, string shown)
        {
            Environment.SetEnvironmentVariable(variable, value);
            try
            {
                // Connected() runs the connect flow, which must end with no aid connected and the
                // given message in the output.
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
