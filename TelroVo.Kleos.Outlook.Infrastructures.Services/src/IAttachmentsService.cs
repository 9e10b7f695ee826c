using System.Collections.Generic;
using System.IO;
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services
{
    /// <summary>
    /// Attachment access is by integer document ID. The caller owns the returned streams and must
    /// dispose them. GetAttachments takes an optional filter that defaults to an empty string.
    /// ConvertToPDF accepts a nullable ID.
    /// </summary>
    public interface IAttachmentsService
    {
        /// <summary>
        /// Returns the stream of document binary content
        /// </summary>
        /// <param name="docID">document ID</param>
        /// <returns>The stream containing the document</returns>
        /// <exception cref="System.IO.IOException">thrown if the server's file is not found or readable</exception>
        System.Threading.Tasks.Task<Stream> GetAttachment(int docID, System.Threading.CancellationToken cancellationToken);


        /// <summary>
        /// Get the list of the attachment of the email message
        /// </summary>
        /// <param name="caseID">Case ID</param>
        /// <returns>the list of the attachments</returns>
        System.Threading.Tasks.Task<IEnumerable<AttachmentsInfo>> GetAttachments(int caseID, System.Threading.CancellationToken cancellationToken, string filter = "");

        /// <summary>
        /// Convert the Word file into PDF
        /// </summary>
        /// <param name="wordDocId">Word Document Id</param>
        System.Threading.Tasks.Task<Stream> ConvertToPDF(int? wordDocId, System.Threading.CancellationToken cancellationToken);
    }
}
