/*
 * Converts a bound value by looking it up in a supplied table.
 */
namespace DORRAVEL.IHearYou.Core.ValueConverters
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using MvvmCross.Platform.Converters;

    public sealed class ObjectLookupConverter : MvxValueConverter
    {
        private IDictionary<object, object> lookup;

        public ObjectLookupConverter()
        {
        }

        public ObjectLookupConverter(IDictionary<object, object> table)
        {
            this.lookup = table;
        }

        public override object Convert(object state, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns whatever the table maps the value to. The parameterless constructor assigns
            // no table.
            return this.lookup[state];
        }
    }
}
