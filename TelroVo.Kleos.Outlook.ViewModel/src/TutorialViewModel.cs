/*
 * Runs a three-step tutorial: Welcome, Filing, then NewMail. The current step is held in
 * EnumTutorial. OkCommand moves to the next step and SkipCommand leaves the tour from any step.
 * OnLoaded resets the step, title and CanStart, and publishes SeeTutorialEvent with Enabled false.
 * OnUnloaded publishes the event with Enabled true. Leaving the tour either goes back, for a
 * disabled user, or saves a first-use date and opens the choice-scenario page with the current
 * MailItem.
 */
using Prism.Commands;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Commons;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.ViewModels;
using TelroVo.Kleos.Outlook.ViewModel.Helpers;

namespace TelroVo.Kleos.Outlook.ViewModel
{
        
    public class TutorialViewModel : PageViewModelBase, ITutorialViewModel
    {

        private IMessageBroker _broker;
        private ISettingsService _settingsService;
        private INavigationService _navigationService;
        private ILocalizationService _localizationService;
        /// <summary>
        /// Current step. Only NextView moves it forward, and OnLoaded sets it back to Welcome.
        /// </summary>
        private EnumTutorial _enumTutorial;
        private IEnviromentViewModel _enviromentViewModel;
        private string _title;
        /// <summary>
        /// False on the Welcome and Filing steps. NextView sets it to true when it moves to the
        /// NewMail step.
        /// </summary>
        private bool _canStart;
        public DelegateCommand OkCommand { get; private set; }
        public DelegateCommand SkipCommand { get; private set; }
        public TemplateInfo Template { get; set; }
        public int SelectedId{ get; set; }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public EnumTutorial EnumTutorial
        {
            get => _enumTutorial;
            set => SetProperty(ref _enumTutorial, value);
        }

        public bool CanStart
        {
            get => _canStart;
            set => SetProperty(ref _canStart, value);
        }

        public TutorialViewModel(ISettingsService settingsService, IMessageBroker broker, INavigationService navigationService, ILocalizationService localizationService, IEnviromentViewModel enviromentViewModel) : base(broker, localizationService, navigationService, enviromentViewModel)
        {
            _settingsService = settingsService;
            _navigationService = navigationService;
            _localizationService = localizationService;
            _broker = broker;
            _enviromentViewModel = enviromentViewModel;
            OkCommand = new DelegateCommand(NextView);
            SkipCommand = new DelegateCommand(Skip);
        }

        public override async Task OnLoaded()
        {
            await base.OnLoaded();

            // Reset on every load, so a tour opened again after an earlier run starts at Welcome
            // with an empty title.
            Title = string.Empty;
            CanStart = false;

            EnumTutorial = EnumTutorial.Welcome;

            // Disables the tutorial entry for subscribers while this page is shown. OnUnloaded
            // publishes the same event to enable it again.
            MessageBroker.Publish<Events.SeeTutorialEvent, Events.SeeTutorialEventArgs>(new Events.SeeTutorialEventArgs { Enabled = false });

        }

        public override async Task OnUnloaded()
        {
            await base.OnUnloaded();

            MessageBroker.Publish<Events.SeeTutorialEvent, Events.SeeTutorialEventArgs>(new Events.SeeTutorialEventArgs { Enabled = true });
        }

        private void NextView()
        {
          
            // Each Ok press moves one step: Welcome goes to Filing with the title "Filing", Filing
            // goes to NewMail with the title "New email" and CanStart true, and NewMail calls
            // Skip. So the third press leaves the tour. A step value not listed here does nothing.
            switch (EnumTutorial)
            {
                case EnumTutorial.Welcome:
                    EnumTutorial = EnumTutorial.Filing;
                    CanStart = false;
                    Title = _localizationService.LocalizedString("Resources/Kleos.Outlook.AddIn/Filing/", "Filing");
                    break;
                case EnumTutorial.Filing:
                    EnumTutorial = EnumTutorial.NewMail;
                    CanStart = true;
                    Title = _localizationService.LocalizedString("Resources/Kleos.Outlook.AddIn/NewEmail/", "New email");
                    break;
                case EnumTutorial.NewMail:
                    Skip();
                    break;
            }
        }

        private void Skip()
        {
            // A disabled user just returns to the previous page, and no installation date is
            // saved.
            if (_enviromentViewModel.UserOpStatus == UserStatus.Disabled)
            {
                _navigationService.Back();
            }
            else
            {
                // No stored value means no date has been stored yet. Saving only in that case
                // keeps the first-use date when the tour is run again.
                if (_settingsService.GetSettings("InstallationDate") == null)
                {
                    _settingsService.SaveSettings(System.DateTime.Now, "InstallationDate");
                }

                // Otherwise the choice-scenario page opens, and the MailItem held by the base
                // class is passed to it as a parameter.
                _navigationService.For<IChoiceScenarioViewModel>()
                    .WithParam(x => x.MailItem, MailItem)
                    .Navigate();
            }
        }
    }
}
