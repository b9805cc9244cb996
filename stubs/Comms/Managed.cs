// Stand-in for the maker's DORRAVEL.Comms library (not served): the phone's Bluetooth adapter, the link to an Incus
// programmer and the programmer itself.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DORRAVEL.Comms.Simulation;

namespace DORRAVEL.Comms.Managed
{
    /// <summary>
    /// The phone's Bluetooth adapter.
    /// </summary>
    public interface ICommsAdapter
    {
        /// <summary>
        /// The phone has a usable adapter.
        /// </summary>
        bool IsAvailable { get; }

        /// <summary>
        /// Bluetooth is switched on.
        /// </summary>
        bool IsPlatformAvailable { get; }

        /// <summary>
        /// Addresses (XX:XX:XX:XX:XX:XX) of the paired programmers.
        /// </summary>
        IList<string> AvailableDevices { get; }

        /// <summary>
        /// Connects to the programmer at this address, which then becomes <see cref="CurrentlyConnectedDevice"/>;
        /// null when it cannot be reached.
        /// </summary>
        ICommsDevice AcquireDevice(string address);

        ICommsDevice CurrentlyConnectedDevice { get; }
    }

    /// <summary>
    /// An adapter that can scan for programmers in range.
    /// </summary>
    public interface IDiscoveringCommsAdapter : ICommsAdapter
    {
        Task<IList<string>> GetAvailableDevicesAsync();
    }

    /// <summary>
    /// The Bluetooth link to one programmer. Closing it leaves it usable: it reopens when next used.
    /// </summary>
    public interface ICommsDevice
    {
        string Address { get; }

        void Close();
    }

    /// <summary>
    /// Progress stages of a programmer firmware update.
    /// </summary>
    public enum FirmwareStatus
    {
        Idle,
        Transferring,
        Verifying
    }

    /// <summary>
    /// Error codes of the programmer protocol.
    /// </summary>
    public enum AhpReturnCode
    {
        Unexpected,
        UnknownError,
        ModuleRejectedModuleDevice,
        DeviceBusy,
        IsBufferOverflow
    }

    /// <summary>
    /// The programmer answered with an error code.
    /// </summary>
    public class AhpException : Exception
    {
        public AhpReturnCode ErrorCode { get; }
    }

    /// <summary>
    /// An Incus programmer reached over a link. Several instances over one link share the programmer; disposing one
    /// leaves the link up.
    /// </summary>
    public class Incus : IDisposable
    {
        private readonly SimulatedCommsDevice device;

        public Incus(ICommsDevice device)
        {
            if (device == null)
                throw new ArgumentNullException(nameof(device));
            this.device = device as SimulatedCommsDevice
                ?? throw new ArgumentException("The link does not lead to a simulated programmer", nameof(device));
        }

        public ConnectionPoint this[ProgrammerCable cable] => new ConnectionPoint(device.Programmer.Cable(cable));

        public CommsDeviceMode DeviceMode
        {
            set => device.Programmer.DeviceMode = value;
        }

        /// <summary>
        /// The battery voltage; false when the programmer does not answer.
        /// </summary>
        public bool TryGetBatteryVoltage(out double voltage)
        {
            if (!device.Use())
            {
                voltage = 0;
                return false;
            }
            voltage = device.Programmer.BatteryVoltage;
            return true;
        }

        /// <summary>
        /// Writes the latest firmware when the programmer runs an older one, reporting progress; true when it did
        /// (the programmer then restarts and must be reconnected).
        /// </summary>
        public bool EnsureFirmwareUpgraded(IProgress<(FirmwareStatus, int)> progress)
        {
            if (!device.Use())
                throw new TimeoutException("The programmer does not answer");
            return device.Programmer.UpgradeFirmware(progress);
        }

        public void Dispose()
        {
        }
    }
}
