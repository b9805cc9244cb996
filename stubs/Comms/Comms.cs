// Stand-in for the maker's DORRAVEL.Comms library (not served): the programmer's cables, its device modes and the
// connection point through which a hearing aid on a cable is detected and opened.
using System;
using System.Collections.Generic;
using DORRAVEL.Comms.AutoDetect;
using DORRAVEL.Comms.Base;
using DORRAVEL.Comms.Simulation;
using TorreVik.Eulear.EulearApi;

namespace DORRAVEL.Comms
{
    /// <summary>
    /// The programmer's two cables, in the order of <c>DORRAVEL.audEar</c>, so a cast maps a cable to its ear.
    /// </summary>
    public enum ProgrammerCable
    {
        Left,
        Right
    }

    /// <summary>
    /// How the programmer talks to the aids; the simulation only keeps the value.
    /// </summary>
    public enum CommsDeviceMode
    {
        NotInitialized,
        Safe
    }

    /// <summary>
    /// One cable of a programmer: detects the aid on it and hands Eulear the parameters that open that aid.
    /// </summary>
    public class ConnectionPoint
    {
        private readonly SimulatedCable cable;

        internal ConnectionPoint(SimulatedCable cable)
        {
            this.cable = cable;
        }

        public HearingAidDetectionInterface CreateDetectionInterface() => new HearingAidDetectionInterface(cable);

        /// <summary>
        /// The link to the aid detected on this cable; throws when no aid was detected.
        /// </summary>
        public HearingAidTransport CreateTransport(DetectedHearingAid detection, bool requiresSda)
        {
            if (detection == DetectedHearingAid.None)
                throw new ArgumentException("No hearing aid was detected on this cable", nameof(detection));
            cable.CheckAidReachable();
            return new HearingAidTransport(cable);
        }

        /// <summary>
        /// The parameter sets that may open the aid behind <paramref name="transport"/>: one, naming that aid.
        /// </summary>
        public IReadOnlyList<CreateDeviceParams> GetCreateDeviceParams(HearingAidTransport transport)
        {
            if (transport == null)
                throw new ArgumentNullException(nameof(transport));
            return new[] { new CreateDeviceParams(transport.Cable.Aid) };
        }
    }
}

namespace DORRAVEL.Comms.Base
{
    /// <summary>
    /// The link over one cable to the aid on it.
    /// </summary>
    public class HearingAidTransport
    {
        internal HearingAidTransport(SimulatedCable cable)
        {
            Cable = cable;
        }

        internal SimulatedCable Cable { get; }
    }
}

namespace DORRAVEL.Comms.Models
{
    // Only imported (AdvancedFineTuning.cs); nothing is used from it.
}

namespace DORRAVEL.Comms.Managed.Protocols
{
    /// <summary>
    /// The wire protocol to an aid: the standard one, or SDA, which every aid of a pair uses once one aid needs it.
    /// </summary>
    public enum HearingAidProtocol
    {
        Standard,
        Sda
    }
}
