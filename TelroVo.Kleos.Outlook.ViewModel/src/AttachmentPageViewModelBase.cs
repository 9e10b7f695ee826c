/*
 * Adds an IAttachmentsService to PageViewModelBase and passes every other dependency, and the
 * optional parameter, straight to the base constructor.
 */
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastructures.Services;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// A page that also reaches the attachments of the mail.
    /// </summary>
    public abstract class AttachmentPageViewModelBase : PageViewModelBase
    {
        protected AttachmentPageViewModelBase(IMessageBroker messageBroker, ILocalizationService localizationService,
            INavigationService navigationService, IEnviromentViewModel environmentVM, IAttachmentsService attachmentsService, object parameter = null)
            : base(messageBroker, localizationService, navigationService, environmentVM, parameter)
        {
            AttachmentsService = attachmentsService;
        }

        /// <summary>
        /// It is read-only and set once in the constructor, so a derived page keeps the same
        /// service for its lifetime.
        /// </summary>
        protected IAttachmentsService AttachmentsService { get; }
    }
}
