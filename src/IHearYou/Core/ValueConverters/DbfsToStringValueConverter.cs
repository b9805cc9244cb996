/*
 * Buckets a level into a localized loudness word, with an empty string when there is no level.
 */
namespace DORRAVEL.IHearYou.Core.ValueConverters
{
    using System;
    using System.Globalization;

    public class DbfsToStringValueConverter : DORRAVELResourcesValueConverter<int?, string>
    {
        protected override string Convert(int? value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!value.HasValue)
            {
                return string.Empty;
            }

            // The bands are: below -24, -24 to -17, -16 to -11, -10 to -4, -3 to 4, and above 4.
            // For example -10 is not below -10, so it falls to Loud.
            if (value.Value < -24)
            {
                return StringResources.VerSoft;
            }

            if (value.Value < -16)
            {
                return StringResources.Soft;
            }

            if (value.Value < -10)
            {
                return StringResources.Moderate;
            }

            if (value.Value <= -4)
            {
                return StringResources.Loud;
            }

            if (value.Value <= 4)
            {
                return StringResources.VeryLoud;
            }

            return StringResources.Extreme;
        }
    }
}
