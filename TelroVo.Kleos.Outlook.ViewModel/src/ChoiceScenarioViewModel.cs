using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.ViewModels;
using TelroVo.Kleos.Outlook.ViewModel.Events;
using TelroVo.Kleos.Outlook.ViewModel.Helpers;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// Start page of the shell. It shows nothing itself: once loaded it sends the user on to the page
    /// for the present state, and that page becomes the root of the history.
    /// </summary>
    public class ChoiceScenarioViewModel : PageViewModelBase, IChoiceScenarioViewModel
    {
        public ChoiceScenarioViewModel(IMessageBroker broker, ILocalizationService localizationService, INavigationService navigationService, IEnviromentViewModel enviromentViewModel)
            : base(broker, localizationService, navigationService, enviromentViewModel)
        {
        }

        public override async Task OnDataLoaded()
        {
            await base.OnDataLoaded();
            GoOn();
        }

        public override async Task OnLoaded()
        {
            await base.OnLoaded();
            MessageBroker.Subscribe<MultipleMailItemSelectedEvent, MailItemInfo[]>(OnMultipleMailItemSelected);
        }

        public override async Task OnUnloaded()
        {
            await base.OnUnloaded();
            MessageBroker.UnSubscribe<MultipleMailItemSelectedEvent, MailItemInfo[]>(OnMultipleMailItemSelected);
        }

        protected override void MailItemChanged()
        {
            base.MailItemChanged();
            GoOn();
        }

        /// <summary>
        /// Several mails go to the case search; a selection that cannot be filed gets the courtesy page
        /// from ValidateMultipleSelection.
        /// </summary>
        private void OnMultipleMailItemSelected(MailItemInfo[] mailItemsInfo)
        {
            MultipleMailItemSelected = mailItemsInfo;
            if (ValidateMultipleSelection())
            {
                NavigationService.For<ISearchCasesViewModel>()
                    .WithParam(x => x.MultipleMailItemSelected, mailItemsInfo)
                    .Navigate(NavigationMode.ClearHistory);
            }
        }

        /// <summary>
        /// Not signed in: the login page. A disabled user or no mail: the courtesy page with its own
        /// status. A mail sent and already filed (the detached window's): the menu of its case, which
        /// starts its next steps. A mail being written: the case search, which leads on to the new
        /// mail. Any other mail: the filing page.
        /// </summary>
        private void GoOn()
        {
            if (EnvironmentVM.UserOpStatus == UserStatus.NotLogged)
            {
                NavigationService.For<ILoginViewModel>()
                    .WithParam(x => x.MailItem, MailItem)
                    .Navigate(NavigationMode.ClearHistory);
            }
            else if (EnvironmentVM.UserOpStatus == UserStatus.Disabled || MailItem == null)
            {
                NavigationService.For<ICourtesyViewModel>()
                    .WithParam(x => x.MailItem, MailItem)
                    .Navigate(NavigationMode.ClearHistory);
            }
            else if (MailItem.IsNewMail && MailItem.DocumentId > 0)
            {
                NavigationService.For<IMenuViewModel>()
                    .WithParam(x => x.MailItem, MailItem)
                    .WithParam(x => x.CaseVM, new CaseViewModel(null, MailItem.AdditionalInfo.CaseDTO, MailItem.AdditionalInfo.FolderDTO, false, LocalizationService, MessageBroker))
                    .WithParam(x => x.IsAutomaticallyNextStep, MailItem.AdditionalInfo.ShowAdditionalSteps)
                    .WithParam(x => x.IsDetachedWindow, true)
                    .Navigate(NavigationMode.New);
            }
            else if (MailItem.IsNewMail)
            {
                NavigationService.For<ISearchCasesViewModel>()
                    .WithParam(x => x.MailItem, MailItem)
                    .Navigate(NavigationMode.ClearHistory);
            }
            else
            {
                NavigationService.For<IFiledViewModel>()
                    .WithParam(x => x.MailItem, MailItem)
                    .Navigate(NavigationMode.ClearHistory);
            }
        }
    }
}
