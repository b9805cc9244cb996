/*
 * Turns a blocking reason into its localized status text, with an empty string for reasons that
 * have no text of their own.
 */
namespace DORRAVEL.IHearYou.Core.ValueConverters
{
    using System;
    using System.Globalization;
    using DORRAVEL.IHearYou.Core.ViewModel;

    public class BlockingReasonValueConverter : DORRAVELResourcesValueConverter<BlockingReason, string>
    {
        protected override string Convert(BlockingReason value, Type targetType, object parameter, CultureInfo culture)
        {
            string blockingReason;
            switch (value)
            {
                case BlockingReason.IncusRebooting:
                    blockingReason = StringResources.RebootingIncus;
                    break;
                
                case BlockingReason.VerifyingFirmware:
                    blockingReason = StringResources.VerifyingIncusFirmware;
                    break;

                case BlockingReason.WritingFirmware:
                    blockingReason = StringResources.WritingIncusFirmware;
                    break;

                default:
                    // Any other reason, for example one with no blocking, shows nothing instead of
                    // throwing.
                    blockingReason = string.Empty;
                    break;
            }

            return blockingReason;
        }
    }
}
