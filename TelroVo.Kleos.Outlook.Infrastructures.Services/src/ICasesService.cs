using System.Collections.Generic;
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services
{
    /// <summary>
    /// GetCases has an unfiltered overload and a filtered one. GetCasesOfficeAddin is a separate
    /// filtered search. In GetFolderForCase, folderTipology selects documents (0), time-touched
    /// documents (1) or all (-1), and only those three values are documented. GetCaseDetection
    /// returns a list, so one set of parameters can match several cases or none.
    /// </summary>
    public interface ICasesService
    {
        /// <summary>
        /// Get all the cases
        /// </summary>
        /// <returns>List of cases</returns>
        System.Threading.Tasks.Task<IEnumerable<CaseInfo>> GetCases(System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Get all the cases related to input string
        /// </summary>
        /// <returns>List of cases</returns>
        System.Threading.Tasks.Task<IEnumerable<CaseInfo>> GetCases(string filter, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Get all the cases detected from the given parameters
        /// </summary>
        /// <returns>List of cases</returns>
        System.Threading.Tasks.Task<IEnumerable<CaseInfo>> GetCaseDetection(CaseDetectionParameterInfo caseDetectionParInfo, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Get all the folders for a case
        /// </summary>
        /// <param name="folderTipology">
        /// 0 - 'Documents'<br/>
        /// 1 - 'Time Touched Documents'<br/>
        /// -1 - ALL</param>
        /// <returns>List of Folder</returns>
        System.Threading.Tasks.Task<IEnumerable<FolderInfo>> GetFolderForCase(int caseID, int folderTipology, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Get the detail of the case indicate by the input caselId
        /// </summary>
        /// <param name="caseId">Case Id</param>
        /// <returns>The Case info</returns>
        System.Threading.Tasks.Task<CaseInfo> GetCase(int caseId, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Get all the cases related to input string for office add-in
        /// </summary>
        /// <returns>List of cases</returns>
        System.Threading.Tasks.Task<IEnumerable<CaseInfo>> GetCasesOfficeAddin(string filter,System.Threading.CancellationToken cancellationToken);
    }
}
