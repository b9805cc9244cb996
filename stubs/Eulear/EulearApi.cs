// Stand-in for the chip vendor's TorreVik.Eulear.EulearApi (not served): devices, platforms, connections and the
// parameters that open a device.
using System;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.Simulation;

namespace TorreVik.Eulear.EulearApi
{
    /// <summary>
    /// An opened hearing aid: its property tree and its actions (one group of parameters per action id).
    /// </summary>
    public class Device
    {
        internal Device(PropertyGroup properties, PropertyGroup actions, SimulatedHearingAid aid)
        {
            Properties = properties;
            Actions = actions;
            Aid = aid;
        }

        public PropertyGroup Properties { get; }

        public PropertyGroup Actions { get; }

        /// <summary>
        /// The simulated aid behind this device.
        /// </summary>
        internal SimulatedHearingAid Aid { get; }

        internal bool IsClosed { get; set; }
    }

    /// <summary>
    /// The hearing aid's chip family.
    /// </summary>
    public enum HearingAidPlatform
    {
        Unknown,
        Voyageur,
        Wolverine,
        Ezairo,
        DCM300,
        DCM400,
        AMO,
        Adonis
    }

    /// <summary>
    /// A link to a hearing aid of one chip family.
    /// </summary>
    public abstract class Connection
    {
    }

    public class VoyageurConnection : Connection
    {
    }

    public class WolverineConnection : Connection
    {
    }

    public class EzairoConnection : Connection
    {
    }

    /// <summary>
    /// What <see cref="Utilities.Eulear.CreateDevice"/> needs to open one aid: the simulated aid on the cable.
    /// </summary>
    public class CreateDeviceParams
    {
        public CreateDeviceParams(SimulatedHearingAid aid)
        {
            Aid = aid ?? throw new ArgumentNullException(nameof(aid));
        }

        public SimulatedHearingAid Aid { get; }
    }
}

namespace TorreVik.Eulear.EulearApi.DataModel
{
    // Only imported (GlobalSettingsWrapperViewModel.cs); nothing is used from it.
}

namespace TorreVik.Eulear.EulearApi.Wrapper
{
    // Only imported (AdvanceFineTuningModel.cs, BackupModel.cs); nothing is used from it.
}

namespace Eulear.Device
{
    // Only imported (GlobalSettingsViewModel.cs); nothing is used from it.
}

namespace TorreVik.Eulear.LogHandler
{
    /// <summary>
    /// The vendor's log sink; only named by an alias (AdvancedFineTuning.cs).
    /// </summary>
    public interface ILogger
    {
    }
}
