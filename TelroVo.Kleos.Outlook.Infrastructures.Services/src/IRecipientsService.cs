using System.Collections.Generic;
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services
{
    /// <summary>
    /// Recipients are the clients and involved parties of a case, looked up either by case ID or by
    /// a free-text filter.
    /// </summary>
    public interface IRecipientsService
    {
        /// <summary>
        /// Get the recipient (client and Involved party) related to the specified case
        /// </summary>
        /// <param name="caseID">Case ID</param>
        /// <returns>List of recipeints</returns>
        System.Threading.Tasks.Task<IEnumerable<RecipientInfo>> GetRecipients(int caseID, System.Threading.CancellationToken cancellationToken);
        
        /// <summary>
        /// Get the recipient (client and Involved party) related to the specified filter
        /// </summary>
        /// <returns>List of recipeints</returns>
        System.Threading.Tasks.Task<IEnumerable<RecipientInfo>> GetRecipients(string filterRecipients, System.Threading.CancellationToken cancellationToken);
    }
}
