using System;
using System.Collections.Generic;

namespace TelroVo.Kleos.Outlook.Model.Cases
{
    /// <summary>
    /// Request of api/v1/cases/search.
    /// </summary>
    public class SearchCaseParameterInfo
    {
        public string SearchValue { get; set; }

        public DateTime DateFrom { get; set; }

        public DateTime DateTo { get; set; }
    }

    /// <summary>
    /// Answer of api/v1/cases/search.
    /// </summary>
    public class WKTotalCountResultDto
    {
        public IEnumerable<WKCaseResultDto> Data { get; set; }
    }

    /// <summary>
    /// One case found by api/v1/cases/search.
    /// </summary>
    public class WKCaseResultDto
    {
        public int Id { get; set; }

        /// <summary>
        /// Short name of the case.
        /// </summary>
        public string Description { get; set; }

        public string DescriptionLong { get; set; }

        /// <summary>
        /// Reference of the case.
        /// </summary>
        public string Caption { get; set; }

        public double? CapOnHours { get; set; }

        public double? CapOnFees { get; set; }

        public DateTime? CreationDate { get; set; }

        public int? GroupId { get; set; }
    }
}
