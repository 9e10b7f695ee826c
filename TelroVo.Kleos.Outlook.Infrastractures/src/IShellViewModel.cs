/*
 * Shell that hosts the current view model as an IFrame and must be disposed. It adds busy state,
 * settings and localization services, and commands to discard errors or see their details. It is
 * also notified when the mail item changes, when several mails are selected, or when the account
 * changes. NavigateToCourtesyView and CheckToken are among its calls.
 */
using System;
using System.Windows.Input;
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastractures
{
    public interface IShellViewModel : IFrame, IDisposable
    {
        ICommand DiscardErrorCommand { get; set;}
        ICommand SeeDetailsCommand { get; set; }
        ISettingsService SettingService { get; }
        ILocalizationService LocalizationService { get; }

        void SetIsBusy(bool visibility);
        void SetServiceSettings(ISettingsService settingService);
        void NotifyMailItemChanged(MailItemInfo mailItem);
        void NotifyMultipleMailItemSelected(MailItemInfo[] mailItemsInfo);
        void NavigateToCourtesyView(CourtesyStatus? status = null);
        void CheckToken();
        /// <summary>
        /// The Outlook window or account changed: the signed-in user shown is read again.
        /// </summary>
        void NotifyAccountChanged();
    }
}
