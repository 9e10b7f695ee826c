using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services
{
    /// <summary>
    /// Manage operation related to email message
    /// </summary>
    public interface IMailService
    {
        /// <summary>
        /// Store the email message on Kleos
        /// </summary>
        /// <returns>Total size of attachments</returns>
        System.Threading.Tasks.Task<int> StoreMailMessage(MailItemInfo mailItem, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Store the document on Kleos
        /// </summary>
        System.Threading.Tasks.Task<bool> StoreDocument(AttachmentsInfo dto, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Check if mail already saved on Kleos
        /// </summary>
        System.Threading.Tasks.Task<bool> CheckMailAlreadySaved(string emailUniqueID, System.Threading.CancellationToken cancellationToken);
    }
}
