/*
 * Adapts a delegate into a one-way value converter.
 */
namespace DORRAVEL.IHearYou.Core.ValueConverters
{
    using System;
    using System.Globalization;
    using MvvmCross.Platform.Converters;

    public sealed class LambdaConverter<T1, T2> : MvxValueConverter<T1>
    {
        private Func<T1, T2> function;

        public LambdaConverter(Func<T1, T2> function)
        {
            this.function = function;
        }

        protected override object Convert(T1 value, Type targetType, object parameter, CultureInfo culture)
        {
            // The result is boxed as an object and ignores the target type, parameter and culture.
            return this.function(value);
        }
    }
}
