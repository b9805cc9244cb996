using System;

namespace DORRAVEL.IHearYou.Backup
{
    /// <summary>
    /// Describes the running app for the About screen, the analytics app id, crash logs and online backups.
    /// The platform creates and registers one instance before the app initialises.
    /// </summary>
    public class ApplicationMetadata
    {
        public ApplicationMetadata(Version applicationVersion, string osDescription, string deviceName, string platform)
        {
            ApplicationVersion = applicationVersion;
            OSDescription = osDescription;
            DeviceName = deviceName;
            Platform = platform;
        }

        public Version ApplicationVersion { get; }

        public string OSDescription { get; }

        /// <summary>Shown in crash logs only in technician mode.</summary>
        public string DeviceName { get; }

        /// <summary>Part of the analytics app id, e.g. "IHearYouConsole".</summary>
        public string Platform { get; }
    }
}
