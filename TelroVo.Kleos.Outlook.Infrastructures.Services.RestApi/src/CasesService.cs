/*
 * Fetches, searches and inspects cases through two kinds of endpoint: CaseManager routes
 * deserialized directly into CaseInfo, and an api/v1 search whose paged DTO is mapped into
 * CaseInfo here. The recent-cases list is cut to 25 entries and both searches request 101 items,
 * so callers receive bounded lists. Case detection cleans the thread identifier on the caller's
 * own object before posting it. Every method is a single request with no shared state between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastructures;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi
{
    public class CasesService : BaseAuthenticationService, ICasesService
    {
        /// <summary>
        /// Holds the same persister that the base constructor receives. No method in this class
        /// reads it.
        /// </summary>
        IStatePersister _statePersister;
        public CasesService(IStatePersister statePersister, IRestUriEnvironment restUriEnvironment)
                               : base(statePersister, restUriEnvironment)
        {
            _statePersister = statePersister;
        }

        /// <summary>
        /// GetLRUCases
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<IEnumerable<CaseInfo>> GetCases(CancellationToken cancellationToken)
        {
            // The null-conditional on the next line keeps a null reply null instead of throwing.
            // Otherwise at most the first 25 cases are kept in server order, so a reply of 40
            // cases yields the first 25. Take is lazy and runs when the caller enumerates.
            var cases = await GetAsync<IEnumerable<CaseInfo>>("/CaseManager/GetLRUCases", cancellationToken);
            return cases?.Take(25);
        }

        /// <summary>
        /// Search cases
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<IEnumerable<CaseInfo>> GetCases(string filter, CancellationToken cancellationToken)
        {
            // Asks for 101 items on page 0. One more than a hundred lets a caller tell whether
            // there were more than 100 matches. The search text is URL-encoded.
            return await GetAsync<IEnumerable<CaseInfo>>("/CaseManager/SearchCases?textToSearch=" + WebUtility.UrlEncode(filter) + "&pageNumber=0&itemsPerPage=101", cancellationToken);
        }

        public async Task<IEnumerable<CaseInfo>> GetCasesOfficeAddin(string filter, CancellationToken cancellationToken)
        {
            // The search covers every date from DateTime.MinValue up to the moment of the call, so
            // only the text narrows the results.
            Kleos.Outlook.Model.Cases.SearchCaseParameterInfo searchParameter = new Kleos.Outlook.Model.Cases.SearchCaseParameterInfo
            {
                SearchValue = filter,
                DateFrom = DateTime.MinValue,
                DateTo = DateTime.Now,
            };

            // This route uses the api/v1 style without a leading slash and goes through PostAsync
            // rather than PostWKAsync. It asks for page 0 with 101 items.
            var result = await PostAsync<Kleos.Outlook.Model.Cases.WKTotalCountResultDto>("api/v1/cases/search?page=0&pageSize=101", searchParameter, cancellationToken);

            // A null reply or null Data gives an empty sequence. The LRU overload above can return
            // null instead, so callers must handle both.
            if (result?.Data is null)
                return Enumerable.Empty<CaseInfo>();

            // Description becomes "Caption, DescriptionLong" when DescriptionLong has visible
            // text, so "C-12" and "Lease dispute" give "C-12, Lease dispute". Otherwise it is
            // Caption, or "" when Caption is null. Nullable fields fall back to their type's
            // default through GetValueOrDefault. The Select is deferred.
            return result.Data.Select(x => new CaseInfo
            {
                ID = x.Id,
                Name = x.Description,
                Description = !string.IsNullOrWhiteSpace(x.DescriptionLong) ?  $"{x.Caption}, {x.DescriptionLong}": x.Caption ?? "",
                Reference = x.Caption,
                CapOnHours = x.CapOnHours.GetValueOrDefault(),
                CapOnFees = x.CapOnFees.GetValueOrDefault(),
                CreationDate = x.CreationDate.GetValueOrDefault(),
                GroupId = x.GroupId.GetValueOrDefault()
            });
        }

        public async Task<IEnumerable<CaseInfo>> GetCaseDetection(CaseDetectionParameterInfo caseDetectionParInfo, CancellationToken cancellationToken)
        {
            // Strips the "[#" and "#]" markers, so "[#123#]" becomes "123". This changes the
            // caller's object in place before it is posted. A null or empty ThreadID is sent
            // unchanged.
            if (!string.IsNullOrEmpty(caseDetectionParInfo.ThreadID))
                caseDetectionParInfo.ThreadID = caseDetectionParInfo.ThreadID.Replace("[#", "").Replace("#]", "");

            return await PostWKAsync<IEnumerable<CaseInfo>>("/CaseManager/GetCaseDetection", caseDetectionParInfo, cancellationToken);
        }

        public async Task<IEnumerable<FolderInfo>> GetFolderForCase(int caseID, int folderTipology, CancellationToken cancellationToken)
        {
            // Both integers are interpolated straight into the query string. No encoding is needed
            // because they contain only digits and possibly a minus sign.
            return await GetAsync<IEnumerable<FolderInfo>>($"/CaseManager/GetFolderForCase?caseID={caseID}&folderTipology={folderTipology}", cancellationToken);
        }

        public async Task<CaseInfo> GetCase(int caseId, CancellationToken cancellationToken)
        {
            return await GetAsync<CaseInfo>($"/CaseManager/GetCase?caseId={caseId}", cancellationToken);
        }
    }
}
