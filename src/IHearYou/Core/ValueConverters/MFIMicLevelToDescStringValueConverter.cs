/*
 * Fits the mic level percentage into a localized explanation template.
 */
namespace DORRAVEL.IHearYou.Core.ValueConverters
{
    using System;
    using System.Globalization;

    public class MFIMicLevelToDescStringValueConverter : DORRAVELResourcesValueConverter<decimal, string>
    {
        private readonly MFIMicLevelToStringValueConverter micLevelToStringValueConverter = new MFIMicLevelToStringValueConverter();

        protected override string Convert(decimal value, Type targetType, object parameter, CultureInfo culture)
        {
            // For example -3 becomes "26%" through the inner converter and then replaces {0} in
            // the template.
            return string.Format(StringResources.MFIMicLevelExplainTextTemplate, micLevelToStringValueConverter.Convert(value, targetType, parameter, culture));
        }
    }
}
