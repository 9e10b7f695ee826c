/*
 * Lists follow-up actions, records follow-up data and reads a document's follow-ups, all through
 * DocumentManager endpoints on the inherited helpers. Each method is one request with no state
 * kept between calls.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastructures;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi
{
    public class FollowUpService : BaseAuthenticationService, IFollowUpService
    {
        public FollowUpService(IStatePersister statePersister, IRestUriEnvironment restUriEnvironment)
                                  : base(statePersister, restUriEnvironment) { }

        public async Task<IEnumerable<FollowUpAction>> GetActions(CancellationToken cancellationToken)
        {
            return await GetAsync<IEnumerable<FollowUpAction>>("/DocumentManager/GetFollowUpActions", cancellationToken);
        }

        public async Task<bool> SetFollowData(FollowUpData data, CancellationToken cancellationToken)
        {
            // Posts the follow-up data as the body and returns the endpoint's boolean reply as is.
            return await PostWKAsync<bool>("/DocumentManager/CreateFollowUp", data, cancellationToken);
        }

        /// <summary>
        /// The document id goes into the query string. The reply from the treating-statuses route
        /// is deserialized as FollowUpData items.
        /// </summary>
        public async Task<IEnumerable<FollowUpData>> GetDocumentFollowUps(int docID, CancellationToken cancellationToken)
        {
            return await GetAsync<IEnumerable<FollowUpData>>($"/DocumentManager/GetDocumentTreatingStatuses?docID={docID}", cancellationToken);
        }
    }
}
