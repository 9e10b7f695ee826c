using System;
using System.Collections.Generic;

namespace TelroVo.Core.Outlook.Model
{
    /// <summary>
    /// Handle on the mail a MailItemInfo was read from. The add-in derives from it to reach the
    /// Outlook item; the model itself keeps only the path of the saved copy of the mail.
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
    }
}
