/*
 * Maps omni threshold settings to localized labels and back, throwing for any value it can't map.
 */
namespace DORRAVEL.IHearYou.Core.ValueConverters
{
    using System;
    using System.Globalization;
    using DORRAVEL.InfoPredict.Platform;

    public class OmniThresholdLabelConverter : DORRAVELResourcesValueConverter<OmniThreshold, string>
    {
        protected override string Convert(OmniThreshold value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case OmniThreshold.SpeechInQuiet:
                    return StringResources.OmniThresholdSpeechInQuiet;
                case OmniThreshold.AllRounder:
                    return StringResources.OmniThresholdAllRounder;
                case OmniThreshold.SpeechInNoise:
                    return StringResources.OmniThresholdSpeechInNoise;
                default:
                    // Unlike the other label converters, an unknown threshold throws here rather
                    // than returning a fallback text.
                    throw new ArgumentException(string.Format("No String Defined for OmniThreshold:{0}", value));
            }
        }

        protected override OmniThreshold ConvertBack(string value, Type targetType, object parameter, CultureInfo culture)
        {
            // Compared to the same resources Convert uses, so text in another language or changed
            // text throws below.
            if (value == StringResources.OmniThresholdAllRounder)
            {
                return OmniThreshold.AllRounder;
            }
            if (value == StringResources.OmniThresholdSpeechInNoise)
            {
                return OmniThreshold.SpeechInNoise;
            }
            if (value == StringResources.OmniThresholdSpeechInQuiet)
            {
                return OmniThreshold.SpeechInQuiet;
            }
            throw new ArgumentException("No OmniThreshold defined for value:" + value);
        }
    }
}
