using System;
using System.Linq;
using DORRAVEL.Comms;
using DORRAVEL.Comms.Simulation;
using DORRAVEL.IHearYou.Core.DataModel;
using DORRAVEL.IHearYou.Helpers;
using DORRAVEL.Models.Device;
using Xunit;

namespace DORRAVEL.IHearYou.Tests
{
    /// <summary>
    /// Connecting a pair of aids through the programmer: HearingAidSet.Connect over the simulated Bluetooth adapter.
    /// </summary>
    public class CommsTests
    {
        private static HearingAidSet Connect(CommsSimulationSettings settings)
        {
            var adapter = new SimulatedBluetoothAdapter(settings);
            var set = new HearingAidSet();
            set.Connect(adapter.AcquireDevice(adapter.Programmers.Single().Address));
            return set;
        }

        [Fact]
        public void ConnectReadsTheAidOnEachCable()
        {
            var set = Connect(new CommsSimulationSettings());

            Assert.Equal(new[] { audEar.Left, audEar.Right }, set.ConnectedSides.OrderBy(s => s));
            Assert.Equal(("L1000001", audEar.Left), (set[audEar.Left].Serial, set[audEar.Left].Ear));
            Assert.Equal(("R1000002", audEar.Right), (set[audEar.Right].Serial, set[audEar.Right].Ear));
            Assert.Equal(new[] { 1, 2 }, set[audEar.Left].AllPrograms.Keys.OrderBy(k => k));
            Assert.Equal(1, set[audEar.Left].LiveProgramNumber);
            Assert.True(set[audEar.Right].CalibrationValidation.IsCalibrationValid);
        }

        [Fact]
        public void AnEmptyCableLeavesThatEarDisconnected()
        {
            var settings = new CommsSimulationSettings();
            settings.Right.AidPresent = false;

            var set = Connect(settings);

            Assert.Equal(new[] { audEar.Left }, set.ConnectedSides);
            Assert.Equal(HAConnection.Disconnected, set[audEar.Right].ConnectionStatus);
        }

        [Fact]
        public void AnIncusUsageRecordReadsBackWithModelNamesHoldingUnderscores()
        {
            var record = new IncusUsageRecord("00:1A:7D:DA:71:99", new DateTime(2026, 1, 2, 15, 4, 5), new[] { MarketingModel.X6A_Retail, MarketingModel.Harmony });

            Assert.True(IncusUsageRecord.TryParse(record.ToString(), out var read));
            Assert.Equal(record.ModelsConnected, read.ModelsConnected);
        }
    }
}
