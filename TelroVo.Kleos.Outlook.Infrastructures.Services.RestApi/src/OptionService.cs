/*
 * Reads option values from OptionManager endpoints, either one key per GET request or many keys in
 * a single POST.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastructures;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi
{
    public class OptionService : BaseAuthenticationService, IOptionService
    {
        public OptionService(IStatePersister statePersister, IRestUriEnvironment restUriEnvironment)
                                   : base(statePersister, restUriEnvironment)
        {
        }

        public async Task<string> GetOptionValueByKey(string optionKey, CancellationToken cancellationToken)
        {
            // The key is concatenated into the query string as given.
            return await GetAsync<string>("/OptionManager/GetOptionValueByKey?optionKey=" + optionKey, cancellationToken);
        }

        public async Task<IDictionary<string, string>> GetOptionsValueByKeys(IList<string> optionKeys, CancellationToken cancellationToken)
        {
            // All keys are sent in one request, and the reply is deserialized as a key-to-value
            // dictionary.
            return await PostWKAsync<IDictionary<string, string>>("/OptionManager/GetOptionsValueByKeys", optionKeys, cancellationToken);
        }
    }
}
