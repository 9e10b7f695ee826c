using System;

namespace TelroVo.Core.Outlook.Model
{
    /// <summary>
    /// A case (matter) a mail or document can be filed to.
    /// </summary>
    public class CaseInfo
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Reference { get; set; }

        public double CapOnHours { get; set; }

        public double CapOnFees { get; set; }

        public DateTime CreationDate { get; set; }

        public int GroupId { get; set; }
    }
}
