/*
 * Shows where to get the add-in version the server asks for. The constructor only keeps the
 * settings service. OnDataLoaded then reads the two download links from it by key and exposes them
 * as bindable properties for the view.
 */
using System.Threading.Tasks;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.ViewModels;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// Page shown when the server asks for another version of the add-in: the version and the links
    /// to download it, which LoginService saved in the settings before refusing the sign-in.
    /// </summary>
    public class OldVersionViewModel : PageViewModelBase, IOldVersionViewModel
    {
        private readonly ISettingsService _settingsService;
        private string _newVersion;
        private string _linkDownload;
        private string _linkServerDownload;

        public OldVersionViewModel(IMessageBroker broker, ILocalizationService localizationService, INavigationService navigationService, IEnviromentViewModel enviromentViewModel,
            ISettingsService settingsService)
            : base(broker, localizationService, navigationService, enviromentViewModel)
        {
            _settingsService = settingsService;
        }

        public string NewVersion
        {
            get { return _newVersion; }
            set { SetProperty(ref _newVersion, value); }
        }

        public string LinkDownload
        {
            get { return _linkDownload; }
            set { SetProperty(ref _linkDownload, value); }
        }

        public string LinkServerDownload
        {
            get { return _linkServerDownload; }
            set { SetProperty(ref _linkServerDownload, value); }
        }

        /// <summary>
        /// The base load runs first. After it, both links are read once per data load and not
        /// refreshed while the page stays open.
        /// </summary>
        public override async Task OnDataLoaded()
        {
            await base.OnDataLoaded();
            // The as cast gives null for a value that is not a string, so the view gets an empty
            // link instead of an exception.
            LinkDownload = _settingsService.GetSettings("KleosForOutlookLinkDownload") as string;
            LinkServerDownload = _settingsService.GetSettings("KleosForOutlookLinkServerDownload") as string;
        }
    }
}
