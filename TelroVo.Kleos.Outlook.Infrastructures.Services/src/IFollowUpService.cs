using System.Collections.Generic;
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services
{
    /// <summary>
    /// SetFollowData reports the result as a bool. GetDocumentFollowUps returns every follow-up
    /// already attached to one document, so a document can carry several. GetActions supplies the
    /// choices a follow-up can use.
    /// </summary>
    public interface IFollowUpService
    {
        /// <summary>
        /// Get the available actions for a follow up
        /// </summary>
        /// <returns>The collection of follow up actions</returns>
        System.Threading.Tasks.Task<IEnumerable<FollowUpAction>> GetActions(System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Set the follo up data
        /// </summary>
        /// <param name="data">Follow up data</param>
        /// <returns>The result of the operation</returns>
        System.Threading.Tasks.Task<bool> SetFollowData(FollowUpData data, System.Threading.CancellationToken cancellationToken);
    
        /// <summary>
        /// Get the existing follow-ups for the document identified with docID
        /// </summary>
        System.Threading.Tasks.Task<IEnumerable<FollowUpData>> GetDocumentFollowUps(int docID, System.Threading.CancellationToken cancellationToken);
    }
}
