/*
 * Tests the app's own rules on the chip API one at a time. It covers copying values between
 * property items, applying a value dictionary to a group, validating both calibration layouts,
 * bin-width compensation from channel layouts, and how voice prompts pack their custom ids. The
 * helpers build small PropertyGroups and prompts in memory, so each rule runs without a device.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DORRAVEL.Eulear.PropertyItems;
using DORRAVEL.IHearYou.Core.DataModel;
using DORRAVEL.InfoPredict.Platform;
using DORRAVEL.Models.Device;
using TorreVik.Eulear.EulearApi;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.CAS;
using TorreVik.Eulear.Utilities;
using Xunit;
using Cal = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework.CalibrationScheme2PropertyItemIds;

namespace DORRAVEL.IHearYou.Tests
{
    /// <summary>
    /// Rules of the app's own code on the chip API: copying property values, applying defaults, validating
    /// calibration, bin-width compensation and voice-prompt ids; one test per rule.
    /// </summary>
    public class EulearTests
    {
        /// <summary>
        /// Builds a numeric collection item; its length is the number of values given, which
        /// matters to SetValue's length check.
        /// </summary>
        private static NumericCollectionPropertyItem Numbers(string id, params decimal[] values) => new NumericCollectionPropertyItem(id, values);

        /// <summary>
        /// Numbered calibration layout, with items keyed "1" to "9" and no "8"; item "5" holds the
        /// mic delay that the tests vary.
        /// </summary>
        private static PropertyGroup NumberedCalibration(decimal micDelay) => new PropertyGroup(Cal.CalibrationModule, new PropertyItem[]
        {
            Numbers("1", 0, 1, -1), Numbers("2", 0, 0, 0), Numbers("3", -100), Numbers("4", 0),
            Numbers("5", micDelay), Numbers("6", 0), Numbers("7", 20), Numbers("9", 10),
        });

        /// <summary>
        /// Four points at x = 0..3, all at height y, so every calibration point has the same value.
        /// </summary>
        private static PointsPropertyItem Points(string id, decimal y)
        {
            var points = new PointCollection();
            points.AddRange(Enumerable.Range(0, 4).Select(x => new Point2D(x, y)));
            return new PointsPropertyItem(id, points);
        }

        /// <summary>
        /// Builds an Amplifier3 module with a count of active channels and a Channels group whose
        /// items "0", "1", … hold each channel's first bin.
        /// </summary>
        private static PropertyGroup CasModule(int activeChannels, params int[] channelStarts) => new PropertyGroup(CasPropertyItemIds.Amplifier3Module, new PropertyItem[]
        {
            new NumericPropertyItem(CasPropertyItemIds.NumberOfActiveChannels, activeChannels),
            new PropertyGroup(CasPropertyItemIds.Channels, channelStarts.Select((start, i) => new NumericPropertyItem(i.ToString(CultureInfo.InvariantCulture), start))),
        });

        /// <summary>
        /// Fixed culture lookup for prompts: language id 9 is en-AU and any other id is en-GB;
        /// going the other way, en-AU gives 9 and every other culture gives 2.
        /// </summary>
        private sealed class Cultures : VoicePrompt.ICultureIdentifier
        {
            public CultureInfo GetCultureInfo(int lcid) => lcid == 9 ? new CultureInfo("en-AU") : new CultureInfo("en-GB");

            public int GetLcid(CultureInfo cultureInfo) => cultureInfo.Name == "en-AU" ? 9 : 2;
        }

        /// <summary>
        /// Program0 group holding the prompt's CustomId, volume and enabled flag, read through the
        /// Cultures lookup above.
        /// </summary>
        private static VoicePrompt Prompt(decimal customId) => new VoicePrompt(new PropertyGroup("Program0", new PropertyItem[]
        {
            new NumericPropertyItem("CustomId", customId), new NumericPropertyItem("Volume_dB", -6), new ChoicePropertyItem("Enabled", true),
        }), new Cultures());

        [Fact]
        public void SetValueParsesASerialisedValueIntoTheTarget()
        {
            var target = new NumericPropertyItem("VolumeMax_dB", 6);
            // The serialised item carries its value as text, and SetValue parses "9" into the
            // decimal 9.
            target.SetValue(new SerialisedPropertyItem("Programs.0.ProgramConfigModule.VolumeMax_dB", "9"));
            Assert.Equal(9m, target.Value);
        }

        [Fact]
        public void SetValueCopiesACollectionIntoTheTargetsOwnCollection()
        {
            var target = Numbers("1", 0, 0, 0);
            var values = target.Values;
            target.SetValue(Numbers("1", 1, 2, 3));
            // SetValue keeps the target's own collection object and overwrites its elements, so
            // references taken earlier see the new values.
            Assert.Same(values, target.Values);
            Assert.Equal(new[] { 1m, 2m, 3m }, values);
        }

        [Fact]
        public void SetValueRefusesAnotherKind()
        {
            Assert.Throws<ArgumentException>(() => new NumericPropertyItem("a", 1).SetValue(Numbers("a", 1)));
        }

        [Fact]
        public void SetValueRefusesACollectionOfAnotherLength()
        {
            // A two-value target refuses three values with an ArgumentException instead of
            // resizing.
            Assert.Throws<ArgumentException>(() => Numbers("1", 0, 0).SetValue(Numbers("1", 1, 2, 3)));
        }

        [Fact]
        public void SetValueReadsAStoredNumberAsABool()
        {
            var target = new ChoicePropertyItem("DualMicModeEnabled", false);
            // A database item stores the flag as the number 1, and the choice item reads it back
            // as true.
            target.SetValue(new DatabaseSerialisedPropertyItem("WnrModule.DualMicModeEnabled", 1m));
            Assert.True(target.AsBool());
        }

        [Fact]
        public void ApplyAllValuesIntoGroupReportsBothKindsOfMismatch()
        {
            var group = new PropertyGroup("Programs", new PropertyItem[]
            {
                new NumericPropertyItem("StartupDelay_s", 0),
                new PropertyGroup("ProgramConfigModule", new[] { new NumericPropertyItem("VolumeMax_dB", 6) }),
            });
            var values = new Dictionary<string, string> { { "StartupDelay_s", "2" }, { "Unknown_dB", "1" } };

            // Keys are paths relative to the group. StartupDelay_s is applied; Unknown_dB has no
            // target; the nested ProgramConfigModule.VolumeMax_dB gets no value, so it is reported
            // by its dotted path.
            values.ApplyAllValuesIntoGroup(group, out var valuesWithoutTarget, out var targetsWithoutValue);

            Assert.Equal(2m, group["StartupDelay_s"].GetDecimal());
            Assert.Equal(new[] { "Unknown_dB" }, valuesWithoutTarget);
            Assert.Equal(new[] { "ProgramConfigModule.VolumeMax_dB" }, targetsWithoutValue);
        }

        [Fact]
        public void NumberedCalibrationInRangeIsValid()
        {
            // A mic delay of 455 passes together with the other values set in NumberedCalibration,
            // and a valid result carries a null message.
            var validation = CalibrationValidation.Validate(NumberedCalibration(455));
            Assert.True(validation.IsCalibrationValid);
            Assert.Null(validation.CalibrationValidationFailureMessage);
        }

        [Fact]
        public void NumberedCalibrationNamesTheMicDelayOutOfRange()
        {
            var validation = CalibrationValidation.Validate(NumberedCalibration(0));
            Assert.False(validation.IsCalibrationValid);
            // A mic delay of 0 fails, and the message starts by naming the mic-delay value.
            Assert.StartsWith("Mic-delay value", validation.CalibrationValidationFailureMessage);
        }

        [Fact]
        public void NamedCalibrationChecksTheSumOfInputAndOutputCals()
        {
            var module = new PropertyGroup(Cal.CalibrationModule, new PropertyItem[]
            {
                Points(Cal.FrontInput_dB, 60), Points(Cal.Output_dB, 45), new NumericPropertyItem(Cal.RearInput_dB, 0),
                new NumericPropertyItem(Cal.MicDelay_us, 45), new NumericPropertyItem(Cal.TelecoilSensitivity_dB, 20), new NumericPropertyItem(Cal.FbcBulkDelay_us, 500),
            });
            // Front input at 60 and output at 45 on every point give exactly the input/output-cal
            // message as the reported failure.
            Assert.Equal("The difference between input- and output-cals was too large", CalibrationValidation.Validate(module).CalibrationValidationFailureMessage);
        }

        [Fact]
        public void CalibrationOfAnotherGroupIsRefused()
        {
            // Only the calibration module may be validated; a group named Programs throws
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => CalibrationValidation.Validate(new PropertyGroup("Programs", new[] { Numbers("1", 0) })));
        }

        [Fact]
        public void CalibrationWithoutAKnownLayoutIsRefused()
        {
            // An empty calibration module matches neither the numbered nor the named layout and
            // throws.
            Assert.Throws<ArgumentException>(() => CalibrationValidation.Validate(new PropertyGroup(Cal.CalibrationModule)));
        }

        [Fact]
        public void WithoutChannelsEveryBinIsAChannel()
        {
            var calculator = BinCompensationCalculator.FromCasModule(new PropertyGroup(CasPropertyItemIds.AdroModule), 64);
            // An ADRO module has no channels, so each of the 64 bins counts as its own channel;
            // compensation at 1000 Hz takes 60 to 55, which is 5 dB.
            Assert.Equal(55m, calculator.ToSourceBinWidth(1000, 60));
        }

        [Fact]
        public void ChannelWidthsGiveFiveDecibelsPerDoubling()
        {
            var calculator = BinCompensationCalculator.FromCasModule(CasModule(11, 0, 1, 2, 3, 4, 5, 7, 9, 13, 17, 25), 32);
            // With 32 bins, 1000 Hz sits in a one-bin channel (0 dB). 1500 Hz is in the channel
            // starting at bin 5, two bins wide (5 dB). 3000 Hz is in the one starting at bin 9,
            // four bins wide (10 dB). 6000 Hz is in the one starting at bin 17, eight bins wide
            // (15 dB).
            Assert.Equal(new[] { 0, 5, 10, 15 }, new[] { 1000, 1500, 3000, 6000 }.Select(f => 60 - calculator.ToReferenceBinWidth(f, 60)));

            // One 4000 Hz wide channel spanning 4000 and 6000 Hz gives both its width.
            var wide = BinCompensationCalculator.FromCasModule(CasModule(9, 0, 1, 2, 3, 4, 5, 7, 9, 16), 32);
            // The last channel runs from bin 16 to bin 32, sixteen bins wide, four doublings, so
            // both frequencies give 20 dB.
            Assert.Equal(new[] { 20, 20 }, new[] { 4000, 6000 }.Select(f => 60 - wide.ToReferenceBinWidth(f, 60)));
        }

        [Fact]
        public void MoreActiveChannelsThanChannelsIsRefused()
        {
            // Three active channels but only two channel starts throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => BinCompensationCalculator.FromCasModule(CasModule(3, 0, 16), 32));
        }

        [Fact]
        public void ChannelsNeedTheActiveChannelCount()
        {
            var module = new PropertyGroup(CasPropertyItemIds.AdroModule, new[] { new PropertyGroup(CasPropertyItemIds.Channels, new[] { new NumericPropertyItem("0", 0) }) });
            // A Channels group without NumberOfActiveChannels beside it throws instead of guessing
            // the count.
            Assert.Throws<InvalidOperationException>(() => BinCompensationCalculator.FromCasModule(module, 32));
        }

        [Fact]
        public void SoundSetZeroPacksLanguageTimesHundredPlusEvent()
        {
            var prompt = Prompt(0);
            prompt.LanguageCulture = VoicePrompt.DefaultCulture;
            prompt.VoiceEvent = VoicePromptEvent.ProgTelecoil;
            // On sound set 0 the id is 100 times the language id plus the event number, so 905
            // here.
            Assert.Equal(905, prompt.CustomPromptId);
        }

        [Fact]
        public void OtherSoundSetsPackEventSetAndLanguageInBits()
        {
            var prompt = Prompt(903);
            prompt.AudioSet = 2;
            // With AudioSet 2, an id read as 903 (language 9, event 3) is repacked with the event
            // at bit 8, the set at bit 5 and the language at bit 0: 2304 + 64 + 3 = 2371.
            Assert.Equal((9 << 8) + (2 << 5) + 3, prompt.CustomPromptId);
            // The unpacked parts name the resource: event 3 as V003, set 2 as S2, and language 9
            // as en-AU through the Cultures lookup.
            Assert.Equal((VoicePromptEvent.ProgWind, "en-AU", "V003_S2_en-AU"), (prompt.VoiceEvent, prompt.LanguageCulture.Name, prompt.VoicePromptResourceName));
        }

        [Fact]
        public void UsEnglishOnSoundSetZeroIsTheBareEvent()
        {
            var prompt = Prompt(903);
            prompt.LanguageCulture = new CultureInfo("en-US");
            // US English on sound set 0 leaves only the event number, 3, with no language part.
            Assert.Equal(3, prompt.CustomPromptId);
        }

        [Fact]
        public void APromptOfAnotherEventRequiresAnUpdate()
        {
            var model = new Model(HearingAidPlatform.Ezairo, "3", Manufacturer.Unspecified, 64, null);
            var prompt = Prompt(901);
            // Id 901 already holds the ProgEveryday prompt, so only a different event such as
            // ProgNoisy needs an update.
            Assert.False(prompt.RequiresUpdate(VoicePromptEvent.ProgEveryday, VoicePrompt.DefaultCulture, model));
            Assert.True(prompt.RequiresUpdate(VoicePromptEvent.ProgNoisy, VoicePrompt.DefaultCulture, model));
        }
    }
}
