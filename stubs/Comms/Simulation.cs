// Stand-in for the maker's DORRAVEL.Comms library (not served): the simulated phone Bluetooth adapter, Incus
// programmers and the hearing aids on their cables. The host creates the adapter and registers it; each adapter holds
// its own programmers and aids. Defaults make a normal connect succeed; environment variables (see
// CommsSimulationSettings.FromEnvironment) change them.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DORRAVEL.Comms.Managed;
using DORRAVEL.IHearYou.Core.DataModel;
using DORRAVEL.InfoPredict.Platform;
using DORRAVEL.Models.Device;
using DORRAVEL.Models.Fitting;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MDA;
using TorreVik.Eulear.Simulation;

namespace DORRAVEL.Comms.Simulation
{
    /// <summary>
    /// What sits on one cable when the simulation starts.
    /// </summary>
    public sealed class SimulatedCableSettings
    {
        public bool AidPresent { get; set; } = true;

        public MarketingModel MarketingModel { get; set; } = MarketingModel.Harmony;

        public string Serial { get; set; }

        /// <summary>The ear the aid is made for (its record's side).</summary>
        public audEar Ear { get; set; }
    }

    /// <summary>
    /// The starting state of the simulation.
    /// </summary>
    public sealed class CommsSimulationSettings
    {
        public IList<string> ProgrammerAddresses { get; set; } = new List<string> { "00:1A:7D:DA:71:13" };

        public bool BluetoothOn { get; set; } = true;

        /// <summary>Already paired with the phone; otherwise a programmer is paired by its first connection.</summary>
        public bool Paired { get; set; }

        public Version FirmwareVersion { get; set; } = SimulatedProgrammer.LatestFirmwareVersion;

        public double BatteryVoltage { get; set; } = 1.3;

        public SimulatedCableSettings Left { get; } = new SimulatedCableSettings { Serial = "L1000001", Ear = audEar.Left };

        public SimulatedCableSettings Right { get; } = new SimulatedCableSettings { Serial = "R1000002", Ear = audEar.Right };

        /// <summary>
        /// The defaults, changed by these environment variables when set:
        /// IHY_SIM_INCUS_ADDRESS (comma-separated programmer addresses), IHY_SIM_BLUETOOTH ("off"), IHY_SIM_PAIRED ("yes"),
        /// IHY_SIM_INCUS_FIRMWARE (a version below the latest makes Connect update it), IHY_SIM_INCUS_BATTERY (volts),
        /// IHY_SIM_LEFT_AID / IHY_SIM_RIGHT_AID ("absent"), IHY_SIM_MODEL (both cables) and
        /// IHY_SIM_LEFT_MODEL / IHY_SIM_RIGHT_MODEL (a MarketingModel name), IHY_SIM_LEFT_SERIAL / IHY_SIM_RIGHT_SERIAL,
        /// IHY_SIM_LEFT_EAR / IHY_SIM_RIGHT_EAR (the ear the aid on that cable is made for).
        /// </summary>
        public static CommsSimulationSettings FromEnvironment()
        {
            var settings = new CommsSimulationSettings();
            var addresses = Environment.GetEnvironmentVariable("IHY_SIM_INCUS_ADDRESS");
            if (!string.IsNullOrWhiteSpace(addresses))
                settings.ProgrammerAddresses = addresses.Split(',').Select(a => a.Trim()).Where(a => a.Length > 0).ToList();
            settings.BluetoothOn = !IsValue("IHY_SIM_BLUETOOTH", "off");
            settings.Paired = IsValue("IHY_SIM_PAIRED", "yes");
            var firmware = Environment.GetEnvironmentVariable("IHY_SIM_INCUS_FIRMWARE");
            if (!string.IsNullOrWhiteSpace(firmware))
                settings.FirmwareVersion = Version.Parse(firmware.Trim());
            var battery = Environment.GetEnvironmentVariable("IHY_SIM_INCUS_BATTERY");
            if (!string.IsNullOrWhiteSpace(battery))
                settings.BatteryVoltage = double.Parse(battery.Trim(), CultureInfo.InvariantCulture);
            ReadCable(settings.Left, "LEFT");
            ReadCable(settings.Right, "RIGHT");
            return settings;
        }

        private static void ReadCable(SimulatedCableSettings cable, string side)
        {
            cable.AidPresent = !IsValue($"IHY_SIM_{side}_AID", "absent");
            var model = Environment.GetEnvironmentVariable($"IHY_SIM_{side}_MODEL") ?? Environment.GetEnvironmentVariable("IHY_SIM_MODEL");
            if (!string.IsNullOrWhiteSpace(model))
            {
                if (!Enum.TryParse(model.Trim(), true, out MarketingModel marketingModel))
                    throw new ArgumentException($"\"{model}\" is not a marketing model");
                cable.MarketingModel = marketingModel;
            }
            var serial = Environment.GetEnvironmentVariable($"IHY_SIM_{side}_SERIAL");
            if (!string.IsNullOrWhiteSpace(serial))
                cable.Serial = serial.Trim();
            var ear = Environment.GetEnvironmentVariable($"IHY_SIM_{side}_EAR");
            if (!string.IsNullOrWhiteSpace(ear))
            {
                if (!Enum.TryParse(ear.Trim(), true, out audEar madeFor))
                    throw new ArgumentException($"\"{ear}\" is not an ear");
                cable.Ear = madeFor;
            }
        }

        private static bool IsValue(string variable, string value) =>
            string.Equals(Environment.GetEnvironmentVariable(variable)?.Trim(), value, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The phone's Bluetooth adapter with the paired Incus programmers of the settings. Its switches (Bluetooth,
    /// aid on each cable) may be changed while the app runs.
    /// </summary>
    public class SimulatedBluetoothAdapter : IDiscoveringCommsAdapter, INotifyPropertyChanged
    {
        private readonly object sync = new object();
        private readonly List<SimulatedProgrammer> programmers;
        private bool bluetoothOn;
        private SimulatedCommsDevice connected;

        public SimulatedBluetoothAdapter()
            : this(CommsSimulationSettings.FromEnvironment())
        {
        }

        public SimulatedBluetoothAdapter(CommsSimulationSettings settings)
        {
            if (settings == null)
                throw new ArgumentNullException(nameof(settings));
            bluetoothOn = settings.BluetoothOn;
            programmers = settings.ProgrammerAddresses.Select(a => new SimulatedProgrammer(this, a, settings)).ToList();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Bluetooth switched on; switching it off drops the link.
        /// </summary>
        public bool BluetoothOn
        {
            get => bluetoothOn;
            set
            {
                lock (sync)
                {
                    bluetoothOn = value;
                    if (!value)
                        connected = null;
                }
                Raise(nameof(IsPlatformAvailable));
                Raise(nameof(CurrentlyConnectedDevice));
            }
        }

        public IReadOnlyList<SimulatedProgrammer> Programmers => programmers;

        /// <summary>
        /// Puts the aid on (or takes it off) this cable of every programmer.
        /// </summary>
        public void SetAidPresent(ProgrammerCable cable, bool present)
        {
            foreach (var programmer in programmers)
                programmer.Cable(cable).AidPresent = present;
        }

        /// <summary>
        /// The aid on this cable of the first programmer.
        /// </summary>
        public SimulatedHearingAid Aid(ProgrammerCable cable) => programmers.First().Cable(cable).Aid;

        public bool IsAvailable => true;

        public bool IsPlatformAvailable => bluetoothOn;

        /// <summary>The paired programmers.</summary>
        public IList<string> AvailableDevices => programmers.Where(p => p.Paired).Select(p => p.Address).ToList();

        public ICommsDevice CurrentlyConnectedDevice
        {
            get
            {
                lock (sync)
                    return connected;
            }
        }

        public ICommsDevice AcquireDevice(string address)
        {
            SimulatedCommsDevice device = null;
            lock (sync)
            {
                var programmer = programmers.FirstOrDefault(p => p.Address == address);
                if (bluetoothOn && programmer != null)
                {
                    device = connected?.Programmer == programmer ? connected : new SimulatedCommsDevice(programmer);
                    connected = device;
                    programmer.Paired = true;
                }
            }
            if (device != null)
                Raise(nameof(CurrentlyConnectedDevice));
            return device;
        }

        /// <summary>
        /// The addresses of the programmers in range (none with Bluetooth off).
        /// </summary>
        public Task<IList<string>> GetAvailableDevicesAsync() =>
            Task.Run<IList<string>>(() => bluetoothOn ? programmers.Select(p => p.Address).ToList() : new List<string>());

        /// <summary>
        /// The programmer restarted: a link to it is lost.
        /// </summary>
        internal void Drop(SimulatedProgrammer programmer)
        {
            bool dropped;
            lock (sync)
            {
                dropped = connected?.Programmer == programmer;
                if (dropped)
                    connected = null;
            }
            if (dropped)
                Raise(nameof(CurrentlyConnectedDevice));
        }

        private void Raise(string property) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
    }

    /// <summary>
    /// One Incus programmer: battery, firmware, device mode and two cables.
    /// </summary>
    public class SimulatedProgrammer
    {
        /// <summary>
        /// The firmware an update writes.
        /// </summary>
        public static readonly Version LatestFirmwareVersion = new Version(3, 4);

        private readonly SimulatedBluetoothAdapter adapter;
        private readonly Dictionary<ProgrammerCable, SimulatedCable> cables;

        internal SimulatedProgrammer(SimulatedBluetoothAdapter adapter, string address, CommsSimulationSettings settings)
        {
            this.adapter = adapter;
            Address = address;
            Paired = settings.Paired;
            FirmwareVersion = settings.FirmwareVersion;
            BatteryVoltage = settings.BatteryVoltage;
            cables = new Dictionary<ProgrammerCable, SimulatedCable>
            {
                { ProgrammerCable.Left, new SimulatedCable(this, settings.Left) },
                { ProgrammerCable.Right, new SimulatedCable(this, settings.Right) },
            };
        }

        public string Address { get; }

        public double BatteryVoltage { get; }

        public Version FirmwareVersion { get; set; }

        public bool Paired { get; set; }

        public CommsDeviceMode DeviceMode { get; set; }

        public SimulatedCable Cable(ProgrammerCable cable) => cables[cable];

        internal bool IsLinkUp => adapter.BluetoothOn;

        internal bool UpgradeFirmware(IProgress<(FirmwareStatus, int)> progress)
        {
            if (FirmwareVersion >= LatestFirmwareVersion)
                return false;
            foreach (var stage in new[] { FirmwareStatus.Transferring, FirmwareStatus.Verifying })
            {
                foreach (var percent in new[] { 0, 50, 100 })
                    progress?.Report((stage, percent));
            }
            FirmwareVersion = LatestFirmwareVersion;
            progress?.Report((FirmwareStatus.Idle, 100));
            // The programmer restarts into the new firmware.
            adapter.Drop(this);
            return true;
        }
    }

    /// <summary>
    /// One cable of a programmer and the aid that belongs on it (on the cable while <see cref="AidPresent"/>).
    /// </summary>
    public class SimulatedCable
    {
        private readonly SimulatedProgrammer programmer;
        private bool aidPresent;

        internal SimulatedCable(SimulatedProgrammer programmer, SimulatedCableSettings settings)
        {
            this.programmer = programmer;
            Aid = SimulatedAids.Create(settings.MarketingModel, settings.Serial, settings.Ear);
            Aid.IsLinkUp = () => programmer.IsLinkUp;
            AidPresent = settings.AidPresent;
        }

        public SimulatedHearingAid Aid { get; }

        /// <summary>
        /// The aid is on the cable; taking it off makes every action on it fail as a disconnection.
        /// </summary>
        public bool AidPresent
        {
            get => aidPresent;
            set
            {
                aidPresent = value;
                Aid.Unplugged = !value;
            }
        }

        internal SimulatedHearingAid DetectAid()
        {
            if (!programmer.IsLinkUp)
                throw new IOException("The programmer does not answer");
            return AidPresent ? Aid : null;
        }

        internal void CheckAidReachable()
        {
            if (DetectAid() == null)
                throw new HearingAidDisconnectionException("The hearing aid is not on its cable");
        }
    }

    /// <summary>
    /// The Bluetooth link to one programmer.
    /// </summary>
    internal class SimulatedCommsDevice : ICommsDevice
    {
        internal SimulatedCommsDevice(SimulatedProgrammer programmer)
        {
            Programmer = programmer;
        }

        internal SimulatedProgrammer Programmer { get; }

        public string Address => Programmer.Address;

        public void Close()
        {
        }

        /// <summary>
        /// Reopens the link for an exchange; false when the programmer cannot be reached.
        /// </summary>
        internal bool Use() => Programmer.IsLinkUp;
    }

    /// <summary>
    /// Makes the simulated aid of a marketing model as it leaves the factory: the model's default memory with its
    /// MDA record (serial, side, default programs) and a voice prompt for each program already written.
    /// </summary>
    internal static class SimulatedAids
    {
        private static readonly MarketingModel[] ShutdownPromptModels =
        {
            MarketingModel.Harmony, MarketingModel.Harmony_DCM301, MarketingModel.HarmonyFlex2, MarketingModel.HarmonyFlex2_DCM401
        };

        internal static SimulatedHearingAid Create(MarketingModel marketingModel, string serial, audEar side)
        {
            var model = SimulatedModels.ForMarketingModel(marketingModel);
            var mda = Mda.GetDefault(model);
            mda.Serial = serial;
            mda.Side = (int)side;
            var slots = new ProgramCodesLookup(model, mda);
            var codes = slots.ProgramSlotsSupported.Select(s => slots[s]).ToList();
            var features = new DeviceFeatures
            {
                ProgramSlots = model.ProgramSlotCount,
                EnabledProgramIndices = codes.Select((code, index) => (code, index)).Where(c => c.code != ProgramCode.NA).Select(c => c.index).ToList(),
                ProgramPromptEvents = codes.Select(c => (int)VoicePrompt.GetPromptEventFromProgramCode(c)).ToList(),
                Mfi = model.HasStreaming,
                TuneAlerts = true,
                VoicePrompts = model.HasVoicePrompts,
                ShutdownVoicePrompt = ShutdownPromptModels.Contains(marketingModel),
                VoicePromptAudioSet = VoicePrompt.GetDefaultAudioSetForModel(model),
                Side = side,
            };
            var memory = DeviceLayout.Build(model.DspPlatform, model.FftBinCount, features);
            var mdaData = memory[MdaPropertyItemIds.MdaModule + "." + MdaPropertyItemIds.MdaData].AsBytes().Values;
            foreach (var b in mda.Data)
                mdaData.Add(b);
            return new SimulatedHearingAid(model.DspPlatform, memory);
        }
    }
}
