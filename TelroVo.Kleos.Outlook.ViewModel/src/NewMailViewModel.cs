using Prism.Commands;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.ViewModels;
using TelroVo.Kleos.Outlook.Infrastructures.Services;
using TelroVo.Kleos.Outlook.ViewModel.Events;
using TelroVo.Kleos.Outlook.ViewModel.Helpers;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// The mail being written, for SelectedCase: recipients from the case's parties or a party
    /// search, case documents attached, a mail built from a template written in, a description
    /// put above the body, then "send and file" (the mail is filed in the case when its sent copy
    /// arrives) or "file as draft" (filed now).
    /// </summary>
    public class NewMailViewModel : AttachmentPageViewModelBase, INewMailViewModel
    {
        private const string FILED_CATEGORY = "Filed in Kleos";

        private readonly IRecipientsService _recipientsService;
        private readonly IMailService _mailService;

        private CaseInfo _selectedCase;
        private IEnumerable<WrapperRecipientInfo> _recipients;
        private IEnumerable<AttachmentViewModel> _attachments;
        private string _searchKey;
        private string _description;
        private bool _showAdditionalSteps;

        public NewMailViewModel(IMessageBroker broker, ILocalizationService localizationService, INavigationService navigationService,
            IEnviromentViewModel enviromentViewModel, IAttachmentsService attachmentsService, IRecipientsService recipientsService, IMailService mailService)
            : base(broker, localizationService, navigationService, enviromentViewModel, attachmentsService)
        {
            _recipientsService = recipientsService;
            _mailService = mailService;

            SearchRecipientsCommand = new DelegateCommand(() => SearchRecipients());
            AddRecipientCommand = new DelegateCommand<RecipientInfo>(r => MailItem.MailItemWrappedInfo.AddRecipient(r), r => r != null);
            AttachCommand = new DelegateCommand<AttachmentViewModel>(a => Attach(a), a => a != null && !a.AlreadyAttached);
            SendAndFileCommand = new DelegateCommand(() => SendAndFile());
            FileAsDraftCommand = new DelegateCommand(() => FileAsDraft());
            TemplateCommand = new DelegateCommand(() => NavigationService.For<IMailPatternViewModel>()
                .WithParam(x => x.MailItem, MailItem)
                .WithParam(x => x.SelectedId, SelectedCase.ID)
                .Navigate());
        }

        #region properties

        public CaseInfo SelectedCase
        {
            get => _selectedCase;
            set => SetProperty(ref _selectedCase, value);
        }

        /// <summary>
        /// The parties of the case, or those found by SearchKey.
        /// </summary>
        public IEnumerable<WrapperRecipientInfo> Recipients
        {
            get => _recipients;
            set => SetProperty(ref _recipients, value);
        }

        public string SearchKey
        {
            get => _searchKey;
            set => SetProperty(ref _searchKey, value);
        }

        /// <summary>
        /// The documents of the case that can be attached.
        /// </summary>
        public IEnumerable<AttachmentViewModel> Attachments
        {
            get => _attachments;
            set => SetProperty(ref _attachments, value);
        }

        /// <summary>
        /// Text put above the body of the mail when it is sent or filed.
        /// </summary>
        public string Description
        {
            get => _description;
            set => SetProperty(ref _description, value);
        }

        /// <summary>
        /// The next steps are offered once the mail is filed.
        /// </summary>
        public bool ShowAdditionalSteps
        {
            get => _showAdditionalSteps;
            set => SetProperty(ref _showAdditionalSteps, value);
        }

        public DelegateCommand SearchRecipientsCommand { get; }
        public DelegateCommand<RecipientInfo> AddRecipientCommand { get; }
        public DelegateCommand<AttachmentViewModel> AttachCommand { get; }
        public DelegateCommand SendAndFileCommand { get; }
        public DelegateCommand FileAsDraftCommand { get; }
        public DelegateCommand TemplateCommand { get; }

        #endregion

        #region Methods

        public override async Task OnDataLoaded()
        {
            MessageBroker.Publish<BusyEvent, bool>(true);
            try
            {
                await base.OnDataLoaded();
                ShowAdditionalSteps = MailItem.AdditionalInfo.ShowAdditionalSteps;

                await SearchRecipients();
                var documents = await this.WaitAsync(() => AttachmentsService.GetAttachments(SelectedCase.ID, Token));
                Attachments = documents?.Select(d => new AttachmentViewModel { Attachments = d }).ToList();
            }
            finally
            {
                MessageBroker.Publish<BusyEvent, bool>(false);
            }
        }

        /// <summary>
        /// While the page is shown, a mail built from a template is written into the mail.
        /// </summary>
        public override async Task OnLoaded()
        {
            await base.OnLoaded();
            MessageBroker.Subscribe<BuildCompletedEvent, BuildCompletedEventArgs>(OnBuildCompleted);
        }

        public override async Task OnUnloaded()
        {
            await base.OnUnloaded();
            MessageBroker.UnSubscribe<BuildCompletedEvent, BuildCompletedEventArgs>(OnBuildCompleted);
        }

        /// <summary>
        /// Another mail selected while the page is shown: the start page picks the way on, as from
        /// the menu.
        /// </summary>
        protected override void MailItemChanged()
        {
            NavigationService.For<IChoiceScenarioViewModel>()
                .WithParam(x => x.MailItem, MailItem)
                .Navigate(NavigationMode.ChangeClean);
        }

        #endregion

        #region private methods

        /// <summary>
        /// The built body goes above the body of the mail, and the built recipients are added.
        /// </summary>
        private void OnBuildCompleted(BuildCompletedEventArgs e)
        {
            MailItem.Body = MailItem.MailItemWrappedInfo.SetBody(e.MailItemInfo.Body);
            e.MailItemInfo.TO?.ToList().ForEach(MailItem.MailItemWrappedInfo.AddRecipient);
        }

        /// <summary>
        /// An empty SearchKey lists the parties of the case; any other searches all the parties.
        /// </summary>
        private async Task SearchRecipients()
        {
            var found = string.IsNullOrWhiteSpace(SearchKey)
                ? await this.WaitAsync(() => _recipientsService.GetRecipients(SelectedCase.ID, Token))
                : await this.WaitAsync(() => _recipientsService.GetRecipients(SearchKey.Trim(), Token));

            Recipients = found?.Select(r => new WrapperRecipientInfo
            {
                Name = r.Name,
                Emails = new[] { r },
                HasEmail = !string.IsNullOrEmpty(r.Email)
            }).ToList();
        }

        /// <summary>
        /// Downloads the document to a temporary file and attaches it under its name and id; the
        /// attachment's own state shows the download and any error.
        /// </summary>
        private async Task Attach(AttachmentViewModel attachment)
        {
            var document = attachment.Attachments;
            attachment.InfoAttachment = false;
            attachment.ShowError = false;
            attachment.IsDownloading = true;
            attachment.TokenSource = CancellationTokenSource.CreateLinkedTokenSource(Token);
            try
            {
                var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".tmp");
                using (var stream = await AttachmentsService.GetAttachment(document.ID, attachment.TokenSource.Token))
                using (var file = File.Create(path))
                {
                    await stream.CopyToAsync(file);
                }

                MailItem.MailItemWrappedInfo.AddAttachment(document.Name + "#" + document.ID + "\\" + path);
                attachment.OkDownload = true;
                attachment.AlreadyAttached = true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error attaching document " + document.ID);
                attachment.ErrorMessage = ex.Message;
                attachment.ShowError = true;
            }
            finally
            {
                attachment.IsDownloading = false;
            }
        }

        /// <summary>
        /// The case, the next-step choice and the description go into the mail before it leaves
        /// the page.
        /// </summary>
        private void PrepareMail()
        {
            MailItem.CaseID = SelectedCase.ID;
            MailItem.AdditionalInfo.CaseDTO = SelectedCase;
            MailItem.AdditionalInfo.ShowAdditionalSteps = ShowAdditionalSteps;

            if (!string.IsNullOrEmpty(Description))
            {
                MailItem.Body = MailItem.MailItemWrappedInfo.SetBody(Description);
                Description = null;
            }
        }

        /// <summary>
        /// Sends the mail; the add-in keeps FileSentMail and runs it when the sent copy arrives.
        /// </summary>
        private void SendAndFile()
        {
            PrepareMail();
            MailItem.MailItemWrappedInfo.SendMail(MailItem, FileSentMail, null);
        }

        /// <summary>
        /// Stores the sent copy, already saved to MailItemWrappedInfo.Path. It runs after the mail
        /// has left, when this page may be gone, so it is not tied to the page's token.
        /// </summary>
        private async Task<bool> FileSentMail(MailItemInfo sentMail)
        {
            sentMail.DocumentId = await this.WaitAsync(() => _mailService.StoreMailMessage(sentMail, CancellationToken.None));
            return sentMail.DocumentId > 0;
        }

        /// <summary>
        /// Stores the mail as it is now, then opens the menu of the next steps, which starts them at
        /// once when ShowAdditionalSteps.
        /// </summary>
        private async Task FileAsDraft()
        {
            PrepareMail();
            MessageBroker.Publish<BusyEvent, bool>(true);
            try
            {
                var wrapped = MailItem.MailItemWrappedInfo;
                wrapped.SetPath(wrapped.SaveOnDisk(MailItem.MailFormat, false));

                MailItem.DocumentId = await this.WaitAsync(() => _mailService.StoreMailMessage(MailItem, Token));
                if (MailItem.DocumentId <= 0)
                    return;

                wrapped.CatalogueMail(MailItem.MailCategory ?? FILED_CATEGORY);
                NavigationService.For<IMenuViewModel>()
                    .WithParam(x => x.MailItem, MailItem)
                    .WithParam(x => x.CaseVM, new CaseViewModel(null, SelectedCase, null, false, LocalizationService, MessageBroker))
                    .WithParam(x => x.IsAutomaticallyNextStep, ShowAdditionalSteps)
                    .WithParam(x => x.IsDetachedWindow, IsDetachedWindow)
                    .Navigate(NavigationMode.New);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            finally
            {
                MessageBroker.Publish<BusyEvent, bool>(false);
            }
        }

        #endregion
    }
}
