/*
 * Categories for timed analytics, from save and connect to firmware update and the Incus reboot
 * after it.
 */
namespace DORRAVEL.IHearYou4.Core.Analytics
{
    public enum AnalyticTimedCategory
    {
        Save,
        Connect,
        Previewed,
        SaveComplete,
        Setup,
        Wipe,
        FirmwareUpdate,
        IncusReBootAfterUpdate,
    }
}
