/*
 * Turns a session type into its display label from the string resources. Manual save, dispatch and
 * first fit each get their own label.
 */
using DORRAVEL.IHearYou.Core.ViewModel;
using DORRAVEL.Models.Fitting;
using MvvmCross.Platform.Converters;
using System;
using System.Globalization;

namespace DORRAVEL.IHearYou.Core.ValueConverters
{
    public class SessionTypeValueConverter : DORRAVELResourcesValueConverter<SessionTypeID, string>
    {
        protected override string Convert(SessionTypeID value, Type targetType, object parameter, CultureInfo culture)
        {
            string output;
            // InitialFit and every value not tested here, including AutoSave, all produce the
            // auto-saved label.
            if (value == SessionTypeID.ManualSave)
                output = StringResources.ManualSaveSession;
            else if (value == SessionTypeID.Dispatch)
                output = StringResources.DispatchSession;
            else if (value == SessionTypeID.FirstFit)
                output = StringResources.FirstFitSession;
            else if (value == SessionTypeID.AutoSave)
                output = StringResources.AutoSavedSession;
            else if (value == SessionTypeID.InitialFit)
                output = StringResources.AutoSavedSession;
            else
                output = StringResources.AutoSavedSession;
            return output;
        }
    }
}
