/*
 * Negates a bound boolean in both directions, treating null or a non-boolean value as false.
 */
namespace DORRAVEL.IHearYou.Core.ValueConverters
{
    using System;
    using System.Globalization;
    using MvvmCross.Platform.Converters;

    public sealed class BooleanNegationConverter : MvxValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // For example false gives true, true gives false, and null gives true.
            return (!(value is bool) || !(bool)value);
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (!(value is bool) || !(bool)value);
        }
    }
}
