/*
 * Tests the app's own rules on the maker's types one at a time: volume and fitting changes on a
 * connected aid, loudness balancing, CAS offsets, storing a program's fitting at the device's bin
 * width, creating programs from defaults, and voice-prompt sound sets for models. Aids come from a
 * default simulated adapter, and raw memory comes from a 64-bin Ezairo layout.
 */
using System.Collections.Generic;
using System.Linq;
using DORRAVEL.IHearYou.Core.DataModel;
using DORRAVEL.Comms.Simulation;
using DORRAVEL.IHearYou.Helpers;
using DORRAVEL.IHearYou4.Core.Models;
using DORRAVEL.IHearYou4.Core.Helpers.Extensions;
using DORRAVEL.InfoPredict;
using DORRAVEL.InfoPredict.Platform;
using DORRAVEL.Models.Device;
using DORRAVEL.Models.Fitting;
using TorreVik.Eulear.EulearApi;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework;
using TorreVik.Eulear.Simulation;
using Xunit;

namespace DORRAVEL.IHearYou.Tests
{
    /// <summary>
    /// Rules of the app's own code that work on the maker's types (fittings, programs, models,
    /// audiograms); one test per rule.
    /// </summary>
    public class MakerTests
    {
        /// <summary>
        /// 64 bins is the width that BinWidthFactor's -5 dB belongs to; changing one means changing
        /// the other.
        /// </summary>
        private const int Bins = 64;

        /// <summary>At 64 bins each channel is 125 Hz wide: 5 dB below the 250 Hz reference width.</summary>
        private const int BinWidthFactor = -5;

        private static PropertyGroup NewMemory() => DeviceLayout.Build(HearingAidPlatform.Ezairo, Bins);

        private static Fitting NewFitting(ProgramCode purpose, int comfortAt1000 = 61) =>
            new Fitting(Fitting.FittingFrequencies.Select(f => new FittingPoint(f, 40, f == 1000 ? comfortAt1000 : 60, 20, 100, purpose)), purpose);

        private static ProgramData NewProgram(PropertyGroup memory, ProgramCode code) =>
            new ProgramData(memory[StandardPropertyItemIds.Programs + ".0"], 1, Bins) { ProgramCode = code };

        private static HearingAid ConnectLeftAid()
        {
            var adapter = new SimulatedBluetoothAdapter(new CommsSimulationSettings());
            var set = new HearingAidSet();
            set.Connect(adapter.AcquireDevice(adapter.Programmers.Single().Address));
            return set[audEar.Left];
        }

        [Fact]
        public void VolumeChangesApplyToTheOriginalFittingNotTheLiveOne()
        {
            var aid = ConnectLeftAid();
            var original = new Fitting(aid.LiveProfile.Fitting.Values, aid.LiveProfile.Fitting.FittingPurpose);

            // Each call applies its change to the same original fitting, so the second call
            // replaces the first instead of adding to it.
            aid.MakeUpdatesToVolume(original, 2);
            aid.MakeUpdatesToVolume(original, 3);

            // The live volume ends at the original plus 3, not plus 5.
            Assert.Equal(original.Volume() + 3, aid.LiveProfile.Fitting.Volume());
        }

        [Fact]
        public void ApplyingAFittingGivesEachProgramItsOwnPurpose()
        {
            var aid = ConnectLeftAid();
            var codes = aid.AllPrograms.ToDictionary(p => p.Key, p => p.Value.ProgramCode);

            // The fitting is given as a quiet-program fitting, but each program keeps its own code
            // as the fitting's purpose.
            aid.ApplyFitting(NewFitting(ProgramCode.QuietProgram, comfortAt1000: 70));

            // Every program takes the new comfort target of 70 at 1000 Hz.
            Assert.All(aid.AllPrograms, p => Assert.Equal((codes[p.Key], 70), (p.Value.Fitting.FittingPurpose, p.Value.Fitting[1000].ComfortTarget)));
        }

        [Fact]
        public void BalancingStartsFromTheMeasuredLevelsOnceItHasRun()
        {
            var aid = ConnectLeftAid();
            aid.IclDictionary = new Dictionary<int, int> { [500] = 75, [1000] = 80, [1500] = 80, [2000] = 85, [3000] = 90, [4000] = 95 };
            // A counter of 1 marks balancing as having run, so the preview starts from the
            // measured ICLs instead of defaults.
            aid.LoudnessBalancingCounter = 1;

            var model = new BalanceLoudnessModel(aid, new ContinuationTaskDoer(e => { }));

            Assert.Equal(aid.IclDictionary.OrderBy(kv => kv.Key), model.PreviewedState.ICLs.OrderBy(kv => kv.Key));
        }

        [Fact]
        public void CasOffsetAppliesEachOffsetToTheBasisPoint()
        {
            var offset = new ProgramEnhancement.CasOffset { Frequency = 1000, GainOffset = -2, AudibilityTargetOffset = 1, ComfortTargetOffset = -3, MaximumOutputLimitOffset = -4 };
            var point = offset.Apply(NewFitting(ProgramCode.Everyday));
            // At 1000 Hz the basis point is 40/61/20/100; the offsets give audibility 41, comfort
            // 58, maximum gain 18 and maximum output 96.
            Assert.Equal((1000, 41, 58, 18, 96), (point.Frequency, point.AudibilityTarget, point.ComfortTarget, point.MaximumGain, point.MaximumOutputLimit));
        }

        [Fact]
        public void CasOffsetsAddOnlyAtTheSameFrequency()
        {
            var a = new ProgramEnhancement.CasOffset { Frequency = 500, GainOffset = 1 };
            // Offsets at the same frequency add field by field, so 1 + 2 gives 3; at different
            // frequencies the sum throws.
            Assert.Equal(3, (a + new ProgramEnhancement.CasOffset { Frequency = 500, GainOffset = 2 }).GainOffset);
            Assert.Throws<System.ArgumentException>(() => a + new ProgramEnhancement.CasOffset { Frequency = 1000 });
        }

        [Fact]
        public void ProgramFittingIsStoredAtTheDeviceBinWidthAndReadBackAtTheReference()
        {
            var memory = NewMemory();
            var program = NewProgram(memory, ProgramCode.Everyday);

            program.Fitting = NewFitting(ProgramCode.Everyday);

            var stored = memory["Programs.0.Amplifier3Module.ComfortTargets_dBSPL"].AsPoints().Value.Single(p => p.X == 1000);
            // At 64 bins the stored comfort target is 61 - 5 = 56, and reading it back converts to
            // the reference width, giving 61 again.
            Assert.Equal(61 + BinWidthFactor, stored.Y);
            Assert.Equal(61, program.Fitting[1000].ComfortTarget);
        }

        [Fact]
        public void ProgramRejectsAFittingForAnotherPurposeOrAnAidOfAnotherBinCount()
        {
            var program = NewProgram(NewMemory(), ProgramCode.Everyday);
            // A program coded Everyday refuses a Music fitting with an ArgumentException.
            Assert.Throws<System.ArgumentException>(() => program.Fitting = NewFitting(ProgramCode.Music));

            var program32 = new ProgramData(NewMemory()[StandardPropertyItemIds.Programs + ".0"], 1, 32);
            // A program built for 32 bins refuses a parent aid with another bin count by throwing
            // InvalidOperationException.
            Assert.Throws<System.InvalidOperationException>(() => program32.Parent = ConnectLeftAid());
        }

        [Fact]
        public void CreatingAProgramNeedsADefaultForEachPropertyButIgnoredOnesAndAPropertyForEachDefault()
        {
            var aid = ConnectLeftAid();
            var items = (PropertyGroup)aid.EulearDevice.Properties[StandardPropertyItemIds.Programs + ".0"];
            // Children are cloned so that the connected aid's own properties are never changed by
            // the creation.
            ProgramData Create(IEnumerable<PropertyItem> children) =>
                ProgramData.CreateProgram(new PropertyGroup("0", children.Select(c => c.Clone())), NewFitting(ProgramCode.Everyday), aid.DefaultProperties);

            // An extra calibration group is accepted without a default.
            Create(items.Append(new PropertyGroup(StandardPropertyItemIds.CalibrationModule, new[] { new NumericPropertyItem("5", 0) })));

            var extra = Assert.Throws<System.InvalidOperationException>(() => Create(items.Append(new NumericPropertyItem("Extra_dB", 0))));
            Assert.Equal("No default was specified for the property Extra_dB", extra.Message);
            // Removing ProgramEnabled fails because a default exists with no property to receive
            // it.
            var missing = Assert.Throws<System.InvalidOperationException>(() => Create(items.Where(i => i.Identifier != StandardPropertyItemIds.ProgramEnabled)));
            Assert.Equal($"The expected property {StandardPropertyItemIds.ProgramEnabled} was not found in the property group", missing.Message);
        }

        [Fact]
        public void GnModelsDefaultToVoicePromptSoundSetOne()
        {
            var gn = new Model(HearingAidPlatform.DCM400, "3", Manufacturer.GN, Bins, HltModelCode.HarmonyOpen);
            Assert.Equal(1, VoicePrompt.GetDefaultAudioSetForModel(gn));
            // GN models default to sound set 1 and reject set 0.
            Assert.False(VoicePrompt.IsAudioSetSuitableForModel(gn, 0));
        }

        [Fact]
        public void MarketingModelsShowTheirRetailName()
        {
            Assert.Equal("SIE-64", MarketingModel.E64.UIString());
            Assert.Equal("Harmony", MarketingModel.Harmony.UIString());
        }
    }
}
