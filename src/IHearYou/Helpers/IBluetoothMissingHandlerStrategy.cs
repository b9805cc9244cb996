/*
 * Handles a missing Bluetooth case, given the comms adapter it concerns.
 */
using DORRAVEL.Comms.Managed;

namespace DORRAVEL.IHearYou.Helpers
{
    public interface IBluetoothMissingHandlerStrategy
    {
        void ExecuteMissingHandlerStrategy(ICommsAdapter bluetoothAdapter);
    }
}
