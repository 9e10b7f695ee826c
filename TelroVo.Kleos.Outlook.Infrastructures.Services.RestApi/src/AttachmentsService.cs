/*
 * Lists a case's documents through a paged search and shapes each hit into an AttachmentsInfo, and
 * fetches a single document or its PDF conversion as a stream. Requests go through the base
 * class's post and stream helpers. The culture held by _addinApplication decides how sizes are
 * formatted.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Model.Documents;
using Stream = System.IO.Stream;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi
{
    public class AttachmentsService : BaseAuthenticationService, IAttachmentsService
    {
        private readonly IAddinApplication _addinApplication;

        /// <summary>
        /// Serves both as the page size requested from the server and as the unit of the stop test
        /// in GetAttachments, which counts every page as full.
        /// </summary>
        private const int PAGE_SIZE = 2000;
        
        public AttachmentsService(IStatePersister statePersister, IRestUriEnvironment restUriEnvironment, IAddinApplication addinApplication) : base(statePersister, restUriEnvironment)
        {
            _addinApplication = addinApplication;
        }

        public async Task<IEnumerable<AttachmentsInfo>> GetAttachments(int caseID, CancellationToken cancellationToken, string filter = "")
        {
            // Stays null until the first response, so the first request asks for page 0. Each
            // later request asks for the page after the one just returned.
            WKPagedResultDto<WKDocumentSearchResultDto> search = null;
            var result = new List<AttachmentsInfo>();

            // Pages are fetched until the pages seen cover TotalCount. With 4500 documents, page 0
            // gives 4500 > 2000, page 1 gives 4500 > 4000 and page 2 gives 4500 > 6000, which is
            // false, so three requests run. With no documents at all, one request still runs.
            do
            {
                var request = new WKDocumentSearchDto
                {
                    CaseId = caseID,
                    SearchValue = filter,
                    SortConditions = new List<WKSortCondition>(),
                    PageSize = PAGE_SIZE,
                    Page = search == null ? 0 : search.CurrentPage + 1
                };

                search = await PostAsync<WKPagedResultDto<WKDocumentSearchResultDto>>(
                    "api/v1/documents/search-documents",
                    request,
                    cancellationToken);

                // A missing FolderID becomes 0. A DocExt such as ".pdf" becomes "pdf", and a null
                // one stays null.
                foreach (var item in search.Items)
                    result.Add(new AttachmentsInfo
                    {
                        ID = item.DocId,
                        Name = item.DocName,
                        FolderID = item.FolderID.GetValueOrDefault(),
                        Size = item.DocSize,
                        SizeString = CalculateStringSize(item.DocSize),
                        Tipology = item.TypologyString,
                        Type = item.DocExt?.TrimStart('.'),
                        LastModified = item.LastModifiedDate
                    });
            }
            while (search.TotalCount > (search.CurrentPage + 1) * PAGE_SIZE);

            return result;
        }

        /// <summary>
        /// Gives whole kilobytes, rounded down by integer division: 1536 bytes give "1 KB" and 500
        /// bytes give "0 KB". The "#,##0" pattern groups thousands, so 2,097,152 bytes give "2,048
        /// KB" under an English culture. With no add-in culture, the thread's current culture
        /// applies.
        /// </summary>
        private string CalculateStringSize(int size)
        {
            var result = string.Empty;

            var kb = size / 1024;

            if (_addinApplication.CultureInfo != null)
                result = kb.ToString("#,##0", _addinApplication.CultureInfo) + " KB";
            else
                result = kb.ToString("#,##0") + " KB";

            return result;
        }


        public async Task<Stream> GetAttachment(int docID,CancellationToken cancellationToken)
        {
            return await GetStreamAsync($"/DocumentManager/GetAttachmentDocument?docID={docID}",cancellationToken);
        }

        /// <summary>
        /// A null docWordId leaves the wordID query value empty.
        /// </summary>
        public async Task<Stream> ConvertToPDF(int? docWordId,CancellationToken cancellationToken)
        {
            return await GetStreamAsync($"/DocumentManager/ConverFiletoPDF?wordID={docWordId}",cancellationToken);
        }
    }
}
