/*
 * Holds state shared across views: country code, login status, languages, the current mail item
 * and one cancellation token source. Login state is saved through IStatePersister under
 * "ILoginViewModel". The login status comes from whether ITokenDataStore has a token keyed
 * "UserName@Site". Languages are loaded from the persister on first read and saved again on each
 * changed, non-null assignment. A source cancelled by InvalidateCancellationToken is replaced only
 * by RefreshCancellationToken, so callers must call GetCancellationToken again after refreshing.
 */
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Threading;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastructures;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    public class EnviromentViewModel : BindableBase, IEnviromentViewModel, IDisposable
    {
        /// <summary>
        /// Only SetCountryCode writes this field, and it raises the change even when the value is
        /// unchanged.
        /// </summary>
        private string _countryCode;
        public string CountryCode
        {
            get
            {
                return _countryCode;
            }
        }
        private UserStatus _userStatus;
        private IEnumerable<LanguageInfo> _languages;
        private MailItemInfo _mailItem;
        private int _caseID;
        private int _folderID;
        private IStatePersister _statePersister;
        /// <summary>
        /// Tokens handed out earlier stay tied to the source that was current when they were taken,
        /// even after RefreshCancellationToken replaces it.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private ITokenDataStore _tokenDataStore;

        public event EventHandler<MailEventArgs> MailSent;

        public EnviromentViewModel(IStatePersister statePersister, IMessageBroker broker, ITokenDataStore tokenDataStore)
        {
            _statePersister = statePersister;
            _cancellationTokenSource = new CancellationTokenSource();
            _tokenDataStore = tokenDataStore;
        }

        public void SetCountryCode(string countryCode)
        {	
            _countryCode = countryCode;
            RaisePropertyChanged("CountryCode");
        }

        public UserStatus UserOpStatus
        {
            get
            {
                return _userStatus;
            }
        }

        public IEnumerable<LanguageInfo> Languages
        {
            get
            {
                // While the persister returns null, each read tries the load again.
                if (_languages == null)
                    _languages = _statePersister.Load<IEnumerable<LanguageInfo>>("Languages");

                return _languages;
            }
            set
            {
                // Null is ignored, and saving happens only when SetProperty reports a change, so
                // assigning the same reference again saves nothing.
                if (value != null && SetProperty(ref _languages, value))
                    _statePersister.save(_languages, "Languages");

            }
        }

        public MailItemInfo MailItem
        {
            get { return _mailItem; }
        }

        public void UpdateMail(MailItemInfo mailItem)
        {
            // No change notification is raised here.
            _mailItem = mailItem;
        }

        public void SendMail(MailItemInfo mailItem, int caseID, int folderID)
        {
            _mailItem = mailItem;
            _caseID = caseID;
            _folderID = folderID;

            // Fields are updated before the event, so handlers that read MailItem see the mail
            // just sent.
            MailSent?.Invoke(this, new MailEventArgs { MailInfo = mailItem });
        }

        public LoginPersisterState GetUserInfo()
        {
            var state = _statePersister.Load<LoginPersisterState>("ILoginViewModel");

            if (state != null)
            {
                // When nothing is persisted, the status is left unchanged and null is returned.
                // A changed status is announced, as SetUserInfo and ResetUserInfo announce it.
                SetProperty(ref _userStatus, _tokenDataStore.ContainKey(state.User.UserName + "@" + state.User.Site)
                    ? UserStatus.Logged
                    : UserStatus.NotLogged, nameof(UserOpStatus));
            }

            return state;
        }

        public void ResetUserInfo()
        {
            var state = _statePersister.Load<LoginPersisterState>("ILoginViewModel");

            if (state != null)
            {
                // The key is built as in GetUserInfo, e.g. user "jdoe" on site "main" gives
                // "jdoe@main". Only the token is deleted; the persisted login state stays.
                _tokenDataStore.Delete(state.User.UserName + "@" + state.User.Site);
            }

            // The status becomes NotLogged even when no login state was persisted.
            _userStatus = UserStatus.NotLogged;
            RaisePropertyChanged("UserOpStatus");
        }

        public void SetUserInfo(LoginPersisterState userInfo)
        {
            _statePersister.save(userInfo, "ILoginViewModel");

            // The status is set to Logged without checking the token store; a later GetUserInfo
            // may set it back.
            _userStatus = UserStatus.Logged;
            RaisePropertyChanged("UserOpStatus");
        }
        public CancellationToken GetCancellationToken()
        {
            return _cancellationTokenSource.Token;
        }
        public void InvalidateCancellationToken()
        {
            _cancellationTokenSource.Cancel();
        }
        public void RefreshCancellationToken()
        {
            // A source that is still live is kept, so its outstanding tokens stay valid.
            if (_cancellationTokenSource.IsCancellationRequested)
                _cancellationTokenSource = new CancellationTokenSource();
        }
        public void Dispose()
        {
            // Only the current source is disposed.
            if (_cancellationTokenSource != null)
                _cancellationTokenSource.Dispose();
        }
    }
}
