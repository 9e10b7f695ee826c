using System;
using System.Collections.Generic;
using System.Linq;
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
    /// Files the selected mail, or each mail of a multiple selection, in a folder of SelectedCase.
    /// A mail already stored stays as it is and the page shows it (sender, subject), unless
    /// FileAgain. Without a case the case search is opened; the folder is picked in the folder
    /// search, which marks the case's default folder. The stored mails then lead to the menu of the
    /// next steps.
    /// </summary>
    public class FiledViewModel : PageViewModelBase, IFiledViewModel
    {
        private const string FILED_CATEGORY = "Filed in Kleos";

        private readonly IMailService _mailService;
        private readonly ICasesService _casesService;

        private readonly List<IViewModel> _pickers = new List<IViewModel>();
        private IDisposable _picking;
        private MailItemInfo[] _toFile;

        private CaseInfo _selectedCase;
        private DateTime _activityDateBooked;
        private string _activityDescriptionBooked;
        private string _sender;
        private string _subject;

        public FiledViewModel(IMessageBroker broker, ILocalizationService localizationService, INavigationService navigationService,
            IEnviromentViewModel enviromentViewModel, IMailService mailService, ICasesService casesService)
            : base(broker, localizationService, navigationService, enviromentViewModel)
        {
            _mailService = mailService;
            _casesService = casesService;
        }

        #region properties

        public bool FileAgain { get; set; }

        public CaseInfo SelectedCase
        {
            get => _selectedCase;
            set => SetProperty(ref _selectedCase, value);
        }

        public DateTime ActivityDateBooked
        {
            get => _activityDateBooked;
            set => SetProperty(ref _activityDateBooked, value);
        }

        public string ActivityDescriptionBooked
        {
            get => _activityDescriptionBooked;
            set => SetProperty(ref _activityDescriptionBooked, value);
        }

        public string Sender
        {
            get => _sender;
            set => SetProperty(ref _sender, value);
        }

        public string Subject
        {
            get => _subject;
            set => SetProperty(ref _subject, value);
        }

        #endregion

        #region Methods

        public override async Task OnLoaded()
        {
            await base.OnLoaded();
            MessageBroker.Subscribe<ActivityBookedEvent, ActivityBookedEventArgs>(OnActivityBooked);
        }

        public override async Task OnUnloaded()
        {
            await base.OnUnloaded();
            MessageBroker.UnSubscribe<ActivityBookedEvent, ActivityBookedEventArgs>(OnActivityBooked);
        }

        public override async Task OnDataLoaded()
        {
            MessageBroker.Publish<BusyEvent, bool>(true);
            try
            {
                await base.OnDataLoaded();

                Sender = MailItem?.From?.Name ?? MailItem?.From?.Email;
                Subject = MailItem?.Subject;

                var mails = MultipleMailItemSelected ?? (MailItem != null ? new[] { MailItem } : new MailItemInfo[0]);
                var toFile = new List<MailItemInfo>();
                foreach (var mail in mails)
                {
                    // Null when the server could not tell: the error is shown and nothing is filed.
                    var saved = FileAgain ? false : await this.WaitAsync<bool?>(async () => await _mailService.CheckMailAlreadySaved(mail.EntryId, Token));
                    if (saved == null)
                        return;
                    if (saved == false)
                        toFile.Add(mail);
                }
                _toFile = toFile.ToArray();

                // Nothing left to store: the page stays and shows the mail as filed.
                if (_toFile.Length == 0 || !IsShown())
                    return;

                if (SelectedCase == null)
                {
                    // The case search goes back here and hands over the case it was given.
                    OpenPicker<SelectedCaseEvent, CaseInfo>(
                        () => NavigationService.For<ISearchCasesViewModel>().WithParam(x => x.MailItem, MailItem).Navigate(),
                        async picked =>
                        {
                            SelectedCase = picked;
                            await ChooseFolder();
                        });
                }
                else
                {
                    await ChooseFolder();
                }
            }
            finally
            {
                MessageBroker.Publish<BusyEvent, bool>(false);
            }
        }

        /// <summary>
        /// Another mail selected while the page is shown: the start page picks the way on, as from
        /// the menu.
        /// </summary>
        protected override void MailItemChanged()
        {
            MultipleMailItemSelected = null;
            RaisePropertyChanged(nameof(MultipleMailItemSelected));
            NavigationService.For<IChoiceScenarioViewModel>()
                .WithParam(x => x.MailItem, MailItem)
                .Navigate(NavigationMode.ChangeClean);
        }

        public override void Dispose()
        {
            _picking?.Dispose();
            base.Dispose();
        }

        #endregion

        #region private methods

        /// <summary>
        /// Opens the folder search of SelectedCase with the case's default folder (the first folder
        /// of its documents) marked; the folder picked there is where the mails are stored.
        /// </summary>
        private async Task ChooseFolder()
        {
            try
            {
                var folders = await this.WaitAsync(() => _casesService.GetFolderForCase(SelectedCase.ID, 0, Token));
                if (!IsShown())
                    return;

                var caseVM = new CaseViewModel(null, SelectedCase, folders?.FirstOrDefault(), false, LocalizationService, MessageBroker);
                OpenPicker<SelectedFolderEvent, FolderViewModel>(
                    () => NavigationService.For<ISearchFoldersViewModel>().WithParam(x => x.CaseVM, caseVM).Navigate(),
                    picked => FileInto(picked));
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Stores every mail to file in the folder, then opens the menu of the next steps on the case
        /// and folder used. A failure stops at that mail and shows the error.
        /// </summary>
        private async Task FileInto(FolderViewModel folder)
        {
            // A folder found by name in the folder search is a copy without its DTO.
            var folderInfo = folder.Dto ?? new FolderInfo { ID = folder.ID, Name = folder.Name, IsCaseRelated = folder.IsCaseRelated };

            MessageBroker.Publish<BusyEvent, bool>(true);
            try
            {
                foreach (var mail in _toFile)
                {
                    if (!await Store(mail, folderInfo))
                        return;
                }

                if (!IsShown())
                    return;

                NavigationService.For<IMenuViewModel>()
                    .WithParam(x => x.MailItem, MailItem ?? _toFile[0])
                    .WithParam(x => x.MultipleMailItemSelected, MultipleMailItemSelected)
                    .WithParam(x => x.CaseVM, new CaseViewModel(null, SelectedCase, folderInfo, false, LocalizationService, MessageBroker))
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

        /// <summary>
        /// Saves the mail to a file and stores it with the case and folder in AdditionalInfo, then
        /// stores each of its attachments in the same folder and gives the mail the filed category.
        /// False when the mail could not be stored.
        /// </summary>
        private async Task<bool> Store(MailItemInfo mail, FolderInfo folder)
        {
            var wrapped = mail.MailItemWrappedInfo;
            mail.CaseID = SelectedCase.ID;
            mail.AdditionalInfo.CaseDTO = SelectedCase;
            mail.AdditionalInfo.FolderDTO = folder;
            wrapped.SetPath(wrapped.SaveOnDisk(mail.MailFormat, false));

            mail.DocumentId = await this.WaitAsync(() => _mailService.StoreMailMessage(mail, Token));
            if (mail.DocumentId <= 0)
                return false;

            foreach (var attachment in mail.Attachments ?? new List<AttachmentsInfo>())
            {
                var document = new AttachmentsInfo
                {
                    Name = attachment.Name,
                    Description = attachment.Description,
                    FolderID = folder.ID,
                    Size = attachment.Size,
                    Type = System.IO.Path.GetExtension(attachment.Name ?? "").TrimStart('.'),
                    Path = wrapped.SaveAttachmentOnDisk(attachment)
                };
                // One attachment refused (an HTML file, say) does not stop the others.
                await this.WaitAsync(() => _mailService.StoreDocument(document, Token));
            }

            wrapped.CatalogueMail(mail.MailCategory ?? FILED_CATEGORY);
            return true;
        }

        /// <summary>
        /// Opens a page to pick a value and takes the one value it publishes when it is done (it goes
        /// back first, then publishes).
        /// </summary>
        private void OpenPicker<TEvent, TValue>(Action navigate, Action<TValue> onPicked)
        {
            _picking?.Dispose();
            navigate();
            _pickers.Add(NavigationService.Current);

            IDisposable subscription = null;
            subscription = MessageBroker.Subscribe<TEvent, TValue>(value =>
            {
                // A page left behind (another mail was selected meanwhile) ignores the pick.
                if (!IsShown())
                    return;
                subscription.Dispose();
                onPicked(value);
            });
            _picking = subscription;
        }

        /// <summary>
        /// True while this page, or a picker it opened, is the current page. A page opened with
        /// NavigationMode.New leaves the history empty (no current page), and then going back from
        /// the picker it opens stays on the picker.
        /// </summary>
        private bool IsShown()
        {
            var current = NavigationService.Current;
            return current == null || current == this || _pickers.Contains(current);
        }

        private void OnActivityBooked(ActivityBookedEventArgs activityBookedEventArgs)
        {
            ActivityDateBooked = activityBookedEventArgs.CreationTime ?? DateTime.Now;
            ActivityDescriptionBooked = LocalizationService.LocalizedString("Resources/Kleos.Outlook.AddIn/ActivityBooked/", null);
        }

        #endregion
    }
}
