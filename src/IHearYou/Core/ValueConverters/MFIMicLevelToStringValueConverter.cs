/*
 * Shows a mic level as the matching slider percentage.
 */
namespace DORRAVEL.IHearYou.Core.ValueConverters
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using MvvmCross.Platform.Converters;

    public class MFIMicLevelToStringValueConverter : MvxValueConverter<decimal, string>
    {
        /// <summary>
        /// Whole steps from -6 to 0, eight points apart: -6 gives 2 and 0 gives 50.
        /// </summary>
        private readonly IReadOnlyDictionary<decimal, int> MicLevelToSliderPercentage = new Dictionary<decimal, int>
        {
            {-6m, 2},
            {-5m, 10},
            {-4m, 18},
            {-3m, 26},
            {-2m, 34},
            {-1m, 42},
            {0m, 50}
        };

        protected override string Convert(decimal value, Type targetType, object parameter, CultureInfo culture)
        {
            // A level that isn't in the table, such as -2.5 or 1, makes the lookup throw.
            return string.Format("{0}%", MicLevelToSliderPercentage[value]);
        }
    }
}
