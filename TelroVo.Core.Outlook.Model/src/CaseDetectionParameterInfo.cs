namespace TelroVo.Core.Outlook.Model
{
    /// <summary>
    /// Request of CaseManager/GetCaseDetection: finds the cases a mail thread was filed to.
    /// </summary>
    public class CaseDetectionParameterInfo
    {
        /// <summary>
        /// Thread id of the mail, sent without the "[#" and "#]" markers.
        /// </summary>
        public string ThreadID { get; set; }
    }
}
