using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.ViewModel.Events
{
    /// <summary>
    /// Payload MailItemInfo: the mail now selected (null for none).
    /// </summary>
    public class MailItemChangedEvent { }

    /// <summary>
    /// Payload MailItemInfo[]: the mails now selected.
    /// </summary>
    public class MultipleMailItemSelectedEvent { }

    /// <summary>
    /// Payload BuildCompletedEventArgs: a mail built from a template.
    /// </summary>
    public class BuildCompletedEvent { }

    public class BuildCompletedEventArgs
    {
        public MailItemWizardInfo MailItemInfo { get; set; }
    }
}
