using Prism.Commands;
using Prism.Mvvm;
using Serilog;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.Exception;
using TelroVo.Kleos.Outlook.ViewModel.Events;
using TelroVo.Kleos.Outlook.ViewModel.Helpers;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// Base of the pages shown in a frame: the shared services, the mail the page works on, back
    /// navigation, and service calls whose failures go to HandleException.
    /// </summary>
    public abstract class PageViewModelBase : BindableBase, IViewModel, IPageViewModel
    {
        private MailItemInfo _mailItem;

        /// <summary>
        /// A parameter that is a MailItemInfo becomes the page's mail.
        /// </summary>
        protected PageViewModelBase(IMessageBroker messageBroker, ILocalizationService localizationService,
            INavigationService navigationService, IEnviromentViewModel environmentVM, object parameter = null)
        {
            MessageBroker = messageBroker;
            LocalizationService = localizationService;
            NavigationService = navigationService;
            EnvironmentVM = environmentVM;
            _mailItem = parameter as MailItemInfo;
            GoBackCommand = new DelegateCommand(() => NavigationService.Back(), () => CanGoBack);
        }

        public IMessageBroker MessageBroker { get; }
        public ILocalizationService LocalizationService { get; }
        public INavigationService NavigationService { get; }
        public IEnviromentViewModel EnvironmentVM { get; }

        public MailItemInfo MailItem
        {
            get { return _mailItem; }
            set { SetProperty(ref _mailItem, value); }
        }

        /// <summary>
        /// Set without change notification; pages raise it themselves when the view must see it.
        /// </summary>
        public MailItemInfo[] MultipleMailItemSelected { get; set; }

        public bool CanGoBack => NavigationService.CanGoBack;
        public ICommand GoBackCommand { get; }
        public bool IsDetachedWindow { get; set; }
        public Action<bool> Action { get; set; }
        public object Dispatcher { get; set; }

        /// <summary>
        /// The session's token: it is cancelled when the session invalidates pending work.
        /// </summary>
        protected CancellationToken Token => EnvironmentVM.GetCancellationToken();

        /// <summary>
        /// While the page is shown, a mail change becomes its MailItem and calls MailItemChanged.
        /// </summary>
        public virtual Task OnLoaded()
        {
            MessageBroker.Subscribe<MailItemChangedEvent, MailItemInfo>(OnMailItemChanged);
            return Task.CompletedTask;
        }

        public virtual Task OnUnloaded()
        {
            MessageBroker.UnSubscribe<MailItemChangedEvent, MailItemInfo>(OnMailItemChanged);
            return Task.CompletedTask;
        }

        public virtual Task OnDataLoaded()
        {
            return Task.CompletedTask;
        }

        private void OnMailItemChanged(MailItemInfo mailItem)
        {
            MailItem = mailItem;
            MailItemChanged();
        }

        protected virtual void MailItemChanged()
        {
        }

        /// <summary>
        /// A selection is valid when it holds mails that can be filed (none missing, none still being
        /// composed); otherwise the courtesy page tells the user so and false is returned.
        /// </summary>
        protected bool ValidateMultipleSelection()
        {
            var valid = MultipleMailItemSelected != null && MultipleMailItemSelected.Length > 0
                        && MultipleMailItemSelected.All(m => m != null && !m.IsNewMail);
            if (!valid)
            {
                NavigationService.For<ICourtesyViewModel>()
                                 .WithParam(x => x.MailItem, MailItem)
                                 .WithParam(x => x.Status, CourtesyStatus.InvalitItem)
                                 .Navigate(NavigationMode.New);
            }
            return valid;
        }

        /// <summary>
        /// Runs a service call; a failure goes to HandleException and the default of T is returned.
        /// </summary>
        protected async Task<T> WaitAsync<T>(Func<Task<T>> call)
        {
            try
            {
                return await call();
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return default(T);
            }
        }

        /// <summary>
        /// A cancelled call is only logged; a lost session (any AuthException: a token the server refuses, or one
        /// that can't be refreshed) signs the user out; any other failure goes to the shell's error banner.
        /// </summary>
        protected virtual void HandleException(Exception ex)
        {
            Log.Error(ex, "Error in " + GetType().Name);
            if (ex is OperationCanceledException)
                return;

            var status = ex is AuthException ? Status.IsOnAuthError
                       : ex is InternetConnectionException ? Status.IsNotConnected
                       : Status.IsOnGenericError;
            MessageBroker.Publish<MessageEvent, MessageEVentPayload>(new MessageEVentPayload(ex.Message, ex.StackTrace, status));
        }

        public virtual void Dispose()
        {
            MessageBroker.UnSubscribe<MailItemChangedEvent, MailItemInfo>(OnMailItemChanged);
        }
    }
}
