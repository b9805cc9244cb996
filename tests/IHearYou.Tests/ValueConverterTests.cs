using System;
using System.Collections.Generic;
using DORRAVEL.IHearYou.Core.DataModel;
using DORRAVEL.IHearYou.Core.ValueConverters;
using DORRAVEL.IHearYou.Helpers;
using Xunit;

namespace DORRAVEL.IHearYou.Tests
{
    /// <summary>The views bind through these converters; each keeps one test of its rule.</summary>
    public class ValueConverterTests
    {
        [Fact]
        public void BooleanNegationNegatesBothWaysAndTreatsNonBoolAsFalse()
        {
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
            var converter = new MuteActiveStatusToIsCheckedConverter();
            Assert.Equal(true, converter.Convert(HAStatus.Active, null, null, null));
            Assert.Equal(false, converter.Convert(HAStatus.Mute, null, null, null));
            Assert.Equal(HAStatus.Mute, converter.ConvertBack(false, null, null, null));
            Assert.Equal(HAStatus.Active, converter.ConvertBack(true, null, null, null));
        }

        [Fact]
        public void LambdaConverterAppliesItsFunction()
        {
            Assert.Equal(6, new LambdaConverter<int, int>(x => x * 2).Convert(3, null, null, null));
        }

        [Fact]
        public void ObjectLookupConverterReadsItsTableAndRejectsMissingKeys()
        {
            var converter = new ObjectLookupConverter(new Dictionary<object, object> { [1] = "one" });
            Assert.Equal("one", converter.Convert(1, null, null, null));
            Assert.Throws<KeyNotFoundException>(() => converter.Convert(2, null, null, null));
        }

        [Fact]
        public void MicLevelShowsItsSliderPercentage()
        {
            Assert.Equal("26%", new MFIMicLevelToStringValueConverter().Convert(-3m, null, null, null));
            Assert.Throws<KeyNotFoundException>(() => new MFIMicLevelToStringValueConverter().Convert(-2.5m, null, null, null));
        }

        [Fact]
        public void NullableIntFallsBackToTheParameter()
        {
            var converter = new NullableIntWithFallbackConverter();
            Assert.Equal("n/a", converter.Convert(null, null, "n/a", null));
            Assert.Equal("5", converter.Convert(5, null, null, null));
        }
    }
}
