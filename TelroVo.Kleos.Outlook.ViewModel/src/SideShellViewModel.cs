namespace TelroVo.Kleos.Outlook.ViewModel
{
    using Prism.Commands;
    using Prism.Mvvm;
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq.Expressions;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using TelroVo.Core.Outlook.Model;
    using TelroVo.Kleos.Outlook.Infrastractures;
    using TelroVo.Kleos.Outlook.Infrastructures.Services;
    using TelroVo.Kleos.Outlook.Infrastractures.ViewModels;
    using TelroVo.Kleos.Outlook.ViewModel.Events;
    using TelroVo.Kleos.Outlook.ViewModel.Events.NetworkStatus;
    using TelroVo.Kleos.Outlook.ViewModel.Helpers;
    using TelroVo.Kleos.Outlook.Infrastructures;

    /// <summary>
    /// Application Side Shell control logic and aggregation
    /// </summary>
    /// <remarks>
    /// Main application panel side where all visual elements are located
    /// All the classes room and logic are loaded in this place.
    /// </remarks>
    public class SideShellViewModel : BindableBase, ISideShellViewModel, IFrame, IViewModel, IUserInterfaceObserver, IDisposable
    {
        #region Private Attributes
        private IViewModel _content;
        private IMessageBroker _messageBroker;
        private bool _isBusy;
        private string _errorMessage;
        private string _stackTrace;
        private bool _isOnError;
        private bool _showDetails;
        private int _globalLoadingCount;
        private ILoginService _loginService;
        private ILocalizationService _localizationService;
        private IEnviromentViewModel _environmentViewModel;
        private IStatePersister _statePersister;
        private string _userName;
        private string _lawfirm;
        private int _userId;
        private bool _isSideShellMode;
        private bool _isSelectionCountry;
        private MailItemInfo _mailItemInfo;
        #endregion

        #region Initializing
        public INavigationService NavigationService { get; set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="SideShellViewModel"/> class.
        ///</summary>
        /// <param name="broker">a valid an initialized <see cref="IMessageBroker"/> instance.</param>
        /// <param name="culture">a valid an initialized <see cref="CultureInfo"/> instance.</param>
        /// <param name="navigationService">a valid an initialized <see cref="INavigationService"/> instance.</param>
        public SideShellViewModel(
            IMessageBroker broker,
            CultureInfo culture,
            INavigationService navigationService,
            ILocalizationService localizationService,
            IEnviromentViewModel enviromentViewModel,
            IStatePersister statePersister)
        {
            // Navigation is bound to this shell as its frame before anything else, so later
            // navigations can set Content here.
            navigationService.Initialize(this);
            this._messageBroker = broker;
            this._localizationService = localizationService;
            // The culture is applied before the language list is copied from the environment, and
            // before any localized property is read by the view.
            this._localizationService.Initialize(culture);
            this._environmentViewModel = enviromentViewModel;
            this._localizationService.Languages = this._environmentViewModel.Languages;
            _statePersister = statePersister;
            NavigationService = navigationService;
            // Discarding publishes an empty payload instead of clearing the fields directly, so
            // the same MessageEvent handler that sets the banner is the one that resets it.
            this.DiscardErrorCommand = new DelegateCommand(() => this._messageBroker.Publish<MessageEvent, MessageEVentPayload>(MessageEVentPayload.Empty));
            this.SeeDetailsCommand = new DelegateCommand(this.PrintStackTrace);
            // Static event subscription: the static source holds a reference to this instance for
            // as long as the handler stays attached.
            NetworkStatusInformation.AvailabilityChanged += NetworkStatusChange;
            this.SubscribeEvents();
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Handle action for ChangeCountry.
        /// </summary>
        private void DoChangeCountry()
        {
            // The country selector button is hidden before navigating to the country-selection
            // page.
            IsSelectionCountry = false;
            // New navigation mode; start navigation defaults to Refresh, while NavigateToViewModel
            // always uses Back.
            this.NavigationService.For<ISelectionCountryViewModel>()
                        .WithParam(x => x.MailItem, this._mailItemInfo)
                        .Navigate(NavigationMode.New);
        }
        /// <summary>
        /// Navigate to the start page
        /// </summary>
        public void NavigateToStart(NavigationMode mode = NavigationMode.Refresh)
        {
            // Passes the last mail item stored by NotifyMailItemChanged, which is null until that
            // has been called.
            this.NavigationService.For<IChoiceScenarioViewModel>()
                .WithParam(x => x.MailItem, this._mailItemInfo)
                .Navigate(mode);
        }
        /// <summary>
        /// Navigate to Courtesy page
        /// </summary>
        public void NavigateToCourtesyView()
        {
            this.NavigationService.For<ICourtesyViewModel>()
                .WithParam(x => x.MailItem, this._mailItemInfo)
                .Navigate(NavigationMode.New);
        }

        #region Network Status properties
        public bool VisibilityNetworkPanel => !NetworkStatusInformation.IsAvailable;
        public bool IsAvailableNetwork => NetworkStatusInformation.IsAvailable;
        #endregion

        private void PrintStackTrace()
        {
            // Shows the last stack trace that arrived with a non-auth message.
            MessageBox.Show(this.StackTrace);
        }

        private void SubscribeEvents()
        {
            // Busy flag is reference-counted across overlapping operations: the first true raises
            // IsBusy, and it only drops when the count returns to zero. Two operations starting
            // and one ending leaves the count at 1 and the indicator on.
            this._messageBroker.Subscribe<BusyEvent, bool>((e) =>
            {
                if (e)
                {
                    if (this._globalLoadingCount == 0)
                    {
                        this.IsBusy = true;
                    }

                    this._globalLoadingCount++;
                }
                else
                {
                    // Every false must pair with an earlier true; an unmatched false takes the
                    // count below zero, after which IsBusy stays false through the next true,
                    // since the first-start check only fires at exactly zero.
                    this._globalLoadingCount--;
                }

                // Checked after both branches so a count of zero always clears IsBusy, even when a
                // true/false pair arrives back to back.
                if (this._globalLoadingCount == 0)
                {
                    this.IsBusy = false;
                }
            });
            // Events raised elsewhere decide whether the change-country control is shown.
            this._messageBroker.Subscribe<ChoiceCountryEvent, ChoiceCountryEventArgs>(SetVisibilityCountry);
            this._messageBroker.Subscribe<MessageEvent, MessageEVentPayload>((e) =>
            {
                // An expired session overrides the payload message with a localized text, hides
                // details and clears user info, so IsLogged and IsNotLogged read from a reset
                // state afterwards and are raised again. StackTrace is left as it was.
                if (e.Status == Status.IsOnAuthError)
                {
                    this.IsOnError = true;
                    this.ShowDetails = false;
                    this.ErrorMessage = this._localizationService.LocalizedString("Resources/Kleos.Outlook.AddIn/SessionExpiredMessage/");
                    _environmentViewModel.ResetUserInfo();
                    this.RaisePropertyChanged(nameof(IsLogged));
                    this.RaisePropertyChanged(nameof(IsNotLogged));
                }
                else
                {
                    // Any non-Ok status shows the banner; details are offered only when there is a
                    // non-empty stack trace. An Ok payload, such as the one DiscardErrorCommand
                    // publishes, hides both.
                    this.ErrorMessage = e.Message;
                    this.IsOnError = e.Status != Status.Ok;
                    this.ShowDetails = e.Status != Status.Ok && !string.IsNullOrEmpty(e.StackTrace);
                    this.StackTrace = e.StackTrace;
                }
            });
        }

        /// <summary>
        /// Notify that the network availability changed
        /// </summary>
        private void NetworkStatusChange(bool isAvailable)
        {
            // Both network properties are computed from the shared status, so they have to be
            // raised by hand when availability changes.
            base.RaisePropertyChanged(nameof(VisibilityNetworkPanel));
            base.RaisePropertyChanged(nameof(IsAvailableNetwork));
        }

        /// <summary>
        /// Control Change Country is visible on the main treeview
        /// </summary>
        private void SetVisibilityCountry(ChoiceCountryEventArgs choiceCountryEventArgs)
        {
            IsSelectionCountry = choiceCountryEventArgs.Visibility;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Gets or sets the discard error command.
        /// </summary>
        /// <value>The discard error command.</value>
        public ICommand DiscardErrorCommand { get; set; }

        /// <summary>
        /// Gets or sets the see details command.
        /// </summary>
        /// <value>The see details command.</value>
        public ICommand SeeDetailsCommand { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is busy.
        /// </summary>
        /// <value>A value indicating whether this instance is busy.</value>
        public bool IsBusy
        {
            get { return _isBusy; }
            set { this.SetProperty(ref _isBusy, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is on error.
        /// </summary>
        /// <value>A value indicating whether this instance is on error.</value>
        public bool IsOnError
        {
            get { return _isOnError; }
            set { this.SetProperty(ref _isOnError, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is sideShellMode.
        /// </summary>
        /// <value>A value indicating whether this instance is sideShellMode.</value>
        public bool IsSideShellMode
        {
            get { return _isSideShellMode; }
            set { SetProperty(ref _isSideShellMode, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the error details are shown.
        /// </summary>
        /// <value>A value indicating whether the error details are shown.</value>
        public bool ShowDetails
        {
            get { return _showDetails; }
            set { this.SetProperty(ref _showDetails, value); }
        }

        /// <summary>
        /// Gets or sets the content.
        /// </summary>
        /// <value>The content.</value>
        public IViewModel Content
        {
            get { return _content; }
            set
            {
                this.SetProperty(ref _content, value);
            }
        }

        /// <summary>
        /// Text shown while signing in, as opposed to WaitMessage used for page loading.
        /// </summary>
        public string OperationWaitMessage => _localizationService.LocalizedString("Resources/Kleos.Outlook.AddIn/Login_SignInTo/");

        /// <summary>
        /// Gets the wait message.
        /// </summary>
        /// <value>The wait message.</value>
        public string WaitMessage => this._localizationService.LocalizedString("Resources/Kleos.Outlook.AddIn/Wait_LoadingPage/");

        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        /// <value>The error message.</value>
        public string ErrorMessage { get { return _errorMessage; } set { this.SetProperty(ref _errorMessage, value); } }

        /// <summary>
        /// Gets or sets the stack trace.
        /// </summary>
        /// <value>The stack trace.</value>
        public string StackTrace { get { return _stackTrace; } set { this.SetProperty(ref _stackTrace, value); } }

        /// <summary>
        /// Computed from the environment on every read; raised again when an expired session
        /// resets the user info.
        /// </summary>
        public bool IsLogged => _environmentViewModel.UserOpStatus != UserStatus.NotLogged;

        /// <summary>
        /// Gets the we are sorry message.
        /// </summary>
        public string WeAreSorryMessage => this._localizationService.LocalizedString("Resources/Kleos.Outlook.AddIn/Message_WeAreSorry/");

        /// <summary>
        /// Gets the see details message.
        /// </summary>
        /// <value>The see details message.</value>
        public string SeeDetailsMessage => this._localizationService.LocalizedString("Resources/Kleos.Outlook.AddIn/SeeDetailsException/");
        /// <summary>
        /// Gets the go on message.
        /// </summary>
        /// <value>The go on message.</value>
        public string GoOnMessage => this._localizationService.LocalizedString("Resources/Kleos.Outlook.AddIn/GoOnException/");

        public string ContentButtonChange => this._localizationService.LocalizedString("Resources/Kleos.Outlook.AddIn/Change_Country/");
        public bool IsNotLogged => _environmentViewModel.UserOpStatus == UserStatus.NotLogged;
        /// <summary>
        /// Determine if is visible the country choicer
        /// </summary>
        public bool IsSelectionCountry {
            get { return _isSelectionCountry; }
            set { SetProperty(ref _isSelectionCountry, value); }
        }

        public string UserName
        {
            get { return _userName; }
            set { SetProperty(ref _userName, value); }
        }

        public string Lawfirm
        {
            get { return _lawfirm; }
            set { SetProperty(ref _lawfirm, value); }
        }

        public int UserId
        {
            get { return _userId; }
            set { SetProperty(ref _userId, value); }
        }

        public MailItemInfo MailItem { get; set; }

        /// <summary>
        /// The shell is the root frame, so back navigation is never offered from it.
        /// </summary>
        public bool CanGoBack => false;

        public ICommand GoBackCommand => null;

        public Action<bool> Action { get; set; }
        public bool IsDetachedWindow { get; set; } = true;
        public object Dispatcher { get; set; }

        #region Notification Message section
        public void NotifyMailItemChanged(MailItemInfo mailInfo)
        {
            // The mail item is stored before the event is published, so navigations started by
            // subscribers already carry the new item.
            this._mailItemInfo = mailInfo;
            this._messageBroker.Publish<MailItemChangedEvent, MailItemInfo>(mailInfo);
        }
        public void NotifyMultipleMailItemSelected(MailItemInfo[] mailItemsInfo)
        {
            // The selection is passed on as is; unlike a single item, it is not stored, and later
            // navigations still use the last single mail item.
            this._messageBroker.Publish<MultipleMailItemSelectedEvent, MailItemInfo[]>(mailItemsInfo);
        }
        #endregion
        #region Navigates

        public void NavigateToViewModel<T>(MailItemInfo mailItemInfo) where T : IViewModel
        {
            this.NavigationService.For<T>()
                        .WithParam(x => x.MailItem, mailItemInfo)
                        .Navigate(NavigationMode.Back);
        }

        #endregion
        public Task OnLoaded()
        {
            return Task.CompletedTask;
        }
        public Task OnUnloaded()
        {
            return Task.CompletedTask;
        }
        public Task OnDataLoaded()
        {
            return Task.CompletedTask;
        }
        #endregion

        public void Dispose()
        {
            NetworkStatusInformation.AvailabilityChanged -= NetworkStatusChange;
        }

        /// <summary>
        /// Command for log out
        /// </summary>
        public DelegateCommand LogoutCommand { get; private set; }
    }
}
