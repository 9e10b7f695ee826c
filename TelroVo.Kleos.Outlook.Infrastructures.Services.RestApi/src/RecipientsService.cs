/*
 * Fetches case parties, either for one case id or by a text search. Both methods first load the
 * login state persisted under "ILoginViewModel" and use its user's name and site only for log
 * messages. Any request exception is logged with that user and then rethrown to the caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastructures;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi
{
    public class RecipientsService: BaseAuthenticationService, IRecipientsService
    {
        /// <summary>
        /// Kept so that each call can read the current login state rather than a copy taken at
        /// construction.
        /// </summary>
        IStatePersister _statePersister;
        public RecipientsService(IStatePersister statePersister, IRestUriEnvironment restUriEnvironment)
                               : base(statePersister, restUriEnvironment)
        {
            _statePersister = statePersister;
        }

        public async Task<IEnumerable<RecipientInfo>> GetRecipients(int caseID, CancellationToken cancellationToken)
        {
            // Read at call time, so the logs reflect whoever is logged in now. Nothing here checks
            // whether res or User is present.
            LoginPersisterState res = _statePersister.Load<LoginPersisterState>("ILoginViewModel");
            WkContext user = res.User;
            Serilog.Log.Verbose("Retrieve cases for user " + user.UserName + "@" + user.Site);

            try
            {
                return await GetAsync<IEnumerable<RecipientInfo>>($"/CasePartiesManager/GetCaseParties?caseID={caseID}", cancellationToken);
            }
            catch (Exception exc)
            {
                // The error is logged, and then the bare throw keeps the original exception and
                // its stack trace for the caller.
                Serilog.Log.Error(exc, "Login request error for user " + user.UserName + "@" + user.Site);
                throw;
            }
        }

        /// <summary>
        /// Search Case Parties
        /// </summary>
        /// <param name="filterRecipients"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<IEnumerable<RecipientInfo>> GetRecipients(string filterRecipients, CancellationToken cancellationToken)
        {
            // Loads the same login state as the case-id overload, and again uses it only for
            // logging.
            LoginPersisterState res = _statePersister.Load<LoginPersisterState>("ILoginViewModel");
            WkContext user = res.User;
            Serilog.Log.Verbose("Retrieve cases for user " + user.UserName + "@" + user.Site);

            try
            {                
                // Only the first page of up to 25 parties is requested. The search text is
                // URL-encoded.
                return await GetAsync<IEnumerable<RecipientInfo>>("/CasePartiesManager/SearchParties?textToSearch=" + WebUtility.UrlEncode(filterRecipients) + "&pageNumber=0&itemsPerPage=25", cancellationToken);
            }
            catch (Exception exc)
            {
                Serilog.Log.Error(exc, "Login request error for user " + user.UserName + "@" + user.Site);
                throw;
            }
        }
    }
}
