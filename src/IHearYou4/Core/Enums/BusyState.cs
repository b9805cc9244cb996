/*
 * Busy states; since Unknown is -1, NotBusy is 0, BusyRAM 1 and BusyEEPROM 2.
 */
namespace DORRAVEL.IHearYou4.Core.Enums
{
    public enum BusyState
    {
        Unknown = -1,
        NotBusy,
        BusyRAM,
        BusyEEPROM
    }
}
