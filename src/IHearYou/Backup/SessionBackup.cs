using System;
using System.Collections.Generic;
using DORRAVEL.Models.Device;
using DORRAVEL.Models.Fitting;
using Newtonsoft.Json;

namespace DORRAVEL.IHearYou.Backup
{
    /// <summary>
    /// When and why a backup was taken.
    /// </summary>
    public class SessionInfo
    {
        /// <summary>The given local time is kept in UTC.</summary>
        public SessionInfo(DateTime time, bool isTechMode, SessionTypeID sessionType)
        {
            BackupTimeInUTC = time.ToUniversalTime();
            SessionType = sessionType;
        }

        [JsonConstructor]
        private SessionInfo(DateTime backupTimeInUTC, SessionTypeID sessionType)
        {
            BackupTimeInUTC = backupTimeInUTC.ToUniversalTime();
            SessionType = sessionType;
        }

        public SessionTypeID SessionType { get; }

        public DateTime BackupTimeInUTC { get; }

        [JsonIgnore]
        public DateTime BackupTimeCurrentLocal => BackupTimeInUTC.ToLocalTime();
    }

    /// <summary>
    /// One enabled program slot of a backed-up aid.
    /// </summary>
    public class SessionBackupProgram
    {
        public SessionBackupProgram(int index, ProgramCode programCode)
        {
            Index = index;
            ProgramCode = programCode;
        }

        /// <summary>Zero-based slot; the program number is Index + 1.</summary>
        public int Index { get; }

        public ProgramCode ProgramCode { get; }
    }

    /// <summary>
    /// A snapshot of one aid: every property of its device as serialised text, keyed by its path from the
    /// device root (the MDA among them), and its enabled programs with their codes.
    /// </summary>
    public class SessionBackup
    {
        public SessionBackup(SessionInfo sessionInfo, audEar ear, MarketingModel marketingModel, string serialId,
            IEnumerable<KeyValuePair<string, string>> eulearProperties, IEnumerable<SessionBackupProgram> programs)
        {
            SessionInfo = sessionInfo;
            Ear = ear;
            MarketingModel = marketingModel;
            SerialId = serialId;
            EulearProperties = eulearProperties;
            Programs = programs;
        }

        public SessionInfo SessionInfo { get; }

        public audEar Ear { get; }

        public MarketingModel MarketingModel { get; }

        public string SerialId { get; }

        public IEnumerable<KeyValuePair<string, string>> EulearProperties { get; }

        public IEnumerable<SessionBackupProgram> Programs { get; }
    }

    /// <summary>
    /// What the backup list shows of one stored backup.
    /// </summary>
    public class BackupSummary
    {
        internal BackupSummary(SessionBackup backup, string path)
        {
            Ear = backup.Ear;
            MarketingModel = backup.MarketingModel;
            SerialId = backup.SerialId;
            SessionType = backup.SessionInfo.SessionType;
            BackupTimeInUTC = backup.SessionInfo.BackupTimeInUTC;
            Path = path;
        }

        public audEar Ear { get; }

        public MarketingModel MarketingModel { get; }

        public string SerialId { get; }

        public SessionTypeID SessionType { get; }

        public DateTime BackupTimeInUTC { get; }

        internal string Path { get; }
    }
}
