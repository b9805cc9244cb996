/*
 * MvvmCross converter that reports whether a set of ears contains the ear named by the binding's
 * converter parameter.
 */
using DORRAVEL.IHearYou.Core.DataModel;
using DORRAVEL.IHearYou.Core.ViewModel.PrepGame;
using MvvmCross.Platform.Converters;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace DORRAVEL.IHearYou4.Core.ValueConverters
{
    [SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix", Justification = "Followed architecture for MVVMCross through I know this suffix doesn't match current .NET standard, but this is how MVVM has designed their library")]
    public class ContainsIEnumerableConverter : MvxValueConverter<HashSet<audEar>, bool>
    {
        protected override bool Convert(HashSet<audEar> value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter must be a string that exactly matches an audEar member name, because
            // Enum.Parse is case-sensitive here. A null parameter throws ArgumentNullException,
            // and an unknown name throws ArgumentException.
            audEar side = (audEar) Enum.Parse(typeof(audEar), parameter as string);
            return value.Contains(side);
        }
    }
}
