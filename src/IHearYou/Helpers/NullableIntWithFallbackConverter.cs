/*
 * Binding converter that shows a nullable int as text, or the converter parameter's text when the
 * value is null.
 */
using MvvmCross.Platform.Converters;
using System;
using System.Globalization;

namespace DORRAVEL.IHearYou.Helpers
{
    public class NullableIntWithFallbackConverter: MvxValueConverter<int?, String>
    {
        protected override string Convert(int? value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                // A null value with no converter parameter raises NullReferenceException here.
                return parameter.ToString();
            }
            else
            {
                return value.ToString();
            }
        }
    }
}
