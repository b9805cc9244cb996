/*
 * Pins the rule each value converter applies, one fact per converter, by calling Convert or
 * ConvertBack directly with no target type or culture. Converters that only map values are built
 * and called bare. Those that return localized text first open a HostSession, because Strings
 * resolves IStringResources from the host's setup. Their expected texts come from the same
 * resources, so the tests hold whatever texts are loaded. Results are compared as boxed objects,
 * so a wrong return type fails as surely as a wrong value.
 */
using System;
using System.Collections.Generic;
using DORRAVEL.IHearYou.Core.DataModel;
using DORRAVEL.IHearYou.Core.Helpers;
using DORRAVEL.IHearYou.Core.ValueConverters;
using DORRAVEL.IHearYou.Core.ViewModel;
using DORRAVEL.IHearYou.Core.ViewModel.AdvancedSettings;
using DORRAVEL.IHearYou.Helpers;
using DORRAVEL.IHearYou4.Core.ValueConverters;
using DORRAVEL.InfoPredict.Platform;
using DORRAVEL.Models.Fitting;
using MvvmCross.Platform;
using Xunit;

namespace DORRAVEL.IHearYou.Tests
{
    /// <summary>The views bind through these converters; each keeps one test of its rule.</summary>
    public class ValueConverterTests
    {
        [Fact]
        public void BooleanNegationNegatesBothWaysAndTreatsNonBoolAsFalse()
        {
            // A non-bool input counts as false, so null converts to true; ConvertBack applies the
            // same negation.
            var converter = new BooleanNegationConverter();
            Assert.Equal(false, converter.Convert(true, null, null, null));
            Assert.Equal(true, converter.Convert(null, null, null, null));
            Assert.Equal(true, converter.ConvertBack(false, null, null, null));
        }

        [Fact]
        public void ConnectionStatusIsConnectedOnlyWhenConnected()
        {
            var converter = new ConnectionStatusToIsConnectedConverter();
            Assert.Equal(true, converter.Convert(HAConnection.Connected, null, null, null));
            Assert.Equal(false, converter.Convert(HAConnection.Unknown, null, null, null));
        }

        [Fact]
        public void MuteActiveStatusMapsToCheckedBothWays()
        {
            // The mapping is a two-way pair: Active is checked and Mute unchecked, and ConvertBack
            // returns the matching status for each.
            var converter = new MuteActiveStatusToIsCheckedConverter();
            Assert.Equal(true, converter.Convert(HAStatus.Active, null, null, null));
            Assert.Equal(false, converter.Convert(HAStatus.Mute, null, null, null));
            Assert.Equal(HAStatus.Mute, converter.ConvertBack(false, null, null, null));
            Assert.Equal(HAStatus.Active, converter.ConvertBack(true, null, null, null));
        }

        [Fact]
        public void ObjectLookupConverterReadsItsTableAndRejectsMissingKeys()
        {
            // The table is given at construction; a key it lacks throws KeyNotFoundException
            // rather than yielding null, so only values present in the table may be bound.
            var converter = new ObjectLookupConverter(new Dictionary<object, object> { [1] = "one" });
            Assert.Equal("one", converter.Convert(1, null, null, null));
            Assert.Throws<KeyNotFoundException>(() => converter.Convert(2, null, null, null));
        }

        [Fact]
        public void MicLevelShowsItsSliderPercentage()
        {
            // The level is looked up by exact decimal key: -3 gives "26%", while -2.5 has no entry
            // and throws, so no rounding to a nearby level takes place.
            Assert.Equal("26%", new MFIMicLevelToStringValueConverter().Convert(-3m, null, null, null));
            Assert.Throws<KeyNotFoundException>(() => new MFIMicLevelToStringValueConverter().Convert(-2.5m, null, null, null));
        }

        [Fact]
        public void NullableIntFallsBackToTheParameter()
        {
            // The parameter is returned as it is when the value is null; a present int comes back
            // as its text, so 5 becomes the string "5", not the number.
            var converter = new NullableIntWithFallbackConverter();
            Assert.Equal("n/a", converter.Convert(null, null, "n/a", null));
            Assert.Equal("5", converter.Convert(5, null, null, null));
        }
    

        [Fact]
        public void StringLinesCountsNewlinesPlusOne()
        {
            // The count is line breaks plus one: the empty string is still one line, and "\r\n" is
            // a single break, so "a\r\nb" gives 2 rather than 3.
            Assert.Equal(1, new StringLinesConverter().Convert("", null, null, null));
            Assert.Equal(2, new StringLinesConverter().Convert("a\r\nb", null, null, null));
        }

        [Fact]
        public void ContainsTellsWhetherTheSetHoldsTheEarNamedByTheParameter()
        {
            // The parameter names an ear as text, and the result says whether the set holds the
            // audEar of that name: "Left" is in the set, "Right" is not.
            var converter = new ContainsIEnumerableConverter();
            var ears = new HashSet<audEar> { audEar.Left };
            Assert.Equal(true, converter.Convert(ears, null, "Left", null));
            Assert.Equal(false, converter.Convert(ears, null, "Right", null));
        }

        [Fact]
        public void BlockingReasonShowsTheFirmwareStepsAndNothingOtherwise()
        {
            using var session = new HostSession();
            // Only the blocking reasons with a message produce text; Notblocking gives the empty
            // string, not null.
            var converter = new BlockingReasonValueConverter();
            Assert.Equal(Strings.RebootingIncus, converter.Convert(BlockingReason.IncusRebooting, null, null, null));
            Assert.Equal(string.Empty, converter.Convert(BlockingReason.Notblocking, null, null, null));
        }

        [Fact]
        public void DbfsLevelsFallIntoTheirLoudnessBands()
        {
            using var session = new HostSession();
            // The cases sit on either side of each band edge: -25 is still VerSoft while -24 is
            // Soft, and 4 is VeryLoud while 5 is Extreme; a null level shows no text at all.
            var converter = new DbfsToStringValueConverter();
            Assert.Equal(string.Empty, converter.Convert(null, null, null, null));
            Assert.Equal(Strings.VerSoft, converter.Convert(-25, null, null, null));
            Assert.Equal(Strings.Soft, converter.Convert(-24, null, null, null));
            Assert.Equal(Strings.Moderate, converter.Convert(-16, null, null, null));
            Assert.Equal(Strings.Loud, converter.Convert(-4, null, null, null));
            Assert.Equal(Strings.VeryLoud, converter.Convert(4, null, null, null));
            Assert.Equal(Strings.Extreme, converter.Convert(5, null, null, null));
        }

        [Fact]
        public void DirectionalityLabelsConvertBothWays()
        {
            using var session = new HostSession();
            // Only some patterns have labels: Omni converts to null, and text matching no label,
            // such as "Omni", makes ConvertBack throw NotSupportedException instead of returning a
            // default pattern.
            var converter = new DirectionalityLabelConverter();
            Assert.Equal(Strings.SuperCadrioidOption, converter.Convert(PolarPattern.SuperCardioid, null, null, null));
            Assert.Equal(PolarPattern.SuperCardioid, converter.ConvertBack(Strings.SuperCadrioidOption, null, null, null));
            Assert.Null(converter.Convert(PolarPattern.Omni, null, null, null));
            Assert.Throws<NotSupportedException>(() => converter.ConvertBack("Omni", null, null, null));
        }

        [Fact]
        public void EnhancementTextFallsBackToNoSelection()
        {
            using var session = new HostSession();
            var converter = new EnhancementUiTextConverter();
            Assert.Equal(Strings.EnhancementViewReduceSoftSounds, converter.Convert(ProgramEnhancementMethod.ReduceSoftSounds, null, null, null));
            Assert.Equal(Strings.EnhancementViewDefaultNoSelectionText, converter.Convert(null, null, null, null));
        }

        [Fact]
        public void InputModeShowsEachChoicesText()
        {
            using var session = new HostSession();
            Assert.Equal(Strings.InputModeTelecoil, new InputModeConverter().Convert(UIChoice.Telecoil, null, null, null));
        }

        [Fact]
        public void MicLevelDescriptionPutsThePercentageIntoItsTemplate()
        {
            using var session = new HostSession();
            // The description reuses the percentage of the mic level converter above, so -3 fills
            // the template with "26%"; both tests move together if that table changes.
            Assert.Equal(string.Format(Strings.MFIMicLevelExplainTextTemplate, "26%"),
                new MFIMicLevelToDescStringValueConverter().Convert(-3m, null, null, null));
        }

        [Fact]
        public void OmniThresholdLabelsConvertBothWaysAndRejectOthers()
        {
            using var session = new HostSession();
            // A value without a label makes Convert throw ArgumentException, so only labelled
            // thresholds may reach this converter.
            var converter = new OmniThresholdLabelConverter();
            Assert.Equal(Strings.OmniThresholdAllRounder, converter.Convert(OmniThreshold.AllRounder, null, null, null));
            Assert.Equal(OmniThreshold.AllRounder, converter.ConvertBack(Strings.OmniThresholdAllRounder, null, null, null));
            Assert.Throws<ArgumentException>(() => converter.Convert(OmniThreshold.ActivedDelayed10sec, null, null, null));
        }

        [Fact]
        public void ProgramCodeShowsItsNameItsTextOrNone()
        {
            using var session = new HostSession();
            // This converter takes the code alone. Null gives the not-connected text, WindNoise
            // has a localized text, Music comes back as the plain word "Music", and QuietProgram
            // is shown as Strings.None.
            var converter = new ProgramCodeToUIDisplayConverter();
            Assert.Equal(Strings.NotConnected, converter.Convert(null));
            Assert.Equal(Strings.WindNoise, converter.Convert(ProgramCode.WindNoise));
            Assert.Equal("Music", converter.Convert(ProgramCode.Music));
            Assert.Equal(Strings.None, converter.Convert(ProgramCode.QuietProgram));
        }

        [Fact]
        public void SessionTypeShowsManualDispatchAndFirstFitAndOtherwiseAutoSaved()
        {
            using var session = new HostSession();
            // ManualSave has its own text, while Fitting, like every type other than manual,
            // dispatch and first fit, is reported as auto-saved.
            var converter = new SessionTypeValueConverter();
            Assert.Equal(Strings.ManualSaveSession, converter.Convert(SessionTypeID.ManualSave, null, null, null));
            Assert.Equal(Strings.AutoSavedSession, converter.Convert(SessionTypeID.Fitting, null, null, null));
        }

        /// <summary>The string resources the host's Setup registered.</summary>
        private static IStringResources Strings => Mvx.Resolve<IStringResources>();
    }
}
