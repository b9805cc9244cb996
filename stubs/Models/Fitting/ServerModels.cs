// Stand-in for the maker's DORRAVEL.Models library (not served): the data sent to the control server with each
// fitting (POST api/fitting, serialised to JSON with default settings, so property names are the wire names).
using System.Collections.Generic;

namespace DORRAVEL.Models.Fitting
{
    /// <summary>
    /// The body of one fitting upload.
    /// </summary>
    public class FittingPostModel
    {
        public Server.HearingAid hearingAid { get; set; }

        public Session session { get; set; }

        public HearingDataset hearingData { get; set; }

        public IEnumerable<ProfileDataset> profileData { get; set; }

        public GlobalDataPoints GlobalData { get; set; }
    }

    /// <summary>
    /// Who saved, with what, and why.
    /// </summary>
    public class Session
    {
        public string AppVersion { get; set; }

        public bool IsDIY { get; set; }

        public string OperatingSystem { get; set; }

        public string PersonFullname { get; set; }

        public SessionTypeID SessionType { get; set; }

        public string EepromVersion { get; set; }
    }

    /// <summary>
    /// The hearing data of one ear.
    /// </summary>
    public class HearingDataset
    {
        public audEar Ear { get; set; }

        public IEnumerable<HearingDataPoint> HearingDataItems { get; set; }
    }

    /// <summary>
    /// One hearing level (Kind HTL, BCL or ICL at a frequency) or the speech test (Kind SPT, its
    /// result key in Text).
    /// </summary>
    public class HearingDataPoint
    {
        public string Kind { get; set; }

        public int? Frequency { get; set; }

        public int? Level { get; set; }

        public string Text { get; set; }
    }

    /// <summary>
    /// The device-wide settings of one aid.
    /// </summary>
    public class GlobalDataPoints
    {
        public GlobalDataPoints(IEnumerable<ProfileDataPoint> points)
        {
            Items = points;
        }

        public IEnumerable<ProfileDataPoint> Items { get; }
    }

    /// <summary>
    /// The settings of one program.
    /// </summary>
    public class ProfileDataset
    {
        public audEar Ear { get; set; }

        public ProgramCode ProfileLabel { get; set; }

        /// <summary>
        /// Zero-based slot index.
        /// </summary>
        public int ProfileNumber { get; set; }

        /// <summary>
        /// <see cref="Tube.TubeId"/> of the aid's tube.
        /// </summary>
        public int TubeCode { get; set; }

        public ProfileDataPoint[] Items { get; set; }
    }

    /// <summary>
    /// One setting: a property id (relative to its program group or to the device root) and its
    /// serialised value; for a CAS vector, one point of it (the vector id, the frequency and the level).
    /// </summary>
    public class ProfileDataPoint
    {
        public string Identifier { get; set; }

        public int? Frequency { get; set; }

        public string Value { get; set; }
    }
}

namespace DORRAVEL.Models.Fitting.Server
{
    /// <summary>
    /// The aid a fitting upload is about.
    /// </summary>
    public class HearingAid
    {
        public string Serial { get; set; }

        /// <summary>
        /// The marketing model as a number.
        /// </summary>
        public int ModelNumber { get; set; }

        public int LoggingActivations { get; set; }

        public int LoggingMinutesTotal { get; set; }
    }
}
