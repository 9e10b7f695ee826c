using System.Globalization;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures.ViewModels;

namespace TelroVo.Kleos.Outlook.Infrastractures
{
    public interface IAddinApplication
    {
        /// <summary>
        /// Creates a shell view model and tracks it. Release it with UntrackShellViewModel.
        /// </summary>
        IShellViewModel GetAndTrackShellViewModel(CultureInfo cultureInfo, ISettingsService settingService, bool newInspector = false, MailItemInfo mailItem = null);
        /// <summary>
        /// This overload also takes a window service, and isAddinEnabled, which defaults to true.
        /// </summary>
        IShellViewModel GetAndTrackShellViewModel(CultureInfo cultureInfo, ISettingsService settingService, IWindowService windowService, bool newInspector = false, MailItemInfo mailItem = null, bool isAddinEnabled = true);
        void UntrackShellViewModel(IShellViewModel viewModeltoUntrack);
        /// <summary>
        /// Tracks a shell view model that is not tracked (again after UntrackShellViewModel); a
        /// later UntrackShellViewModel only forgets it.
        /// </summary>
        void TrackShellViewModel(IShellViewModel viewModelToTrack);
        /// <summary>
        /// The add-in reports the state Outlook shows for the panel and its ribbon button.
        /// </summary>
        void HandleButtonPanelStatusChangedFromOutlook(AddinInstanceStatus addinStatus, UserStatus userStatus, CourtesyStatus courtesyStatus);
        /// <summary>
        /// Sign-in status of the user; with reloadState the persisted sign-in is read again first.
        /// </summary>
        UserStatus TryGetUserHasLoggedKleos(bool reloadState);

        T GetState<T>(string key);
        CultureInfo CultureInfo { get; set; }
        IEnviromentViewModel Enviroment { get; }
    }
}
