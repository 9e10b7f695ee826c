/*
 * Holds the bindable state of one attachment download: the attachment data, a progress value,
 * several display flags, error texts, a cancellation token source and a stage value. Every
 * property stores into its private field through the base class's SetProperty. The class has no
 * logic of its own, so whichever code runs the download sets these members in the order its flow
 * needs.
 */
using System.Threading;
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    public class AttachmentViewModel : ViewModelBase
    {
        private AttachmentsInfo _attachmentInfo;
        private string _errorMessage;
        private string _keyAsPDF;
        private bool _isDocumentDoc;
        private double _progress;
        private bool _isDownloading;
        /// <summary>
        /// Of the bool fields, only this one starts as true, so a new instance begins with
        /// InfoAttachment set and OkDownload, ShowError, AlreadyAttached, IsDownloading and
        /// IsDocumentDoc all cleared.
        /// </summary>
        private bool _infoAttachment = true;
        private bool _okDownload = false;
        private bool _showError = false;
        private bool _alreadyAttached = false;

        public double Progress
        {
            get { return _progress; }
            set { SetProperty(ref _progress, value); }
        }

        public AttachmentsInfo Attachments
        {
            get { return _attachmentInfo; }
            set { SetProperty(ref _attachmentInfo, value); }
        }

        public bool IsDownloading
        {
            get { return _isDownloading; }
            set
            {
                SetProperty(ref _isDownloading, value);
            }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                SetProperty(ref _errorMessage, value);
            }
        }

        public bool InfoAttachment
        {
            get { return _infoAttachment; }
            set
            {
                SetProperty(ref _infoAttachment, value);
            }
        }
        public bool OkDownload
        {
            get { return _okDownload; }
            set
            {
                SetProperty(ref _okDownload, value);
            }
        }
        /// <summary>
        /// This class never creates, cancels or disposes the source. Whoever assigns TokenSource
        /// owns its lifetime and decides when to replace it for a new download.
        /// </summary>
        CancellationTokenSource _tokenSource;
        public CancellationTokenSource TokenSource
        {
            get { return _tokenSource; }
            set
            {
                SetProperty(ref _tokenSource, value);
            }
        }

        private string _downloadErrorMsg;
        public string DownloadErrorMsg
        {
            get { return _downloadErrorMsg; }
            set { SetProperty(ref _downloadErrorMsg, value); }
        }

        public bool ShowError
        {
            get { return _showError; }
            set
            {
                SetProperty(ref _showError, value);
            }
        }
        public bool AlreadyAttached
        {
            get { return _alreadyAttached; }
            set
            {
                SetProperty(ref _alreadyAttached, value);
            }
        }

        /// <summary>
        /// The enum is nested, so code outside this class refers to it as
        /// AttachmentViewModel.StatusDownloadFile.
        /// </summary>
        public enum StatusDownloadFile { DownloadDocument, GeneratedAssociatedPdf, GeneratePdfOnServer, GeneratePdfLocal };
        /// <summary>
        /// Unlike the other members, this is a plain public field. Assigning it does not go through
        /// SetProperty, and it starts at DownloadDocument.
        /// </summary>
        public StatusDownloadFile statusDownloadFile = StatusDownloadFile.DownloadDocument;
        public string KeyAsPDF
        {
            get { return _keyAsPDF; }
            set { SetProperty(ref _keyAsPDF, value); }
        }
        public bool IsDocumentDoc
        {
            get { return _isDocumentDoc; }
            set { SetProperty(ref _isDocumentDoc, value); }
        }
    }
}
