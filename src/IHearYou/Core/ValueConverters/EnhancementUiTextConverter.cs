/*
 * Picks the localized description for a chosen enhancement method, falling back to a default
 * no-selection text.
 */
namespace DORRAVEL.IHearYou.Core.ValueConverters
{
    using System;
    using System.Globalization;
    using DORRAVEL.IHearYou.Core.DataModel;

    public class EnhancementUiTextConverter : DORRAVELResourcesValueConverter<ProgramEnhancementMethod?, string>
    {
        protected override string Convert(ProgramEnhancementMethod? value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value.HasValue)
            {
                switch (value.Value)
                {
                    case ProgramEnhancementMethod.ReduceFeedback:
                        return StringResources.EnhancementViewReduceFeedbackText;
                    case ProgramEnhancementMethod.ReduceOwnVoiceHollow:
                        return StringResources.EnhancementViewReduceOwnVoiceHollow;
                    case ProgramEnhancementMethod.ReduceSharpSounds:
                        return StringResources.EnhancementViewReduceSharpSounds;
                    case ProgramEnhancementMethod.ReduceSoftSounds:
                        return StringResources.EnhancementViewReduceSoftSounds;
                }
            }
            // This is reached when the value is null or a method with no case above, such as
            // Undefined.
            return StringResources.EnhancementViewDefaultNoSelectionText;
        }
    }
}
