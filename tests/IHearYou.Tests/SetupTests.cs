/*
 * Drives the clinician's Setup screen, where the audiogram file path and other inputs are supplied
 * as dialog answers. After saving and reconnecting, the test checks what the aids hold. Audiogram
 * files are temporary text files with a header line and then one line per point giving ear,
 * transducer, frequency and threshold. Expected program 1 targets are computed with the same
 * prediction call the check depends on, and compared point by point in frequency order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DORRAVEL.IHearYou.Core.DataModel;
using DORRAVEL.IHearYou.Core.ViewModel;
using DORRAVEL.Models.Fitting;
using Xunit;

namespace DORRAVEL.IHearYou.Tests
{
    /// <summary>The clinician's Setup screen, run as a user would from the host.</summary>
    public class SetupTests
    {
        /// <summary>
        /// A GUID in the file name keeps files from different tests apart. Each test deletes its
        /// own file at the end.
        /// </summary>
        private static string AudiogramFile(params string[] lines)
        {
            var path = Path.Combine(Path.GetTempPath(), "ihy-audiogram-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllLines(path, lines);
            return path;
        }

        private static void Reconnect(HostSession session) => session.Run("go Home", "run ToggleConnection", "run ToggleConnection");

        /// <summary>Comfort, audibility and output limit of each point, by frequency.</summary>
        private static IEnumerable<(int, int, int, int)> Targets(DORRAVEL.InfoPredict.IFitting fitting) =>
            fitting.Values.Select(p => (p.Frequency, p.ComfortTarget, p.AudibilityTarget, p.MaximumOutputLimit)).OrderBy(t => t.Item1).ToList();

        [Fact]
        public void SetupFromAnAudiogramFileWritesTheClientAndThePredictedPrograms()
        {
            var file = AudiogramFile("AUDIOGRAM 1", "Left Headphones 500 40", "Left Headphones 1000 45", "Left Headphones 2000 55",
                "Left Headphones 4000 65", "Right Headphones 500 35", "Right Headphones 1000 40", "Right Headphones 2000 50", "Right Headphones 4000 60");
            // Answers: the file path; no online backup.
            using var session = new HostSession(dialogAnswers: file + "\nn\n").Connected();

            // ImportUnity takes the file path from the first answer. The save consumes the "n".
            session.Run("go SetUp", "set ClientName Ann Lee", "run ImportUnity", "run SaveCommand");
            Reconnect(session);

            var left = session.Setup.HearingAids[audEar.Left];
            Assert.Equal("Ann Lee", left.ClientName);
            // Only the left lines of the file end up in the left aid's thresholds.
            Assert.Equal(new Dictionary<int, int> { [500] = 40, [1000] = 45, [2000] = 55, [4000] = 65 }, left.HtlDictionary);
            // The expected fitting is predicted for the quiet program from the left aid's
            // thresholds, tube family and ICL values.
            var predicted = DORRAVEL.InfoPredict.Fitting.PredictNewFitting(
                left.PlatformModel.GetValidationContext(left.HtlDictionary, ProgramCode.QuietProgram, left.Tube.Family), null, left.IclDictionary);
            Assert.Equal(ProgramCode.QuietProgram, left.AllPrograms[1].ProgramCode);
            Assert.Equal(Targets(predicted), Targets(left.AllPrograms[1].Fitting));
            File.Delete(file);
        }

        [Fact]
        public void WipeWritesTheDefaultsWhateverWasEntered()
        {
            var file = AudiogramFile("AUDIOGRAM 1", "Left Headphones 500 40", "Left Headphones 1000 45", "Left Headphones 2000 55", "Left Headphones 4000 65");
            // Answers: remove Telecoil; no online backup; the file path.
            using var session = new HostSession(dialogAnswers: "y\nn\n" + file + "\n").Connected();
            // Telecoil is removed and saved first, so the wipe has a removed program to bring
            // back.
            session.Run("go SwitchPrograms", "run AllPrograms[1].Remove", "run SaveCommand");

            // With IsWipe set, the save ignores the entered client name and the imported
            // audiogram.
            session.Run("go SetUp", "set ClientName Ann Lee", "run ImportMedrx", "set IsWipe true", "run SaveCommand");
            Reconnect(session);

            var left = session.Setup.HearingAids[audEar.Left];
            Assert.Equal("Demo Client", left.ClientName);
            Assert.Empty(left.HtlDictionary);
            // The wipe restores exactly the quiet program and Telecoil, in key order.
            Assert.Equal(new[] { ProgramCode.QuietProgram, ProgramCode.Telecoil }, left.AllPrograms.OrderBy(p => p.Key).Select(p => p.Value.ProgramCode));
            File.Delete(file);
        }

        [Fact]
        public void AnUnaidedSpeechTestGoesToBothEarsAndAnAidedOneIsRefused()
        {
            // One answer per ImportSPT run: first an unaided test for both ears, then an aided
            // test for the left ear.
            using var session = new HostSession(dialogAnswers: "SPT1:Both:unaided:1:500=30,1000=35\nSPT1:Left:aided:1:500=30,1000=35\n").Connected();

            session.Run("go SetUp", "run ImportSPT");
            var setup = Assert.IsType<SetupViewModel>(session.Screen);
            Assert.False(setup.InitLeft.SPT.IsAided);
            // A test for both ears puts the same object on each ear.
            Assert.Same(setup.InitLeft.SPT, setup.InitRight.SPT);

            var unaided = setup.InitLeft.SPT;
            session.Run("run ImportSPT");
            // The aided test is refused, and the earlier unaided object stays in place.
            Assert.Same(unaided, setup.InitLeft.SPT);
        }

        [Fact]
        public void MalformedAudiogramFileIsRefused()
        {
            // The same frequency twice.
            var file = AudiogramFile("AUDIOGRAM 1", "Left Headphones 500 30", "Left Headphones 500 35");
            using var session = new HostSession(dialogAnswers: file + "\n").Connected();

            session.Run("go SetUp", "run ImportOtovation");

            var setup = Assert.IsType<SetupViewModel>(session.Screen);
            // A repeated frequency rejects the whole file, so no thresholds are loaded and a
            // warning is logged.
            Assert.Empty(setup.HTLs);
            Assert.Contains("[Warn]", session.Output);
            File.Delete(file);
        }
    }
}
