using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.ViewModels;
using TelroVo.Kleos.Outlook.ViewModel.Events;
using TelroVo.Kleos.Outlook.ViewModel.Helpers;
using TelroVo.Kleos.Outlook.ViewModel.Utility;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// Page where the user picks the country to sign in to, among the environments configured in the
    /// "environments" section of the application config: each environment is named by its country code.
    /// </summary>
    public class SelectionCountryViewModel : PageViewModelBase, ISelectionCountryViewModel
    {
        private readonly ISettingsService _settingsService;
        private IEnumerable<KeyValuePair<string, string>> _countries;
        private string _selectedCountry;

        public SelectionCountryViewModel(IMessageBroker broker, ILocalizationService localizationService, INavigationService navigationService, IEnviromentViewModel enviromentViewModel,
            ISettingsService settingsService)
            : base(broker, localizationService, navigationService, enviromentViewModel)
        {
            _settingsService = settingsService;
        }

        /// <summary>
        /// Country code ("it") and its name ("Italy"), once per code.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> Countries
        {
            get { return _countries; }
            set { SetProperty(ref _countries, value); }
        }

        /// <summary>
        /// Picking a country saves it as the "CountryCode" setting, tells the shell (ChoiceCountryEvent)
        /// and goes back to the start page.
        /// </summary>
        public string SelectedCountry
        {
            get { return _selectedCountry; }
            set
            {
                SetProperty(ref _selectedCountry, value);

                if (!string.IsNullOrEmpty(_selectedCountry))
                {
                    _settingsService.SaveSettings(_selectedCountry, "CountryCode");
                    // The shell shows the selector again only while nobody is signed in.
                    MessageBroker.Publish<ChoiceCountryEvent, ChoiceCountryEventArgs>(new ChoiceCountryEventArgs()
                    {
                        Visibility = EnvironmentVM.UserOpStatus == UserStatus.NotLogged,
                        CountryCode = _selectedCountry
                    });
                    NavigationService.For<IChoiceScenarioViewModel>()
                        .WithParam(x => x.MailItem, MailItem)
                        .Navigate(NavigationMode.ClearHistory);
                }
            }
        }

        /// <summary>
        /// The current setting is shown as selected without being chosen again.
        /// </summary>
        public override async Task OnDataLoaded()
        {
            await base.OnDataLoaded();
            var environments = ConfigurationManager.GetSection("environments") as IEnumerable<IKleosEnvironment>;
            Countries = (environments ?? Enumerable.Empty<IKleosEnvironment>())
                .Select(e => e.Name.Trim().ToLowerInvariant())
                .Distinct()
                .Select(code => new KeyValuePair<string, string>(code, CountryCodeHelper.GetLocalizedValue(LocalizationService, code)))
                .ToList();

            _selectedCountry = _settingsService.GetSettings("CountryCode") as string;
            RaisePropertyChanged(nameof(SelectedCountry));
        }
    }
}
