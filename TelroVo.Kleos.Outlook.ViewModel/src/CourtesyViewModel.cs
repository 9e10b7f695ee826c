using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.ViewModels;
using TelroVo.Kleos.Outlook.ViewModel.Events;
using TelroVo.Kleos.Outlook.ViewModel.Helpers;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// Page that tells the user why there is nothing to file here, by CourtesyStatus. A new selection
    /// leaves it.
    /// </summary>
    public class CourtesyViewModel : PageViewModelBase, ICourtesyViewModel
    {
        // Without a status from the caller, the guide: the add-in takes it too when the status is Unknown.
        private CourtesyStatus _status = CourtesyStatus.GUIDE_SEND_AND_FILE;

        public CourtesyViewModel(IMessageBroker broker, ILocalizationService localizationService, INavigationService navigationService, IEnviromentViewModel enviromentViewModel)
            : base(broker, localizationService, navigationService, enviromentViewModel)
        {
        }

        public CourtesyStatus Status
        {
            get { return _status; }
            set
            {
                SetProperty(ref _status, value);
                RaisePropertyChanged(nameof(Message));
            }
        }

        /// <summary>
        /// The text of the status, from the resource "Courtesy_" + status name.
        /// </summary>
        public string Message
        {
            get { return LocalizationService.LocalizedString("Resources/Kleos.Outlook.AddIn/Courtesy_" + Status + "/"); }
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

        /// <summary>
        /// The start page picks the page for the mail now selected.
        /// </summary>
        protected override void MailItemChanged()
        {
            base.MailItemChanged();
            NavigationService.For<IChoiceScenarioViewModel>()
                .WithParam(x => x.MailItem, MailItem)
                .Navigate(NavigationMode.ClearHistory);
        }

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
    }
}
