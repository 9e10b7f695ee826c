/*
 * Drives the add-in's login page: it holds the username, law firm and password the view binds to,
 * and its command sends a web login through the login service. A successful result is normalised,
 * the last dot-separated part of its site is stored as the country code, the upload limit is kept,
 * and the user is handed to the shared environment view model before languages are fetched. While
 * the page is loaded it listens to that environment view model and moves to the scenario choice
 * once the user status leaves NotLogged. A failure ends as an inline error message, a generic
 * error event, or navigation to the old-version page.
 */
using Prism.Commands;
using Serilog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.Exception;
using TelroVo.Kleos.Outlook.Infrastructures.Services;
using TelroVo.Kleos.Outlook.Infrastractures.ViewModels;
using TelroVo.Kleos.Outlook.Infrastructures;
using TelroVo.Kleos.Outlook.ViewModel.Events;
using TelroVo.Kleos.Outlook.ViewModel.Helpers;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    public class LoginViewModel : PageViewModelBase, ILoginViewModel
    {
        private readonly IStatePersister _statePersister;
        private readonly IEnviromentViewModel _environmentViewModel;
        private readonly ISettingsService _settingsService;

        private readonly ILoginService _loginService;

        private string _username;
        private string _lawfirm;
        private string _password;
        private string _errorMessage;
        private bool _isLoginError;
        private bool _isCheck;
        /// <summary>
        /// Country code from the last login result's site; it stays null until a result with a site
        /// arrives, and HandleException builds the token key from it.
        /// </summary>
        private string countryCode;

        public LoginViewModel(
            IMessageBroker broker, IEnviromentViewModel enviromentViewModel, ISettingsService settingsService,
            IStatePersister statePersister,
            ILoginService loginService,
            INavigationService navigationService,
            ILocalizationService localizationService,
            ITokenDataStore tokenDataStore)
            : base(broker, localizationService, navigationService, enviromentViewModel, null)
        {
            _statePersister = statePersister;

            _tokenDataStore = tokenDataStore;
            _loginService = loginService;
            _settingsService = settingsService;
            _environmentViewModel = enviromentViewModel;
            // DoLogin catches errors inside its own try block, so the async lambda the command
            // runs does not pass them on.
            LoginCommand = new DelegateCommand(async () => await DoLogin());

            // Must run after LoginCommand is assigned, because the Username, Lawfirm and IsCheck
            // setters call LoginCommand.RaiseCanExecuteChanged and would throw on a null command.
            LoadUserInfo();

        }

        private void EnviromentViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Re-raises every change of the environment view model under the same property name on
            // this view model. Any UserOpStatus other than NotLogged counts as logged in, and the
            // current MailItem goes along to the next page.
            OnPropertyChanged(e);
            if (e.PropertyName.Equals(nameof(_environmentViewModel.UserOpStatus)) && _environmentViewModel.UserOpStatus != UserStatus.NotLogged)
            {
                this.NavigationService.For<IChoiceScenarioViewModel>()
                     .WithParam(x => x.MailItem, this.MailItem)
                     .Navigate();
            }
        }
        private readonly ITokenDataStore _tokenDataStore;

        /// <summary>
        /// Each credential setter tells LoginCommand to re-check whether it can run.
        /// </summary>
        public string Username { get => _username; set { SetProperty<string>(ref _username, value); LoginCommand.RaiseCanExecuteChanged(); } }

        public string Lawfirm { get => _lawfirm; set { SetProperty<string>(ref _lawfirm, value); LoginCommand.RaiseCanExecuteChanged(); } }

        public string Password { get => _password; set { SetProperty<string>(ref _password, value); LoginCommand.RaiseCanExecuteChanged(); } }

        public DelegateCommand LoginCommand { get; private set; }

        private bool CanDoLogin()
        {
            if (!string.IsNullOrEmpty(Username) && !string.IsNullOrEmpty(Lawfirm) && !string.IsNullOrEmpty(Password))
                return true;
            else
                return false;
        }

        private void SaveContext(WkContext context)
        {
            var state = new LoginPersisterState()
            {
                AutoLogin = IsCheck,
                User = context,
            };
            _statePersister.save(state, nameof(ILoginViewModel));

        }

        private async Task DoLogin()
        {
            try
            {
                // The busy flag is cleared in the finally block, so it is reset after a failure as
                // well as after success.
                MessageBroker.Publish<BusyEvent, bool>(true);
                _environmentViewModel.RefreshCancellationToken();

                var result = await WaitAsync(() => _loginService.LoginWeb(IsCheck, Token));
                // A null result means the credentials were rejected; thrown errors go to the catch
                // block instead.
                if (result != null)
                {
                    // Normalises names, e.g. " Ann.Rossi " becomes "ann.rossi"; a null value stays
                    // null.
                    result.UserName = result.UserName?.Trim().ToLower();
                    result.Site = result.Site?.Trim().ToLower();
                    string[] splitSite = result.Site?.Split('.');
                    if (splitSite != null)
                    {
                        // Takes the part after the last dot, so the site "portal.example.it" gives
                        // "it"; a site without dots gives the whole site.
                        countryCode = splitSite[splitSite.Length - 1];
                        _settingsService.SaveSettings(countryCode, "CountryCode");
                        // For choice country control
                        MessageBroker.Publish<ChoiceCountryEvent, ChoiceCountryEventArgs>(new ChoiceCountryEventArgs() { Visibility = false, CountryCode = countryCode });
                    }
                    SaveMaxStreamedLength(result);
                    // The profile properties are dropped only after SaveMaxStreamedLength has read
                    // them. Moving this line above that call would keep the upload limit from ever
                    // being stored.
                    result.ProfileProperties = null;
                    _environmentViewModel.SetUserInfo(new LoginPersisterState()
                    {
                        AutoLogin = IsCheck,
                        User = result,
                        HasAuthorizionForDocuments = false,
                    });

                    // Runs only on success, so a failed attempt leaves the remembered user
                    // unchanged.
                    SetLastUser();
                    IsLoginError = false;
                    // Runs after SetUserInfo; if it throws, the catch block reports a generic
                    // error although the user info is already stored.
                    await GetLanguageConfiguration();
                    Log.Verbose("Login completed with success for user " + Username + " lawfirm " + Lawfirm);
                }
                else
                {
                    Log.Verbose("Login completed with error");
                    ErrorMessage = LocalizationService.LocalizedString("Resources/Kleos.Outlook.AddIn/Login_WrongUsernameOrPassword/","Login failed. Credentials are not correct.");
                    IsLoginError = true;
                }

            }
            catch (Exception ex)
            {
                Log.Error(ex, "Login request error for user " + Username + " lawfirm " + Lawfirm);
                // Unexpected errors are shown through a generic error event carrying message and
                // stack trace, not through ErrorMessage.
                MessageBroker.Publish<MessageEvent, MessageEVentPayload>(new MessageEVentPayload(ex.Message, ex.StackTrace, Status.IsOnGenericError));
            }
            finally
            {
                MessageBroker.Publish<BusyEvent, bool>(false);
            }
        }
        public string ErrorMessage { get => _errorMessage; set { SetProperty<string>(ref _errorMessage, value); } }
        public bool IsCheck { get => _isCheck; set { SetProperty<bool>(ref _isCheck, value); LoginCommand.RaiseCanExecuteChanged(); } }
        public bool IsLoginError
        {
            get => _isLoginError;
            set
            {
                // The command refresh is queued on the UI dispatcher with BeginInvoke; if the
                // dispatcher is not a WPF Dispatcher, the cast gives null and nothing is queued.
                SetProperty<bool>(ref _isLoginError, value);
                (((IUserInterfaceObserver)this).Dispatcher as System.Windows.Threading.Dispatcher)?.BeginInvoke(new Action(() =>
                {
                    LoginCommand.RaiseCanExecuteChanged();
                }));
            }
        }


        public override async Task OnLoaded()
        {
            await base.OnLoaded();
            // Attached on load and removed on unload with the same handler, so only a loaded page
            // navigates on status changes.
            if (_environmentViewModel is INotifyPropertyChanged)
            {
                ((INotifyPropertyChanged)_environmentViewModel).PropertyChanged += EnviromentViewModel_PropertyChanged;
            }

        }

        public override async Task OnUnloaded()
        {
            await base.OnUnloaded();
            if (_environmentViewModel is INotifyPropertyChanged)
            {
                ((INotifyPropertyChanged)_environmentViewModel).PropertyChanged -= EnviromentViewModel_PropertyChanged;
            }
        }

        /// <summary>
        /// A configuration error puts the law firm into its message, an outdated client goes to the
        /// old-version page with the exception message as the new version, and anything else shows
        /// the wrong-credentials text. Afterwards the stored token is deleted and IsLoginError is
        /// set.
        /// </summary>
        protected override void HandleException(Exception ex)
        {
            Log.Information("Unauthorized login for user " + Username + " lawfirm " + Lawfirm);
            if (ex is InvalidConfigurationExcepiton)
            {
                ErrorMessage = string.Format(LocalizationService.LocalizedString("Resources/Kleos.Outlook.AddIn/InvalidUsernameForSelectedLawfirm/", "Login failed. Credentials are not correct"), Lawfirm);

            }
            else if (ex is OldVersionException)
            {
                var oldVersionException = ex as OldVersionException;

                this.NavigationService.For<IOldVersionViewModel>()
                             .WithParam(x => x.MailItem, this.MailItem)
                             .WithParam(x => x.NewVersion, oldVersionException.Message)
                             .Navigate();
            }
            else
            {
                ErrorMessage = LocalizationService.LocalizedString("Resources/Kleos.Outlook.AddIn/Login_WrongUsernameOrPassword/","Login failed. Credentials are not correct.");
            }
            _tokenDataStore.Delete($"{Username?.Trim() + "@" + Lawfirm + "." + countryCode}");
            IsLoginError = true;
        }

        private void LoadUserInfo()
        {
            // Values are restored only when a saved state exists with AutoLogin set; the password
            // is not restored.
            var state = _statePersister.Load<LoginPersisterState>(nameof(ILoginViewModel));
            if (state != null && state.AutoLogin)
            {
                string lastUserNameLogged = _statePersister.Load<string>("LastUserNameLogged");
                string lastLawFirmLogged = _statePersister.Load<string>("LastLawFirmLogged");

                Username = string.IsNullOrEmpty(lastUserNameLogged) ? "" : lastUserNameLogged;
                Lawfirm = string.IsNullOrEmpty(lastLawFirmLogged) ? "" : lastLawFirmLogged;
                IsCheck = state.AutoLogin;
            }
        }

        private void SetLastUser()
        {
            // With the box ticked, the names are kept for the next start; otherwise they are
            // removed and the login type is recorded.
            if (IsCheck)
            {
                _statePersister.save(Username, "LastUserNameLogged");
                _statePersister.save(Lawfirm, "LastLawFirmLogged");
            }
            else
            {
                _statePersister.Delete("LastUserNameLogged");
                _statePersister.Delete("LastLawFirmLogged");
                _statePersister.save("DaLogin", "LoginType");
            }
        }

        private async Task GetLanguageConfiguration()
        {
            // The returned language list replaces the environment view model's Languages.
            _environmentViewModel.Languages = await WaitAsync<IEnumerable<LanguageInfo>>(() => _loginService.GetLanguages(Token));
        }


        private void SaveMaxStreamedLength(WkContext wkContext)
        {
            if (wkContext.ProfileProperties != null)
            {
                long maxStreamLength;
                // Only the first profile property named MaxStreamLength is read; a missing or
                // non-numeric value fails TryParse and nothing is saved, while "10485760" is
                // stored as the long 10485760.
                string maxStreamedLength = wkContext.ProfileProperties.Where(x => x.Name == "MaxStreamLength").FirstOrDefault()?.Value;
                var success = long.TryParse(maxStreamedLength, out maxStreamLength);
                if (success)
                    _statePersister.save(maxStreamLength, "MaxStreamLength");
            }
        }
    }
}
