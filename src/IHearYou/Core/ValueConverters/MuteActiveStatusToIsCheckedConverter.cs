/*
 * Binds a checkbox to the hearing aid's mute state.
 */
namespace DORRAVEL.IHearYou.Core.ValueConverters
{
    using System;
    using System.Globalization;
    using DORRAVEL.IHearYou.Core.DataModel;
    using MvvmCross.Platform.Converters;

    public class MuteActiveStatusToIsCheckedConverter : MvxValueConverter<HAStatus, bool>
    {
        protected override bool Convert(HAStatus value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any status other than Active shows as unchecked, so a round trip of such a status
            // comes back as Mute.
            return value == HAStatus.Active;
        }

        protected override HAStatus ConvertBack(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!value)
            {
                return HAStatus.Mute;
            }
            return HAStatus.Active;
        }
    }
}
