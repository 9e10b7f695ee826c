using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.Runtime.Serialization;

namespace TelroVo.Core.Outlook.Model
{
    /// <summary>
    /// A mail as the add-in shows and files it. Sent whole as the MetaData of a
    /// FileManager/StoreMailMessage upload, whose file is MailItemWrappedInfo.Path.
    /// </summary>
    public class MailItemInfo
    {
        /// <summary>
        /// Handle on the Outlook mail this info was read from. It is not data of the mail, so it
        /// is left out of the JSON.
        /// </summary>
        [IgnoreDataMember]
        public MailItemWrappedInfo MailItemWrappedInfo { get; set; }

        public string EntryId { get; set; }

        public string ThreadID { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public string BodyHtml { get; set; }

        public DateTime MailDate { get; set; }

        public MailPriority Priority { get; set; }

        public RecipientInfo From { get; set; }

        public IList<RecipientInfo> TO { get; set; }

        public IList<RecipientInfo> CC { get; set; }

        public IList<RecipientInfo> BCC { get; set; }

        public IList<AttachmentsInfo> Attachments { get; set; }

        /// <summary>
        /// Format the mail is saved in for filing.
        /// </summary>
        public MailFormat MailFormat { get; set; }

        /// <summary>
        /// Outlook category given to the mail once filed.
        /// </summary>
        public string MailCategory { get; set; }

        /// <summary>
        /// True for a mail being composed, false for a received or sent one.
        /// </summary>
        public bool IsNewMail { get; set; }

        public int CaseID { get; set; }

        /// <summary>
        /// Id of the document the mail was filed as, 0 when it is not filed.
        /// </summary>
        public int DocumentId { get; set; }

        /// <summary>
        /// True when the follow-up check is skipped for this mail.
        /// </summary>
        public bool NotCheckFollowUp { get; set; }

        /// <summary>
        /// True for a mail opened from the server rather than from the mailbox.
        /// </summary>
        public bool ExternalMail { get; set; }

        public MailStoreMode MailStoreMode { get; set; }

        /// <summary>
        /// Custom properties read from the mail, as (name, value).
        /// </summary>
        public IList<Tuple<string, object>> UserProperties { get; set; }

        /// <summary>
        /// Choices made while filing. Never null, so an unset instance reads as "no additional
        /// steps".
        /// </summary>
        public MailItemAdditionalInfo AdditionalInfo { get; set; } = new MailItemAdditionalInfo();
    }

    /// <summary>
    /// Case, folder and next-step choice attached to a mail while it is filed.
    /// </summary>
    public class MailItemAdditionalInfo
    {
        public CaseInfo CaseDTO { get; set; }

        public FolderInfo FolderDTO { get; set; }

        /// <summary>
        /// True when the follow-up window is to be shown after the mail is sent.
        /// </summary>
        public bool ShowAdditionalSteps { get; set; }
    }
}
