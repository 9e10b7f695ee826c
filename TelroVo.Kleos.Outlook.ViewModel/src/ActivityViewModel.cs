/*
 * Builds a page view model from injected services, passing the broker, localization service,
 * navigation service and environment view model to the base class and keeping the state persister
 * and navigation service in private fields.
 */
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastructures;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    public class ActivityViewModel : PageViewModelBase, IActivityViewModel
    {
        private IStatePersister _statePersister;
        private INavigationService _navigationService;

        /// <summary>
        /// The navigation service goes both to the base constructor and into a field, so this class
        /// and its base hold the same instance.
        /// </summary>
        public ActivityViewModel(
            IMessageBroker broker, 
            IStatePersister statePersister,
            INavigationService navigationService,
            ILocalizationService localizationService,
            IEnviromentViewModel enviromentViewModel)
            : base(broker, localizationService, navigationService, enviromentViewModel)
        {
            _statePersister = statePersister;
            _navigationService = navigationService;
        }
    }
}
