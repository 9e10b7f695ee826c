/*
 * Reads option values asynchronously, either one key at a time or many keys in a single call.
 */
using System.Collections.Generic;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services
{
    /// <summary>
    /// Get Option Value 'optionValue' by  - cat/grp/blk/att - 'key'
    /// </summary>
    public interface IOptionService
    {
        System.Threading.Tasks.Task<string> GetOptionValueByKey(string optionKey, System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// The batch form returns its results as a dictionary keyed by option key, so there is one
        /// request instead of many.
        /// </summary>
        System.Threading.Tasks.Task<IDictionary<string,string>> GetOptionsValueByKeys(IList<string> optionKeys, System.Threading.CancellationToken cancellationToken);
    }
}
