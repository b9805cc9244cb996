/*
 * Counts the lines in a string for binding. Each newline adds one, so "a\nb" gives 2 and an empty
 * string gives 1.
 */
using System;
using System.Linq;
using MvvmCross.Platform.Converters;
using System.Globalization;

using DORRAVEL.Logger;

namespace DORRAVEL.IHearYou.Core.ValueConverters
{
    public sealed class StringLinesConverter : MvxValueConverter<string>
    {
        protected override object Convert(string value, Type targetType, object parameter, CultureInfo culture) 
            => value.ToCharArray().Where(c => c == '\n').Count() + 1;
    }
}
