// Stand-in for the maker's DORRAVEL.Comms library (not served): detecting the hearing aid on a cable and its chip.
using System;
using System.Collections.Generic;
using System.Linq;
using DORRAVEL.Comms.Managed.Protocols;
using DORRAVEL.Comms.Simulation;
using TorreVik.Eulear.EulearApi;

namespace DORRAVEL.Comms.AutoDetect
{
    /// <summary>
    /// The chip found on a cable; <see cref="None"/> when the cable holds no aid.
    /// </summary>
    public enum DetectedHearingAid
    {
        None,
        BigMocronV1_1,
        BigMocronV12,
        Voyageur,
        Wolverine,
        Ezairo,
        Dcm300,
        Dcm400,
        Adonis
    }

    /// <summary>
    /// The probe of one cable.
    /// </summary>
    public class HearingAidDetectionInterface
    {
        internal HearingAidDetectionInterface(SimulatedCable cable)
        {
            Cable = cable;
        }

        internal SimulatedCable Cable { get; }
    }

    /// <summary>
    /// Detects aids on cables and maps chips to platforms.
    /// </summary>
    public static class HearingAidDetector
    {
        private static readonly IReadOnlyDictionary<DetectedHearingAid, HearingAidPlatform> PlatformOfChip = new Dictionary<DetectedHearingAid, HearingAidPlatform>
        {
            { DetectedHearingAid.BigMocronV1_1, HearingAidPlatform.AMO },
            { DetectedHearingAid.BigMocronV12, HearingAidPlatform.AMO },
            { DetectedHearingAid.Voyageur, HearingAidPlatform.Voyageur },
            { DetectedHearingAid.Wolverine, HearingAidPlatform.Wolverine },
            { DetectedHearingAid.Ezairo, HearingAidPlatform.Ezairo },
            { DetectedHearingAid.Dcm300, HearingAidPlatform.DCM300 },
            { DetectedHearingAid.Dcm400, HearingAidPlatform.DCM400 },
            { DetectedHearingAid.Adonis, HearingAidPlatform.Adonis },
        };

        /// <summary>
        /// The chip a simulated aid of each platform declares: the table above read backwards (an AMO aid is a BigMocronV1_1).
        /// </summary>
        private static readonly IReadOnlyDictionary<HearingAidPlatform, DetectedHearingAid> ChipOfPlatform =
            PlatformOfChip.Where(c => c.Key != DetectedHearingAid.BigMocronV12).ToDictionary(c => c.Value, c => c.Key);

        /// <summary>
        /// Probes the cable (blocking): the chip of the aid on it, or <see cref="DetectedHearingAid.None"/>.
        /// </summary>
        public static DetectedHearingAid Detect(HearingAidDetectionInterface detectionInterface)
        {
            if (detectionInterface == null)
                throw new ArgumentNullException(nameof(detectionInterface));
            var aid = detectionInterface.Cable.DetectAid();
            if (aid == null || !ChipOfPlatform.TryGetValue(aid.Platform, out var chip))
                return DetectedHearingAid.None;
            return chip;
        }

        /// <summary>
        /// The platform of a chip and the protocol to talk to it; null for <see cref="DetectedHearingAid.None"/>.
        /// </summary>
        public static Tuple<HearingAidPlatform, HearingAidProtocol> GetPlatformAndProtocol(DetectedHearingAid detection, bool requiresSda)
        {
            if (!PlatformOfChip.TryGetValue(detection, out var platform))
                return null;
            return Tuple.Create(platform, requiresSda ? HearingAidProtocol.Sda : HearingAidProtocol.Standard);
        }
    }
}
