using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace DORRAVEL.IHearYou.Backup
{
    /// <summary>
    /// Keeps each backup in its own file in one folder, so backups outlive the app and can be restored later.
    /// </summary>
    public class FileLocalBackupManager
    {
        /// <summary>A null folder means the Backups folder under the user's local application data.</summary>
        public FileLocalBackupManager(string folder = null)
        {
            Folder = folder ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IHearYou", "Backups");
        }

        public string Folder { get; }

        public async Task SaveAsync(SessionBackup backup)
        {
            Directory.CreateDirectory(Folder);
            var name = $"{backup.SessionInfo.BackupTimeInUTC:yyyyMMddHHmmssfff}-{backup.Ear}-{Guid.NewGuid():N}.json";
            await File.WriteAllTextAsync(Path.Combine(Folder, name), JsonConvert.SerializeObject(backup));
        }

        /// <summary>Every stored backup, for any aid.</summary>
        public IEnumerable<BackupSummary> AvailableBackups()
        {
            if (!Directory.Exists(Folder))
                return Enumerable.Empty<BackupSummary>();
            return Directory.GetFiles(Folder, "*.json")
                .Select(path => new BackupSummary(Read(path), path))
                .ToList();
        }

        public Task<SessionBackup> RetrieveBackupAsync(BackupSummary summary)
        {
            return Task.FromResult(Read(summary.Path));
        }

        private static SessionBackup Read(string path)
        {
            return JsonConvert.DeserializeObject<SessionBackup>(File.ReadAllText(path));
        }
    }
}
