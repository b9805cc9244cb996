/*
 * Maps a hearing aid connection state to a boolean for binding, one way only.
 */
namespace DORRAVEL.IHearYou.Core.ValueConverters
{
    using System;
    using System.Globalization;
    using DORRAVEL.IHearYou.Core.DataModel;
    using MvvmCross.Platform.Converters;

    public class ConnectionStatusToIsConnectedConverter : MvxValueConverter<HAConnection, bool>
    {
        protected override bool Convert(HAConnection value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only Connected gives true; every other state gives false.
            return value == HAConnection.Connected;
        }
    }
}
