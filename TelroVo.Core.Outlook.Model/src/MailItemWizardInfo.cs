using System.Collections.Generic;

namespace TelroVo.Core.Outlook.Model
{
    /// <summary>
    /// State of a mail being built from a template (TemplateManager/CompileDocument). It is sent
    /// back with the answers until the server reports it terminated.
    /// </summary>
    public class MailItemWizardInfo
    {
        /// <summary>
        /// Questions the server still needs answered; the answers travel back in them.
        /// </summary>
        public IEnumerable<TemplateInfoRequest> TemplateInfoRequests { get; set; }

        public bool Succeded { get; set; }

        public bool Terminated { get; set; }
        public int TemplateId { get; set; }
        public int CaseID { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string BodyHtml { get; set; }
        public IList<RecipientInfo> TO { get; set; }
    }

    /// <summary>
    /// One question of a template build. Its fields are those IRequestInfoViewModel shows and
    /// edits.
    /// </summary>
    public class TemplateInfoRequest
    {
        public int Id { get; set; }
        public InputType InputType { get; set; }
        public IList<string> Choices { get; set; }

        public string Question { get; set; }

        public string Help { get; set; }

        public bool MultiSelection { get; set; }

        public string Answer { get; set; }
    }

    /// <summary>
    /// Kind of answer a TemplateInfoRequest expects.
    /// </summary>
    public enum InputType
    {
        Text,
        Amount,
        FILE
    }
}
