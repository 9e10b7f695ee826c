using System;

namespace TelroVo.Core.Outlook.Model
{
    /// <summary>
    /// A document of a case, or an attachment of a mail. Sent as the MetaData of a
    /// FileManager/StoreDocument upload, whose file is read from Path.
    /// </summary>
    public class AttachmentsInfo
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public int FolderID { get; set; }

        /// <summary>
        /// Size in bytes.
        /// </summary>
        public int Size { get; set; }

        /// <summary>
        /// Size as shown, e.g. "1,024 KB".
        /// </summary>
        public string SizeString { get; set; }

        public string Tipology { get; set; }

        /// <summary>
        /// File extension without the dot for a document, or the Outlook attachment type.
        /// </summary>
        public string Type { get; set; }

        public DateTime? LastModified { get; set; }

        /// <summary>
        /// One-based index of the attachment in its Outlook mail.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Local file holding the content.
        /// </summary>
        public string Path { get; set; }
    }
}
