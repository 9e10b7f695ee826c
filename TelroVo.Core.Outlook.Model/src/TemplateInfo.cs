namespace TelroVo.Core.Outlook.Model
{
    /// <summary>
    /// A mail template a new mail can be built from.
    /// </summary>
    public class TemplateInfo
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// True for a template of the law firm, false for a common one.
        /// </summary>
        public bool IsLocal { get; set; }
    }
}
