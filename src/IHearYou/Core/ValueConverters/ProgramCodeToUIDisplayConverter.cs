/*
 * Gives the display name for a program code: localized text for some codes, the bare enum name for
 * others, and fixed texts for null and unknown codes.
 */
namespace DORRAVEL.IHearYou.Core.ValueConverters
{
    using System;
    using System.Globalization;
    using DORRAVEL.Models.Fitting;

    public class ProgramCodeToUIDisplayConverter : DORRAVELResourcesValueConverter<ProgramCode?, string>
    {
        protected override string Convert(ProgramCode? value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!value.HasValue)
            {
                // A null code means there is no program to show, so the not-connected text is
                // used.
                return StringResources.NotConnected;
            }

            switch (value.Value)
            {
                case ProgramCode.BackgroundNoise:
                    return StringResources.BackgroundNoise;

                case ProgramCode.WindNoise:
                    return StringResources.WindNoise;

                case ProgramCode.AuditoryNeuropathy:
                    return StringResources.AuditoryNeuropathy;

                case ProgramCode.StreamingProgram:
                    return StringResources.StreamingProgramName;

                case ProgramCode.Music:
                case ProgramCode.Phone:
                case ProgramCode.Telecoil:
                case ProgramCode.Undefined:
                case ProgramCode.Everyday:
                case ProgramCode.SceneClassSpeechInQuiet:
                case ProgramCode.SceneClassSpeechInWind:
                case ProgramCode.SpeechInNoise:
                case ProgramCode.Car:
                case ProgramCode.Restaurant:
                    // These are shown by enum name, not localized; for example ProgramCode.Music
                    // gives "Music".
                    return value.ToString();

                default:
                    // Codes not listed above show the localized "none" text.
                    return StringResources.None;
            }
        }

        public string Convert(ProgramCode? value)
        {
            // Helper for code callers: passes null for the target type, parameter and culture,
            // which this converter does not use.
            return this.Convert(value, null, null, null).ToString();
        }
    }
}
