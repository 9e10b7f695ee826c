/*
 * Drives the case-selection page: it loads recent cases, filters them as the user types, and sends
 * the chosen case on to the next page. Typing goes SearchKey setter, SetTimerInterrupts, then
 * OnTimerTick after 1.5 s of quiet, then GetCaseWithFilter. Each result sets three flags that
 * exclude each other: ListCases, VisibilityCasesExceeded (more than 100 cases) and
 * VisibilityCasesNotFound. Selecting a case navigates by mode: several mails selected, a new mail,
 * filing again, or plain back with a published event. The multiple-selection subscription is made
 * in OnLoaded and removed in OnUnloaded.
 */
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.ViewModels;
using TelroVo.Kleos.Outlook.Infrastructures;
using TelroVo.Kleos.Outlook.Infrastructures.Services;
using TelroVo.Kleos.Outlook.ViewModel.Events;
using TelroVo.Kleos.Outlook.ViewModel.Helpers;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    public class SearchCasesViewModel : AttachmentPageViewModelBase, ISearchCasesViewModel
    {
        private IEventAggregator _eventAggregator;
        private IMessageBroker _messageBroker;
        private IStatePersister _statePersister;
        private INavigationService _navigationService;
        private ILocalizationService _localizationService;
        private IEnviromentViewModel _enviromentApplication;
        private ICasesService _caseService;
        private IAttachmentsService _attachmentsService;
        /// <summary>
        /// Set true after the initial load and cleared by the first search of three or more
        /// characters. While it is true, clearing the key does not reload recent cases.
        /// </summary>
        private bool isFirstTime = false;

        /// <summary>
        /// Created on the first keystroke and discarded after each tick.
        /// </summary>
        DispatcherTimer timer;

        private bool _selectCase;
        private CaseInfo _selectedCase;
        private IEnumerable<CaseInfo> _cases;
        private string _searchKey;
        private bool _listCases;
        private bool _visibilityCasesExceeded;
        private bool _visibilityCasesNotFound;
        private bool _isSearching;
        private bool _getRecentCase;
        private string _header = string.Empty;
        private bool _canGoBackNavigation;
        private bool _isNewMail;

        /// <summary>
        /// Used once: reset to false when a case is selected for a single mail that is not new.
        /// </summary>
        public bool FileAgain { get; set; }

        public bool VisibilityCasesNotFound
        {
            get
            {
                return _visibilityCasesNotFound;
            }
            set
            {
                SetProperty(ref _visibilityCasesNotFound, value);
            }
        }

        public bool VisibilityCasesExceeded
        {
            get
            {
                return _visibilityCasesExceeded;
            }
            set
            {
                SetProperty(ref _visibilityCasesExceeded, value);
            }
        }

        public bool ListCases
        {
            get
            {
                return _listCases;
            }
            set
            {
                SetProperty(ref _listCases, value);
            }
        }

        public IEnumerable<CaseInfo> Cases
        {
            get
            {
                return _cases;
            }
            set
            {
                SetProperty(ref _cases, value);
            }
        }

        public CaseInfo SelectedCase
        {
            get
            {
                return _selectedCase;
            }
            set
            {
                // Navigation below runs on every non-null assignment, even the same case again,
                // since SetProperty's result is not checked. Assigning null only stores it.
                SetProperty(ref _selectedCase, value);

                if (_selectedCase != null)
                {
                    // Checks run in order: a multiple selection wins over the new-mail check,
                    // which wins over FileAgain.
                    if (MultipleMailItemSelected != null)
                    {
						_navigationService.For<IFiledViewModel>().WithParam(x => x.MultipleMailItemSelected, MultipleMailItemSelected).
						   WithParam(x => x.SelectedCase, _selectedCase).Navigate();
					}
					else if (MailItem.IsNewMail)
                    {
                        _navigationService.For<INewMailViewModel>().WithParam(x => x.MailItem, MailItem).
                            WithParam(x => x.SelectedCase, _selectedCase).Navigate();
                    }
                    else
                    {
                        if (FileAgain)
                        {
                            FileAgain = false;
                            _navigationService.For<IFiledViewModel>().
                                WithParam(p => p.FileAgain, true).
                                WithParam(p => p.MailItem, MailItem).
                                WithParam(p => p.MultipleMailItemSelected, MultipleMailItemSelected).
                                WithParam(p => p.SelectedCase, _selectedCase).Navigate(NavigationMode.New);
                        }
                        else
                        {
                            // Goes back first, then publishes SelectedCaseEvent with the case.
                            _navigationService.Back();
                            _messageBroker.Publish<SelectedCaseEvent, CaseInfo>(_selectedCase);
                        }
                    }
                }


            }

        }

        public string SearchKey
        {
            get
            {
                return _searchKey;
            }
            set
            {
                SetProperty(ref _searchKey, value);
                // Every change restarts the 1.5 s countdown, so only the last key typed is
                // searched.
                SetTimerInterrupts();
            }
        }

        public string Header
        {
            get
            {
                return _header;
            }
            set
            {
                SetProperty(ref _header, value);
            }
        }

        public bool IsSearching
        {
            get { return _isSearching; }
            set { SetProperty(ref _isSearching, value); }
        }

        public bool GetRecentCase
        {
            get { return _getRecentCase; }
            set { SetProperty(ref _getRecentCase, value); }
        }

        public bool IsNewMail
        {
            get {  return _isNewMail; }
            set { SetProperty(ref _isNewMail, value); }
        }

        public SearchCasesViewModel(IMessageBroker broker, IEnviromentViewModel enviromentApplication, ICasesService caseService,
            IStatePersister statePersister, INavigationService navigationService,
            ILocalizationService localizationService, IEnviromentViewModel enviromentViewModel,
            IAttachmentsService attachmentsService)
             : base(broker, localizationService, navigationService, enviromentViewModel, attachmentsService, null)
        {
            _statePersister = statePersister;
            _navigationService = navigationService;
            _caseService = caseService;
            _localizationService = localizationService;
            _attachmentsService = attachmentsService;
            _enviromentApplication = enviromentApplication;
            _messageBroker = broker;

            // The list is shown with recent-case mode on before any data arrives.
            ListCases = true;
            VisibilityCasesExceeded = false;
            VisibilityCasesNotFound = false;
            MultipleMailItemSelected = null;
            IsSearching = false;
            GetRecentCase = true;
        }

        public override async Task OnDataLoaded()
        {
            await base.OnDataLoaded();
            if (MailItem?.UserProperties != null)
            {
                // A "RecipientMail" user property becomes a TO recipient of the wrapped mail. It
                // is removed first, so a later load does not add it twice.
                var tupleRecipient = MailItem.UserProperties.FirstOrDefault(x => string.Equals(x.Item1, "RecipientMail"));
                if (tupleRecipient != null && !string.IsNullOrWhiteSpace(tupleRecipient.Item2?.ToString()))
                {
                    MailItem.UserProperties.Remove(tupleRecipient);
                    RecipientInfo recipient = new RecipientInfo
                    {
                        Email = tupleRecipient.Item2.ToString(),
                        Type = RecipientTypeInfo.TO
                    };
                    MailItem.MailItemWrappedInfo.AddRecipient(recipient);
                }
            }

            // Results from GetCases are judged by count; e.g. 0 gives not found, 150 gives
            // exceeded, 40 shows the list.
            Cases = await this.WaitAsync(() => _caseService.GetCases(Token));

            if (Cases == null || Cases.Count() == 0)
            {
                VisibilityCasesNotFound = true;
                VisibilityCasesExceeded = false;
                ListCases = false;
            }
            else if (Cases.Count() > 100)
            {
                VisibilityCasesExceeded = true;
                VisibilityCasesNotFound = false;
                ListCases = false;
            }
            else
            {
                VisibilityCasesNotFound = false;
                VisibilityCasesExceeded = false;
                ListCases = true;
            }

            if (!CanGoBack)
            {
                // The header is set only when there is no page to go back to.
                Header = _localizationService.LocalizedString("Resources/Kleos.Outlook.AddIn/Case_SelectACase/", null);
            }
			
            isFirstTime = true;

            // After loading, user properties on the wrapped mail are cleared whenever the list
            // exists.
            if ((MailItem != null) && (MailItem.MailItemWrappedInfo.UserProperties != null))
            {
                MailItem.MailItemWrappedInfo.ClearUserProperties();
            }
        }

        public override async Task OnLoaded()
        {
            await base.OnLoaded();

            // Without a mail item, IsNewMail keeps its earlier value.
            if (MailItem != null)
                IsNewMail = MailItem.IsNewMail;

            // Paired with the UnSubscribe in OnUnloaded so a hidden page stops reacting to
            // selection changes.
            MessageBroker.Subscribe<MultipleMailItemSelectedEvent, MailItemInfo[]>(OnMultipleMailItemSelected);
        }

        public override async Task OnUnloaded()
        {
            await base.OnUnloaded();
            MessageBroker.UnSubscribe<MultipleMailItemSelectedEvent, MailItemInfo[]>(OnMultipleMailItemSelected);
        }

        private void OnMultipleMailItemSelected(MailItemInfo[] mailItemsInfo)
        {
            MultipleMailItemSelected = mailItemsInfo;
            // Validation is done by the base class with the array just stored.
            ValidateMultipleSelection();
        }

        protected override void MailItemChanged()
        {
            base.MailItemChanged();

            // A mail change drops any multiple selection and raises the change explicitly so
            // bindings refresh.
            MultipleMailItemSelected = null;

            RaisePropertyChanged(nameof(MultipleMailItemSelected));

            // No mail goes to the courtesy page; an existing mail goes to the filed page with that
            // mail; a new mail stays here and refreshes CanGoBackNavigation.
            if (MailItem == null)
            {
                NavigationService.For<ICourtesyViewModel>().Navigate(NavigationMode.New);
            }
            else if(!MailItem.IsNewMail)
                NavigationService.For<IFiledViewModel>().
                    WithParam(z => z.MailItem, MailItem).Navigate(NavigationMode.New);
            else
                RaisePropertyChanged(nameof(CanGoBackNavigation));
        }

        /// <summary>
        /// Keys of 3 or more characters search; an empty key reloads recent cases; 1 or 2
        /// characters keep the current list but still refresh the flags. An answer that comes
        /// back after the key has changed again is dropped.
        /// </summary>
        private async Task GetCaseWithFilter(string searchKey)
        {
            // The untrimmed key is kept to compare with _searchKey, which also holds the untrimmed
            // text. If the user typed again while waiting, the answer is dropped.
            var typedKey = searchKey;
            // The length is checked before trimming, so "  a" counts as three characters and is
            // sent as "a".
            if (searchKey.Length >= 3)
            {
                Serilog.Log.Verbose($"Entered in GetCaseWithFilter. searchKey = {searchKey}");
                searchKey = searchKey.Trim(' ');
                var found = await this.WaitAsync(() => _caseService.GetCasesOfficeAddin(searchKey, Token));
                if (typedKey != _searchKey)
                    return;
                Cases = found;
                isFirstTime = false;
                GetRecentCase = false;
                IsSearching = true;

            }
            else if (!isFirstTime && searchKey.Length < 1)
            {
                var recent = await this.WaitAsync(() => _caseService.GetCases(Token));
                if (typedKey != _searchKey)
                    return;
                Cases = recent;
                GetRecentCase = true;
                IsSearching = false;
            }

            // This also runs for keys of one or two characters, so the current list is judged
            // again.
            if (Cases != null)
            {
                if (Cases.Count() > 100)
                {
                    // More than 100 cases hides the list and clears both the searching and
                    // recent-case flags.
                    ListCases = false;
                    VisibilityCasesExceeded = true;
                    VisibilityCasesNotFound = false;
                    IsSearching = false;
                    GetRecentCase = false;
                }
                else
                {
                    if (!Cases.Any())
                    {
                        // An empty result shows the not-found message and clears both mode flags.
                        ListCases = false;
                        VisibilityCasesNotFound = true;
                        VisibilityCasesExceeded = false;
                        IsSearching = false;
                        GetRecentCase = false;
                    }
                    else
                    {
                        ListCases = true;
                        VisibilityCasesExceeded = false;
                        VisibilityCasesNotFound = false;
                    }
                }

            }
        }

        public bool CanGoBackNavigation
        {
            get { return _canGoBackNavigation; }
            set { SetProperty(ref _canGoBackNavigation, value); }
        }

        private void SetTimerInterrupts()
        {
            // The interval is set once, when the timer is built.
            if (timer == null)
            {
                timer = new DispatcherTimer();
                timer.Interval = TimeSpan.FromMilliseconds(1500);
                timer.Tick += OnTimerTick;
            }

            // Stop then Start restarts the countdown; e.g. keys at 0 s, 1.0 s and 1.8 s fire one
            // tick at 3.3 s.
            timer.Stop();
            timer.Start();
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            timer.Stop();
            // The handler is detached and the timer dropped, so the next keystroke builds a new
            // timer.
            timer.Tick -= OnTimerTick;
            timer = null;
            // The key is read when the tick fires, so it is the latest text typed.
            GetCaseWithFilter(_searchKey);
        }
    }
}
