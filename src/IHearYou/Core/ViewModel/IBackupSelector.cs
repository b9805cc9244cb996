/*
 * Asks for one backup out of the given summaries and returns the chosen one asynchronously.
 */
using DORRAVEL.IHearYou.Backup;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DORRAVEL.IHearYou.Core.ViewModel
{
    public interface IBackupSelector
    {
        Task<BackupSummary> GetBackupDataSelected(IEnumerable<BackupSummary> allData);
    }
}
