using System.Collections.Generic;
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services
{
    /// <summary>
    /// SaveFolder returns an int, presumably the new folder's ID, and needs the case it belongs to.
    /// The default folders do not depend on any case.
    /// </summary>
    public interface IFolderService
    {
        /// <summary>
        /// Get the list of the default folders (Cash Flow and Precedent)
        /// </summary>
        System.Threading.Tasks.Task<IEnumerable<FolderInfo>> GetDefaultFolders(System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Get the case folders related the case ID
        /// </summary>
        System.Threading.Tasks.Task<IEnumerable<FolderInfo>> GetFoldersByCaseID(int caseID, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Save a new folder
        /// </summary>
        System.Threading.Tasks.Task<int> SaveFolder(int caseID, FolderInfo folder, System.Threading.CancellationToken cancellationToken);
    }
}
