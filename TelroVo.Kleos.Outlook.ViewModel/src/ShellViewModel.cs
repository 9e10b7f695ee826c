/*
 * ShellViewModel is the outer frame of the add-in's UI. It holds the current content view model,
 * relays mail selection to the message broker, and exposes busy, error, network, user and country
 * state for binding. The constructor hands itself to the navigation service, subscribes to broker
 * events, network availability and the environment view model's PropertyChanged, then reads the
 * persisted login state and its stored token to fill in user name, law firm and culture. Changes
 * to the environment's UserOpStatus either refresh the user info or navigate back to the start
 * view. The busy flag is reference-counted over BusyEvent messages, and Dispose detaches the
 * network and environment handlers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Security.Claims;
using System.IdentityModel.Tokens.Jwt;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Mvvm;
using Serilog;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Commons;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.Exception;
using TelroVo.Kleos.Outlook.Infrastractures.ViewModels;
using TelroVo.Kleos.Outlook.Infrastructures;
using TelroVo.Kleos.Outlook.Infrastructures.Services;
using TelroVo.Kleos.Outlook.ViewModel.Events;
using TelroVo.Kleos.Outlook.ViewModel.Events.NetworkStatus;
using TelroVo.Kleos.Outlook.ViewModel.Helpers;
using TelroVo.Kleos.Outlook.ViewModel.Utility;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// Passed to INavigationService.Initialize as the frame, with Content as the bindable slot for
    /// the view model currently shown.
    /// </summary>
    public class ShellViewModel : BindableBase, IShellViewModel, IFrame, IDisposable
    {
        #region Private properties 

        private IViewModel _content;
        private IMessageBroker _messageBroker;
        private bool _isBusy;
        private string _errorMessage;
        private string _stackTrace;
        private bool _isOnError;
        private bool _showDetails;
        /// <summary>
        /// Number of BusyEvent(true) messages not yet matched by a BusyEvent(false). IsBusy stays
        /// true while this is above zero.
        /// </summary>
        private int _globalLoadingCount;
        /// <summary>
        /// The last UserOpStatus seen by EnviromentViewModel_PropertyChanged. It starts as
        /// NotLogged, so the first change to any other status triggers RefreshStatus.
        /// </summary>
        private UserStatus _userStatus = UserStatus.NotLogged;
        private ILoginService _loginService;
        private INavigationService _navigationService;
        private ILocalizationService _localizationService;
        private IEnviromentViewModel _environmentViewModel;
        private IStatePersister _statePersister;
        private ICasesService _caseService;
        private IOptionService _optionService;
        private ISettingsService _settingsService;
        private string _countrySelected;

        /// <summary>
        /// The current single selection, passed as the MailItem parameter to every navigation
        /// target.
        /// </summary>
        private MailItemInfo _mailItemInfo;
        /// <summary>
        /// Non-null only while a multiple selection is current. NetworkStatusChange uses it to
        /// choose which event to publish again.
        /// </summary>
        private MailItemInfo[] _mailItemsInfo;

        private string _countryCode;
        private string _userName;
        private string _lawfirm;
        private int _userId;
        private bool _seeTutorialEnabled;
        private bool _isSideShellMode;
        private ITokenDataStore _tokenDataStore;

        public bool SeeTutorialEnabled
        {
            get { return _seeTutorialEnabled; }
            set { SetProperty(ref _seeTutorialEnabled, value); }
        }

        public bool IsSideShellMode
        {
            get { return _isSideShellMode; }
            set { SetProperty(ref _isSideShellMode, value); }
        }

        public DelegateCommand SeeTutorialCommand
        {
            get;
            private set;
        }
        public DelegateCommand LogoutCommand
        {
            get;
            private set;
        }

        public DelegateCommand ChangeCountryCommand
        {
            get;
            private set;
        }
        #endregion

        /// <summary>
        /// Order matters. The navigation service gets this frame first, localization is initialized
        /// with the culture before its Languages list is replaced, and SubscribeEvents attaches the
        /// environment handler before GetUserInfo runs, so any PropertyChanged that call raises
        /// synchronously is handled. SetUserInfo then reads the persisted login.
        /// </summary>
        public ShellViewModel(IMessageBroker broker, CultureInfo culture,
                              INavigationService navigationService,
                              ILocalizationService localizationService,
                              IEnviromentViewModel enviromentViewModel,
                              IStatePersister statePersister,
                              ILoginService loginService, ITokenDataStore tokenDataStore)
        {
            _tokenDataStore = tokenDataStore;
            navigationService.Initialize(this);
            _messageBroker = broker;
            _localizationService = localizationService;
            _localizationService.Initialize(culture);
            _environmentViewModel = enviromentViewModel;

            _localizationService.Languages = _environmentViewModel.Languages;

            _statePersister = statePersister;
            _loginService = loginService;
            _navigationService = navigationService;
            SeeTutorialEnabled = true;
            // Publishes an empty payload that the MessageEvent handler in SubscribeEvents applies
            // through its default branch, so the error panel state then comes from that payload's
            // status, message and stack trace.
            DiscardErrorCommand = new DelegateCommand(() =>
            {
                _messageBroker.Publish<MessageEvent, MessageEVentPayload>(MessageEVentPayload.Empty);
            });

            // AvailabilityChanged is static, so this handler keeps the instance reachable until
            // Dispose removes it.
            NetworkStatusInformation.AvailabilityChanged += NetworkStatusChange;

            SeeDetailsCommand = new DelegateCommand(PrintStackTrace);

            // DoLogout catches exceptions thrown by LogOff, so none escape from this
            // fire-and-forget lambda.
            LogoutCommand = new DelegateCommand(async () => { await DoLogout(); });

            SeeTutorialCommand = new DelegateCommand(DoSeeTutorial);

            ChangeCountryCommand = new DelegateCommand(DoChangeCountry);

            SubscribeEvents();

            _environmentViewModel.GetUserInfo();

            SetUserInfo();

            // The country selector starts visible only when no user is logged in.
            IsSelectionCountry = IsNotLogged;

            IsSideShellMode = true;
        }

        private void DoSeeTutorial()
        {
            _navigationService.For<ITutorialViewModel>()
                   .WithParam(x => x.MailItem, _mailItemInfo)
                   .Navigate();
        }

        /// <summary>
        /// Hides the country selector before navigating; SetVisibilityCountry can make it visible
        /// again when a ChoiceCountryEvent arrives.
        /// </summary>
        private void DoChangeCountry()
        {
            IsSelectionCountry = false;
            _navigationService.For<ISelectionCountryViewModel>()
                       .WithParam(x => x.MailItem, _mailItemInfo)
                       .Navigate();
        }

        /// <summary>
        /// RefreshStatus calls this with ClearHistory whenever the user is no longer Logged.
        /// </summary>
        public void NavigateToStart(NavigationMode mode = NavigationMode.ClearHistory)
        {
            _navigationService.For<IChoiceScenarioViewModel>()
                              .WithParam(x => x.MailItem, _mailItemInfo)
                              .Navigate(mode);
        }

        /// <summary>
        /// The Status parameter is passed only when a value is given; otherwise only the mail item
        /// is sent.
        /// </summary>
        public void NavigateToCourtesyView(CourtesyStatus? status = null)
        {
            if (status.HasValue)
            {
                _navigationService.For<ICourtesyViewModel>()
                                  .WithParam(x => x.MailItem, _mailItemInfo)
                                  .WithParam(x => x.Status, status.Value)
                                  .Navigate();
            }
            else
            {
                _navigationService.For<ICourtesyViewModel>()
                                  .WithParam(x => x.MailItem, _mailItemInfo)
                                  .Navigate();
            }
        }

        /// <summary>
        /// Loads the persisted login under the key "ILoginViewModel". When auto-login is off, the
        /// token stored under "UserName@Site" (for example "user@site1") is deleted, so the next
        /// sign-in must ask for credentials. A null state does nothing.
        /// </summary>
        public void CheckToken()
        {
            try
            {
                LoginPersisterState state = _statePersister.Load<LoginPersisterState>("ILoginViewModel");
                if (state != null)
                {
                    if (!state.AutoLogin)
                    {
                        _tokenDataStore.Delete(state.User.UserName + "@" + state.User.Site);
                    }
                }
            }
            catch (SecurityPersisterException e)
            {
                // Only SecurityPersisterException is handled here. It turns on the error panel
                // with a localized message, and any other exception propagates to the caller.
                Log.Error("Error on state persister", e);
                IsOnError = true;
                ErrorMessage = _localizationService.LocalizedString("Resources/Kleos.Outlook.AddIn/Shell_TokenError/", "There was an error during recovery or saving of data user. Please do login again.");
            }
        }

        /// <summary>
        /// Reads the persisted sign-in again and shows its user.
        /// </summary>
        public void NotifyAccountChanged()
        {
            _environmentViewModel.GetUserInfo();
            SetUserInfo();
        }

        /// <summary>
        /// Handles only three environment properties: UserOpStatus, Languages and CountryCode.
        /// </summary>
        void EnviromentViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("UserOpStatus"))
            {
                RaisePropertyChanged("IsLogged");
                RaisePropertyChanged("IsNotLogged");
                IsSelectionCountry = IsNotLogged;
                // RefreshStatus runs when the status differs from the last one seen, and also on
                // every NotLogged notification even if unchanged, so a repeated NotLogged
                // navigates to the start view again.
                if (_environmentViewModel.UserOpStatus == UserStatus.NotLogged || (!_userStatus.Equals(_environmentViewModel.UserOpStatus)))
                {
                    _userStatus = _environmentViewModel.UserOpStatus;
                    RefreshStatus();
                }
            }

            if (e.PropertyName.Equals("Languages"))
            {
                // A null list is ignored, so the localization service keeps its previous
                // languages.
                if (_environmentViewModel.Languages != null)
                {
                    this._localizationService.Languages = _environmentViewModel.Languages;
                }
            }

            if (e.PropertyName.Equals("CountryCode"))
            {
                // An empty or null code is ignored and the current country stays shown.
                if (!String.IsNullOrEmpty(_environmentViewModel.CountryCode))
                {
                    CountryCode = _environmentViewModel.CountryCode;
                    CountrySelected = CountryCodeHelper.GetLocalizedValue(_localizationService, _environmentViewModel.CountryCode);
                }
            }
        }

        /// <summary>
        /// Sets IsBusy directly, bypassing the BusyEvent counter. The finally block resets user
        /// info, clears busy and invalidates the cache whether LogOff succeeds, fails or is
        /// cancelled.
        /// </summary>
        private async Task DoLogout()
        {
            try
            {
                IsBusy = true;
                await _loginService.LogOff(_environmentViewModel.GetCancellationToken());
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error on logout");
            }
            finally
            {
                _environmentViewModel.ResetUserInfo();
                IsBusy = false;

                // The cache is invalidated only when the login service also implements
                // ICacheAbleService.
                ICacheAbleService cacheAccessor = _loginService as ICacheAbleService;
                if (cacheAccessor != null)
                {
                    cacheAccessor.Invalidate();
                }
            }
        }

        /// <summary>
        /// Both panel properties are computed from NetworkStatusInformation, so bindings must be
        /// told to re-read them. When the network returns, the held selection is published again:
        /// the multiple selection if one is held, else the single item.
        /// </summary>
        private void NetworkStatusChange(Boolean isAvailable)
        {
            RaisePropertyChanged("VisibilityNetworkPanel");
            RaisePropertyChanged("IsAvailableNetwork");

            if (isAvailable)
            {
                if (_mailItemsInfo != null)
                {
                    _messageBroker.Publish<MultipleMailItemSelectedEvent, MailItemInfo[]>(_mailItemsInfo);
                }
                else
                {
                    _messageBroker.Publish<MailItemChangedEvent, MailItemInfo>(_mailItemInfo);
                }
            }
        }

        /// <summary>
        /// Any status other than Logged, not only NotLogged, sends the UI back to the start view
        /// with history cleared.
        /// </summary>
        private void RefreshStatus()
        {
            if (_environmentViewModel.UserOpStatus == UserStatus.Logged)
            {
                SetUserInfo();
            }
            else
            {
                NavigateToStart(NavigationMode.ClearHistory);
            }
        }

        public ICommand DiscardErrorCommand
        {
            get;
            set;
        }
        public ICommand SeeDetailsCommand
        {
            get;
            set;
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                SetProperty(ref _isBusy, value);
            }
        }

        /// <summary>
        /// No backing field. Views learn of changes only through the RaisePropertyChanged calls in
        /// NetworkStatusChange and the IsNotConnected branch of the MessageEvent handler.
        /// </summary>
        public bool VisibilityNetworkPanel
        {
            get
            {
                return !NetworkStatusInformation.IsAvailable;
            }
        }

        public bool IsAvailableNetwork
        {
            get
            {
                return NetworkStatusInformation.IsAvailable;
            }
        }

        public bool IsOnError
        {
            get { return _isOnError; }
            set
            {
                SetProperty(ref _isOnError, value);
            }
        }

        public bool ShowDetails
        {
            get
            {
                return _showDetails;
            }
            set
            {
                SetProperty(ref _showDetails, value);
            }
        }

        public IViewModel Content
        {
            get { return _content; }
            set
            {
                SetProperty(ref _content, value);
            }
        }

        public Dictionary<String, String> Resources
        {
            get
            {
                return _localizationService.Resources;
            }
        }

        /// <summary>
        /// Localized strings are looked up on every read, with the second argument as fallback.
        /// UpdateLocalization raises change notifications for them after a culture switch.
        /// </summary>
        public string OperationWaitMessage
        {
            get { return _localizationService.LocalizedString("Resources/Kleos.Outlook.AddIn/Login_SignInTo/", "Sign in to "); }
        }

        public string WaitMessage
        {
            get { return _localizationService.LocalizedString("Resources/Kleos.Outlook.AddIn/Wait_LoadingPage/", "Just a moment..."); }
        }

        public string Logout
        {
            get { return _localizationService.LocalizedString("Resources/Kleos.Outlook.AddIn/Key_Logout/", "Logout"); }
        }

        public string SeeTutorial
        {
            get { return _localizationService.LocalizedString("Resources/Kleos.Outlook.AddIn/SeeTutorial/", "See tutorial"); }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { SetProperty(ref _errorMessage, value); }
        }

        public String StackTrace
        {
            get { return _stackTrace; }
            set { SetProperty(ref _stackTrace, value); }
        }

        public Boolean IsLogged
        {
            get
            {
                // Any status other than NotLogged counts as logged; IsNotLogged below is its exact
                // negation.
                return _environmentViewModel.UserOpStatus == UserStatus.NotLogged ? false : true;
            }
        }

        public String WeAreSorryMessage
        {
            get
            {
                return _localizationService.LocalizedString("Resources/Kleos.Outlook.AddIn/Message_WeareSorry/", "We're sorry");
            }
        }
        public String SeeDetailsMessage
        {
            get
            {
                return _localizationService.LocalizedString("Resources/Kleos.Outlook.AddIn/SeeDetailsException/", "See Details");
            }
        }
        public String GoOnMessage
        {
            get
            {
                return _localizationService.LocalizedString("Resources/Kleos.Outlook.AddIn/GoOnException/", "Go on");
            }
        }

        public String ContentButtonChange
        {
            get
            {
                return _localizationService.LocalizedString("Resources/Kleos.Outlook.AddIn/Change_Button/", "Change");
            }
        }

        public String NoConnectionKey
        {
            get
            {
                return _localizationService.LocalizedString("Resources/Kleos.Outlook.AddIn/NoConnectionKey/", "Internet connection not available");
            }
        }

        public Boolean IsNotLogged
        {
            get
            {
                return _environmentViewModel.UserOpStatus != UserStatus.NotLogged ? false : true;
            }
        }

        private bool _isSelectionCountry;
        public bool IsSelectionCountry
        {
            get { return _isSelectionCountry; }
            set
            {
                SetProperty(ref _isSelectionCountry, value);
            }
        }

        public string UserName
        {
            get { return _userName; }
            set
            {
                SetProperty(ref _userName, value);
            }
        }

        public String Lawfirm
        {
            get { return _lawfirm; }
            set
            {
                SetProperty(ref _lawfirm, value);
            }
        }

        public int UserId
        {
            get { return _userId; }
            set
            {
                SetProperty(ref _userId, value);
            }
        }

        public String CountrySelected
        {
            // The getter recomputes the label from CountryCode whenever CountryCode is non-null,
            // so a value given to the setter shows only while CountryCode is null. This is also
            // why raising "CountrySelected" after a culture change picks up the new language.
            get { if (CountryCode != null) _countrySelected = CountryCodeHelper.GetLocalizedValue(_localizationService, CountryCode); return _countrySelected; }
            set
            {
                SetProperty(ref _countrySelected, value);
            }
        }
        public String CountryCode { get { return _countryCode; } set { SetProperty(ref _countryCode, value); } }

        public ISettingsService SettingService
        {
            get
            {
                return _settingsService;
            }
        }

        ILocalizationService IShellViewModel.LocalizationService => _localizationService;

        /// <summary>
        /// Stores the settings service and restores a persisted "CountryCode" setting. A null or
        /// empty setting leaves the current country unchanged.
        /// </summary>
        public void SetServiceSettings(ISettingsService settingService)
        {
            _settingsService = settingService;
            string countryCode = (string)SettingService.GetSettings("CountryCode");
            if (!string.IsNullOrEmpty(countryCode))
            {
                CountrySelected = CountryCodeHelper.GetLocalizedValue(_localizationService, countryCode);
                Log.Verbose("La stringa è " + CountrySelected);
                CountryCode = countryCode;
            }
        }

        public void NotifyMailItemChanged(MailItemInfo mailInfo)
        {
            // A single selection replaces any multiple selection held, so reconnecting re-sends
            // this item.
            _mailItemInfo = mailInfo;
            this._mailItemsInfo = null;

            if (IsAvailableNetwork)
            {
                _messageBroker.Publish<MailItemChangedEvent, MailItemInfo>(mailInfo);
            }
        }

        public void NotifyMultipleMailItemSelected(MailItemInfo[] mailItemsInfo)
        {
            // Kept as the current selection, as a single item is; NetworkStatusChange publishes
            // it again once the network returns.
            this._mailItemsInfo = mailItemsInfo;

            if (IsAvailableNetwork)
            {
                _messageBroker.Publish<MultipleMailItemSelectedEvent, MailItemInfo[]>(mailItemsInfo);
            }
        }

        /// <summary>
        /// Goes through the broker rather than setting IsBusy, so the counter in SubscribeEvents
        /// applies. Every true sent must be matched by a false for the indicator to clear.
        /// </summary>
        public void SetIsBusy(Boolean visibility)
        {
            _messageBroker.Publish<BusyEvent, bool>(visibility);
        }

        private void SubscribeEvents()
        {
            // Example: true, true, false gives counts 1, 2, 1 and IsBusy stays true; a further
            // false gives 0 and IsBusy turns false. A false at 0 is ignored, so the count never
            // goes negative.
            _messageBroker.Subscribe<BusyEvent, bool>((e) =>
            {
                if (e)
                {
                    if (_globalLoadingCount == 0) { IsBusy = true; }
                    _globalLoadingCount++;
                }
                else
                {
                    if (_globalLoadingCount > 0)
                    {
                        _globalLoadingCount--;
                    }
                }

                if (_globalLoadingCount == 0)
                {
                    IsBusy = false;
                }
            }
                );

            _messageBroker.Subscribe<SeeTutorialEvent, SeeTutorialEventArgs>((e) => SeeTutorialEnabled = e.Enabled);

            _messageBroker.Subscribe<ChoiceCountryEvent, ChoiceCountryEventArgs>((e) => SetVisibilityCountry(e));

            _messageBroker.Subscribe<MessageEvent, MessageEVentPayload>((e) =>
            {
                // IsNotConnected refreshes the network panel. IsOnAuthError shows the
                // session-expired message without details and resets user info. Every other status
                // copies the payload: IsOnError is true unless the status is Ok, and details show
                // only for a non-Ok status with a non-empty stack trace.
                switch (e.Status)
                {
                    case Status.IsNotConnected:
                            NetworkStatusInformation.SignalAvailabilityChange();
                            RaisePropertyChanged("VisibilityNetworkPanel");
                            RaisePropertyChanged("IsAvailableNetwork");
                        break;
                    case Status.IsOnAuthError:
                        IsOnError = true;
                        ShowDetails = false;
                        ErrorMessage = _localizationService.LocalizedString("Resources/Kleos.Outlook.AddIn/SessionExpiredMessage/", "The connection with the server has been lost due to a long period of inactivity or because another person used your username. Please try to login to reconnect to the server.");
                        _environmentViewModel.ResetUserInfo();
                        break;
                    default:
                        ErrorMessage = e.Message;
                        IsOnError = e.Status == Status.Ok ? false : true;
                        ShowDetails = (e.Status == Status.Ok || string.IsNullOrEmpty(e.StackTrace)) ? false : true;
                        StackTrace = e.StackTrace;
                        break;
                }
            });

            // The handler is attached only when the environment view model implements
            // INotifyPropertyChanged; Dispose detaches it under the same check.
            if (_environmentViewModel is INotifyPropertyChanged)
            { ((INotifyPropertyChanged)_environmentViewModel).PropertyChanged += EnviromentViewModel_PropertyChanged; }
        }

        /// <summary>
        /// Visibility is always applied. The country changes only for a non-empty code, which is
        /// also pushed to the environment view model.
        /// </summary>
        private void SetVisibilityCountry(ChoiceCountryEventArgs choiceCountryEventArgs)
        {
            IsSelectionCountry = choiceCountryEventArgs.Visibility;

            if (!String.IsNullOrEmpty(choiceCountryEventArgs.CountryCode))
            {
                CountryCode = choiceCountryEventArgs.CountryCode;
                CountrySelected = CountryCodeHelper.GetLocalizedValue(_localizationService, choiceCountryEventArgs.CountryCode);
                _environmentViewModel.SetCountryCode(choiceCountryEventArgs.CountryCode);
            }
        }

        /// <summary>
        /// Bound to SeeDetailsCommand; shows the stack trace from the last MessageEvent payload.
        /// </summary>
        private void PrintStackTrace()
        {
            MessageBox.Show(StackTrace);
        }

        /// <summary>
        /// When a token is stored under "UserName@Site", its access_token is read as a JWT and its
        /// claims fill in user name, law firm, culture, user id and site code. Without a token, the
        /// persisted user name and site are shown as they are.
        /// </summary>
        private void SetUserInfo()
        {
            try
            {
                LoginPersisterState state = _statePersister.Load<LoginPersisterState>("ILoginViewModel");
                if (state != null)
                {
                    TokenInfoResult tokenInfo = _tokenDataStore.GetToken<TokenInfoResult>(state.User.UserName + "@" + state.User.Site);
                    if (tokenInfo != null)
                    {
                        string jsonToken = tokenInfo.access_token;
                        JwtSecurityTokenHandler handler = new JwtSecurityTokenHandler();
                        JwtSecurityToken securityToken = handler.ReadToken(jsonToken) as JwtSecurityToken;

                        // First name plus a space, then last name, in claim order: first "X" and
                        // last "Y" give "X Y". An empty first name adds nothing, leaving only the
                        // last name.
                        StringBuilder fullName = new StringBuilder();

                        foreach (Claim claim in securityToken.Claims)
                        {
                            switch (claim.Type)
                            {
                                case "ide_np_first_name":
                                    fullName.Append(string.IsNullOrEmpty(claim.Value) ? string.Empty : claim.Value + " ");
                                    break;
                                case "ide_np_last_name":
                                    fullName.Append(claim.Value);
                                    break;
                                case ClaimTypes.Name:
                                    // The text after the last '@' becomes Lawfirm: "user@site1"
                                    // gives "site1", and a value without '@' is used whole.
                                    String[] nameParts = claim.Value.Split('@');
                                    Lawfirm = nameParts[nameParts.Length - 1];
                                    break;
                                case "lng_Culture":
                                case "uiCulture":
                                    // Either culture claim re-initializes localization with a
                                    // specific culture and raises change notifications for all
                                    // localized labels.
                                    _localizationService.Initialize(CultureInfo.CreateSpecificCulture(claim.Value));
                                    UpdateLocalization();
                                    break;
                                case "ide_ID":
                                    int userIDValue = 0;
                                    // A non-numeric value leaves state.UserId unchanged. The view
                                    // model's own UserId property is not set here.
                                    bool valueConverted = int.TryParse(claim.Value.ToString(), out userIDValue);
                                    if (valueConverted)
                                    {
                                        state.UserId = userIDValue;
                                    }
                                    break;
                                case ClaimTypes.Email:
                                    String[] emailParts = claim.Value.Split('@');
                                    // The e-mail domain after the last '@' is stored as the site
                                    // code in the persisted state.
                                    state.SiteCode = emailParts[emailParts.Length - 1];
                                    break;
                            }
                            // Reassigned after every claim, so it holds the complete name only
                            // once the loop ends.
                            UserName = fullName.ToString();
                        }
                        // Saving lets later loads of "ILoginViewModel" see the UserId and SiteCode
                        // taken from the token.
                        _statePersister.save<LoginPersisterState>(state, "ILoginViewModel");
                    }
                    else
                    {
                        UserName = state.User.UserName;
                        Lawfirm = state.User.Site;
                    }
                }
            }
            catch (SecurityPersisterException e)
            {
                // Handled the same way as in CheckToken: log it, show the error panel and ask the
                // user to log in again.
                Log.Error("Error on state persister", e);
                IsOnError = true;
                ErrorMessage = _localizationService.LocalizedString("Resources/Kleos.Outlook.AddIn/Shell_TokenError/", "There was an error during recovery or saving of data user. Please do login again.");
            }
        }

        /// <summary>
        /// Lists every culture-dependent string property so bindings re-read it after the culture
        /// changes. A new localized property must be added here to follow culture switches.
        /// </summary>
        void UpdateLocalization()
        {
            RaisePropertyChanged("WeAreSorryMessage");
            RaisePropertyChanged("SeeDetailsMessage");
            RaisePropertyChanged("GoOnMessage");
            RaisePropertyChanged("ContentButtonChange");
            RaisePropertyChanged("OperationWaitMessage");
            RaisePropertyChanged("WaitMessage");
            RaisePropertyChanged("CountrySelected");
            RaisePropertyChanged("NoConnectionKey");
            RaisePropertyChanged("Logout");
            RaisePropertyChanged("SeeTutorial");
        }

        /// <summary>
        /// Detaches the environment handler added in SubscribeEvents and the network handler
        /// added in the constructor.
        /// </summary>
        public void Dispose()
        {
            NetworkStatusInformation.AvailabilityChanged -= NetworkStatusChange;
            if (_environmentViewModel is INotifyPropertyChanged)
            { ((INotifyPropertyChanged)_environmentViewModel).PropertyChanged -= EnviromentViewModel_PropertyChanged; }
        }
       
    }
}
