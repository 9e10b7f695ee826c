using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TelroVo.Core.Outlook.Model
{
    /// <summary>
    /// Handle on the mail a MailItemInfo was read from. The add-in derives from it to reach the
    /// Outlook item; the model itself keeps only the path of the saved copy of the mail. The
    /// operations have the signatures of the add-in's MailHelperExte methods of the same name.
    /// </summary>
    public abstract class MailItemWrappedInfo
    {
        /// <summary>
        /// Local file the mail was saved to (MSG or EML), uploaded when the mail is filed.
        /// </summary>
        public string Path { get; private set; }

        public void SetPath(string path)
        {
            Path = path;
        }

        public abstract string Subject { get; }

        /// <summary>
        /// Custom properties currently on the mail, as (name, value); null when the mail has
        /// none.
        /// </summary>
        public abstract IEnumerable<Tuple<string, object>> UserProperties { get; }

        public abstract void AddRecipient(RecipientInfo recipient);

        public abstract void ClearUserProperties();

        /// <summary>
        /// Saves the mail to a local file in the given format and returns its path.
        /// </summary>
        public abstract string SaveOnDisk(MailFormat mailFormat, bool mailSent);

        /// <summary>
        /// Saves the attachment of the mail with the same Index to a local file and returns its
        /// path (empty when none matches).
        /// </summary>
        public abstract string SaveAttachmentOnDisk(AttachmentsInfo attachmentInfo);

        /// <summary>
        /// Sends the mail. info and onMailSent are kept until the sent copy arrives; then the
        /// copy is saved (Path) and onMailSent runs with info, and a true result catalogues the
        /// copy. A null sendAction sends the mail itself.
        /// </summary>
        public abstract void SendMail(MailItemInfo info, Func<MailItemInfo, Task<bool>> onMailSent, Action sendAction);

        /// <summary>
        /// Gives the mail the Outlook category and returns its name.
        /// </summary>
        public abstract string CatalogueMail(string categoryName);

        /// <summary>
        /// Puts the text above the body of the mail and returns the new plain body.
        /// </summary>
        public abstract string SetBody(string body);

        /// <summary>
        /// Attaches a file given as "display name#document id\path of the file"; the file is
        /// removed once attached.
        /// </summary>
        public abstract void AddAttachment(string path);
    }
}
