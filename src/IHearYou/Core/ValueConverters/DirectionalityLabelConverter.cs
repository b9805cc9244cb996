/*
 * Maps microphone polar patterns to localized option labels and back again, for a binding that
 * works in both directions.
 */
namespace DORRAVEL.IHearYou.Core.ValueConverters
{
    using System;
    using System.Globalization;
    using DORRAVEL.InfoPredict.Platform;

    public class DirectionalityLabelConverter : DORRAVELResourcesValueConverter<PolarPattern, string>
    {
        protected override string Convert(PolarPattern value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case PolarPattern.HyperCardioid:
                    return StringResources.HyperCardioidOption;
                case PolarPattern.SuperCardioid:
                    return StringResources.SuperCadrioidOption;
                case PolarPattern.Cardioid:
                    return StringResources.CardioidOption;
                case PolarPattern.Bidirectional:
                    return StringResources.BidirectionalOption;
                default:
                    // Patterns without a label give null.
                    return null;
            }
        }

        protected override PolarPattern ConvertBack(string value, Type targetType, object parameter, CultureInfo culture)
        {
            // Matching is by exact equality with the same resource strings that Convert returns,
            // so the round trip relies on the four labels being different; if two were equal, the
            // first check here would win.
            if (value == StringResources.BidirectionalOption)
            {
                return PolarPattern.Bidirectional;
            }
            if (value == StringResources.HyperCardioidOption)
            {
                return PolarPattern.HyperCardioid;
            }
            if (value == StringResources.SuperCadrioidOption)
            {
                return PolarPattern.SuperCardioid;
            }
            if (value == StringResources.CardioidOption)
            {
                return PolarPattern.Cardioid;
            }
            // Any text that isn't one of the four labels throws, including null and labels from a
            // different language.
            throw new NotSupportedException("No Polar Pattern defined for String Value: " + value);
        }
    }
}
