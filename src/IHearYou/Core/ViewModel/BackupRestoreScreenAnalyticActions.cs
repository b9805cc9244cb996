/*
 * Analytics actions on the backup screen: a local backup is created, selected or restored.
 */
namespace DORRAVEL.IHearYou.Core.ViewModel
{
    public enum BackupRestoreScreenAnalyticActions
    {
        LocalBackupCreated,
        BackupRestored,
        BackupSelected
    }
}
