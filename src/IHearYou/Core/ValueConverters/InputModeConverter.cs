/*
 * Gives localized labels for the three input mode choices.
 */
namespace DORRAVEL.IHearYou.Core.ValueConverters
{
    using System;
    using System.Globalization;
    using DORRAVEL.IHearYou.Core.ViewModel.AdvancedSettings;

    public class InputModeConverter : DORRAVELResourcesValueConverter<UIChoice, string>
    {
        protected override string Convert(UIChoice value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case UIChoice.Directional:
                    return StringResources.InputModeDirectional;
                case UIChoice.Omni:
                    return StringResources.InputModeOmni;
                case UIChoice.Telecoil:
                    return StringResources.InputModeTelecoil;
                default:
                    // Any other choice is shown by its enum name, which is not localized.
                    return value.ToString();
            }
        }
    }
}
