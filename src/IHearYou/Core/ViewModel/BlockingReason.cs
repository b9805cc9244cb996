/*
 * Why the UI is blocked: it is not, firmware is being written or verified, or Incus reboots.
 */
namespace DORRAVEL.IHearYou.Core.ViewModel
{
    public enum BlockingReason
    {
        Notblocking,
        WritingFirmware,
        VerifyingFirmware,
        IncusRebooting
    }
}
