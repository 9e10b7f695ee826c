using System;
using System.Collections.Generic;

namespace TelroVo.Kleos.Outlook.Model.Documents
{
    /// <summary>
    /// Request of api/v1/documents/search-documents.
    /// </summary>
    public class WKDocumentSearchDto
    {
        public int CaseId { get; set; }

        public string SearchValue { get; set; }

        public IList<WKSortCondition> SortConditions { get; set; }

        public int PageSize { get; set; }

        /// <summary>
        /// Zero-based page number.
        /// </summary>
        public int Page { get; set; }
    }

    /// <summary>
    /// A sort condition of a document search. The add-in sends none.
    /// </summary>
    public class WKSortCondition
    {
    }

    /// <summary>
    /// One page of a paged search answer.
    /// </summary>
    public class WKPagedResultDto<T>
    {
        public IEnumerable<T> Items { get; set; }

        /// <summary>
        /// Zero-based number of this page.
        /// </summary>
        public int CurrentPage { get; set; }

        /// <summary>
        /// Number of matches over all pages.
        /// </summary>
        public int TotalCount { get; set; }
    }

    /// <summary>
    /// One document found by a document search.
    /// </summary>
    public class WKDocumentSearchResultDto
    {
        public int DocId { get; set; }

        public string DocName { get; set; }

        public int? FolderID { get; set; }

        /// <summary>
        /// Size in bytes.
        /// </summary>
        public int DocSize { get; set; }

        public string TypologyString { get; set; }

        /// <summary>
        /// File extension, with or without the leading dot.
        /// </summary>
        public string DocExt { get; set; }

        public DateTime? LastModifiedDate { get; set; }
    }
}
