/*
 * Reads and saves folders by calling FolderManager endpoints through the inherited request
 * helpers. The default-folder and by-case lists come from GET requests. Saving posts the folder as
 * the request body with the case id in the route, and returns the integer the endpoint replies
 * with.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastructures;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi
{
    public class FolderService : BaseAuthenticationService, IFolderService
    {
        public FolderService(IStatePersister statePersister, IRestUriEnvironment restUriEnvironment)
                                : base(statePersister, restUriEnvironment)
        {

        }

        public async Task<IEnumerable<FolderInfo>> GetDefaultFolders(CancellationToken cancellationToken)
        {
            return await GetAsync<IEnumerable<FolderInfo>>("/FolderManager/GetDefaultUserFolders", cancellationToken);
        }

        /// <summary>
        /// The case id goes into the query string, and the reply is deserialized directly into
        /// FolderInfo items.
        /// </summary>
        public async Task<IEnumerable<FolderInfo>> GetFoldersByCaseID(int caseID, CancellationToken cancellationToken)
        {
            return await GetAsync<IEnumerable<FolderInfo>>($"/FolderManager/GetFoldersByCaseID?caseID={caseID}", cancellationToken);
        }

        public async Task<int> SaveFolder(int caseID, FolderInfo folder, CancellationToken cancellationToken)
        {
            // The case id is part of the URL path rather than the query string. The FolderInfo
            // travels as the body.
            return await PostWKAsync<int>($"/FolderManager/SaveFolder/{caseID}", folder, cancellationToken);
        }
    }
}
