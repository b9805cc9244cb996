/*
 * Four device states; None is zero and so is the default value.
 */
using DORRAVEL.Comms.Managed;

namespace DORRAVEL.IHearYou.Core.Models
{
    public enum DeviceState
    {
        None,
        Connected,
        Disconnected,
        Busy
    }
}
