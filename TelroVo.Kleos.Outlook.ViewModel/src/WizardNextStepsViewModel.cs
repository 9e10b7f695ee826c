using System.Collections.Generic;
using System.Threading.Tasks;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.ViewModels;
using TelroVo.Kleos.Outlook.ViewModel.Events;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// Shows the next steps the menu chose (booking, appointment, task) one after the other. A step
    /// saved or skipped hands its outcome back through its Action; after the last one the menu is
    /// shown again with what was saved.
    /// </summary>
    public class WizardNextStepsViewModel : NextStepViewModelBase, IWizardNextStepsViewModel
    {
        private IViewModel _currentStep;
        private readonly IDictionary<string, bool> _savedEntity = new Dictionary<string, bool>();

        public WizardNextStepsViewModel(IMessageBroker broker, ILocalizationService localizationService, INavigationService navigationService,
            IEnviromentViewModel enviromentViewModel)
            : base(broker, localizationService, navigationService, enviromentViewModel)
        {
        }

        public IList<IViewModel> ViewModels { get; set; }

        public IViewModel CurrentStep
        {
            get => _currentStep;
            private set => SetProperty(ref _currentStep, value);
        }

        public override async Task OnDataLoaded()
        {
            await base.OnDataLoaded();

            foreach (var step in ViewModels)
            {
                var thisStep = step;
                step.Action = saved => StepDone(thisStep, saved);
            }
            await ShowStep(0);
        }

        void StepDone(IViewModel step, bool saved)
        {
            _savedEntity[step.GetType().Name] = saved;
            ShowStep(ViewModels.IndexOf(step) + 1);
        }

        /// <summary>
        /// The step's view is shown through CurrentStep; its data is loaded here, as the navigation
        /// service does for a page. Past the last step the menu gets the outcome of each step, keyed
        /// by the step's class name.
        /// </summary>
        async Task ShowStep(int index)
        {
            if (index < ViewModels.Count)
            {
                CurrentStep = ViewModels[index];
                await CurrentStep.OnDataLoaded();
            }
            else
            {
                await ReturnToMenu(() => MessageBroker.Publish<MultipleEntityEvent, MultipleEntityEventArgs>(
                    new MultipleEntityEventArgs { SavedEntity = _savedEntity }));
            }
        }
    }
}
