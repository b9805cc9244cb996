/*
 * Narrows a set of backup summaries to one ear, marketing model and serial id, and thins them into
 * a newest-first list for display or restore. FilterBackups keeps a backup when its session type
 * differs from the last kept one, or when it is a session backup more than three minutes from the
 * last kept one. TryGettingClosestBackup asks the manager for all backups and looks for one
 * matching a given session type and time to within a second. Both share the same
 * absolute-difference time check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORRAVEL.IHearYou.Backup;
using DORRAVEL.Models.Device;
using DORRAVEL.Models.Fitting;

namespace DORRAVEL.IHearYou4.Core.Helpers
{
    public static class BackupManagerExtensions
    {
        /// <summary>
        /// Lazy iterator, so the filtering runs again on each enumeration. Each candidate is
        /// compared with the last backup kept, not with the one just before it. Example, session
        /// backups at 10:10, 10:08, 10:05: 10:10 is kept, 10:08 is two minutes from it and dropped,
        /// and 10:05 is five minutes from 10:10 and kept. Consecutive non-session backups of one
        /// type keep only the newest.
        /// </summary>
        public static IEnumerable<BackupSummary> FilterBackups(this IEnumerable<BackupSummary> availableBackups, audEar ear, MarketingModel marketingModel, string serialID)
        {
            var chronologicallySorted = availableBackups
                .Where(backup => backup.Ear == ear && backup.MarketingModel == marketingModel && backup.SerialId.Equals(serialID))
                .OrderByDescending(b => b.BackupTimeInUTC);
            BackupSummary lastBackupAllowed = null;

            foreach (var backup in chronologicallySorted)
            {
                // The first (newest) match is always yielded. The two checks below then see it
                // compared with itself: same type and zero time difference, so it is not yielded
                // again.
                if (lastBackupAllowed == null)
                {
                    lastBackupAllowed = backup;
                    yield return backup;
                }

                if (lastBackupAllowed.SessionType != backup.SessionType)
                {
                    lastBackupAllowed = backup;
                    yield return backup;
                }

                // Only one of the checks above or below can yield for a given backup, because once
                // a backup is kept it becomes lastBackupAllowed and fails the remaining tests.
                var lastBackupAndThisBackupHadTheSameSessionType = lastBackupAllowed.SessionType == backup.SessionType;
                var backupIsSession = backup.SessionType == SessionTypeID.SessionType;
                var backupsWereNotCreatedWithinThreeMinutesOfEachOther = !TimeEquivalent(TimeSpan.FromMinutes(3), backup.BackupTimeInUTC, lastBackupAllowed.BackupTimeInUTC);
                if (lastBackupAndThisBackupHadTheSameSessionType && // Backups of the same session type
                    backupIsSession && // are sessions and
                    backupsWereNotCreatedWithinThreeMinutesOfEachOther) // they weren't created within three minutes of each other.
                {
                    lastBackupAllowed = backup;
                    yield return backup;
                }
            }
        }

        private static bool TimeEquivalent(TimeSpan tolerance, DateTime first, DateTime second)
        {
            // Uses a strict less-than on the absolute difference, so with a three-minute
            // tolerance, backups exactly three minutes apart count as different times.
            return (first - second).Duration() < tolerance;
        }

        public static bool TryGettingClosestBackup(this FileLocalBackupManager backupManager, audEar ear, MarketingModel marketingModel, string serialID, SessionTypeID sessionTypeID, DateTime backupTimeInUTC, out BackupSummary closestBackup)
        {
            // If several backups fall within the one-second window, the latest of them is chosen
            // rather than the nearest. Returns false with a null summary when none match.
            closestBackup = backupManager
                .AvailableBackups()
                .Where(backup => backup.Ear == ear &&
                                 backup.MarketingModel == marketingModel &&
                                 backup.SerialId.Equals(serialID) &&
                                 backup.SessionType == sessionTypeID && // Backups of the same session type
                                 TimeEquivalent(TimeSpan.FromSeconds(1), backup.BackupTimeInUTC, backupTimeInUTC))// created within a second of the given time.
                .OrderByDescending(b => b.BackupTimeInUTC)
                .FirstOrDefault();
            return closestBackup != null;
        }
    }
}
