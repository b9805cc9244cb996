/*
 * Checks that a save, with the online backup question answered yes, posts one fitting record per
 * connected aid to an in-process ControlServer. Each record carries the aid's serial, a Fitting
 * session with the client name, and that ear's hearing data. The server's address reaches the app
 * only through an environment variable, which is cleared in finally so later tests in the process
 * do not post to a disposed server.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text.Json;
using System.Threading;
using DORRAVEL.IHearYou.Core.DataModel;
using DORRAVEL.Models.Audiology;
using DORRAVEL.Models.Fitting;
using ServerStandIn;
using Xunit;

namespace DORRAVEL.IHearYou.Tests
{
    /// <summary>The online backup after a save, posted to the control-server stand-in run in-process.</summary>
    public class OnlineBackupTests
    {
        [Fact]
        public void SaveWithOnlineBackupAllowedPostsEachConnectedAidsSerialSessionAndHearingData()
        {
            using var server = new ControlServer();
            // The address is read back from server.Address after Start rather than built from a
            // fixed port.
            server.Start(0);
            Environment.SetEnvironmentVariable(SpeechPerceptionTest.ControlServerVariable, server.Address);
            try
            {
                // The single "y" answers the online backup question that the save asks.
                using var session = new HostSession(dialogAnswers: "y\n").Connected();
                // The left aid gets a speech test so that its hearing data has an item whose Text
                // can be compared with spt.ToString() below.
                SpeechPerceptionTest.TryParse("SPT1:Left:unaided:0:500=30,1000=40", out var spt);
                session.Setup.HearingAids[audEar.Left].SPT = spt;

                session.Run("go Volume", "run SaveCommand");

                var clock = Stopwatch.StartNew();
                // The posts arrive after the save command returns, so this polls every 100 ms for
                // up to 60 s until both aids have posted. On timeout the assertions below fail.
                while (server.Fittings.Count < 2 && clock.Elapsed < TimeSpan.FromSeconds(60))
                    Thread.Sleep(100);
                var bodies = server.Fittings.Select(f => JsonDocument.Parse(f).RootElement).ToList();
                // Single also fails if the left serial was posted more than once.
                var left = bodies.Single(b => b.GetProperty("hearingAid").GetProperty("Serial").GetString() == "L1000001");
                Assert.Contains(bodies, b => b.GetProperty("hearingAid").GetProperty("Serial").GetString() == "R1000002");
                Assert.Equal((int)SessionTypeID.Fitting, left.GetProperty("session").GetProperty("SessionType").GetInt32());
                Assert.Equal(session.Setup.HearingAids[audEar.Left].ClientName, left.GetProperty("session").GetProperty("PersonFullname").GetString());
                Assert.Equal((int)audEar.Left, left.GetProperty("hearingData").GetProperty("Ear").GetInt32());
                Assert.Equal(spt.ToString(), left.GetProperty("hearingData").GetProperty("HearingDataItems")[0].GetProperty("Text").GetString());
            }
            finally
            {
                Environment.SetEnvironmentVariable(SpeechPerceptionTest.ControlServerVariable, null);
            }
        }
    }
}
