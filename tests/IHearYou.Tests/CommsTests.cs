/*
 * Connects a HearingAidSet to the one programmer of a simulated Bluetooth adapter and checks which
 * ears come up connected. It also checks that an IncusUsageRecord survives a round trip through
 * text when the current culture is not the invariant one.
 */
using System;
using System.Globalization;
using System.Linq;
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
        /// <summary>
        /// Single() throws unless the simulation offers exactly one programmer. The set is
        /// connected to the device acquired at that programmer's address.
        /// </summary>
        private static HearingAidSet Connect(CommsSimulationSettings settings)
        {
            var adapter = new SimulatedBluetoothAdapter(settings);
            var set = new HearingAidSet();
            set.Connect(adapter.AcquireDevice(adapter.Programmers.Single().Address));
            return set;
        }

        [Fact]
        public void AnEmptyCableLeavesThatEarDisconnected()
        {
            var settings = new CommsSimulationSettings();
            settings.Right.AidPresent = false;

            var set = Connect(settings);

            // With no aid on the right cable, only Left is listed as connected, while the Right
            // entry still exists and reports Disconnected.
            Assert.Equal(new[] { audEar.Left }, set.ConnectedSides);
            Assert.Equal(HAConnection.Disconnected, set[audEar.Right].ConnectionStatus);
        }

        [Fact]
        public void AnIncusUsageRecordReadsBackWithModelNamesHoldingUnderscoresInACultureWithOtherDesignators()
        {
            var culture = CultureInfo.CurrentCulture;
            // The current culture belongs to the thread, so it is restored in the finally block;
            // while it is ja-JP, ToString and TryParse both run with that culture's date-time
            // designators.
            CultureInfo.CurrentCulture = new CultureInfo("ja-JP");
            try
            {
                var record = new IncusUsageRecord("00:1A:7D:DA:71:99", new DateTime(2026, 1, 2, 15, 4, 5), new[] { MarketingModel.X6A_Retail, MarketingModel.Harmony });

                // TryParse must rebuild both the time of last use and the model list, including
                // X6A_Retail, whose name holds an underscore.
                Assert.True(IncusUsageRecord.TryParse(record.ToString(), out var read));
                Assert.Equal(record.LastUse, read.LastUse);
                Assert.Equal(record.ModelsConnected, read.ModelsConnected);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
