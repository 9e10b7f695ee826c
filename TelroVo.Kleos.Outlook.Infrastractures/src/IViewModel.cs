/*
 * Base page contract: lifecycle hooks and disposal, the mail item shown, back navigation, a
 * detached-window flag and a bool callback named Action.
 */
using System;
using TelroVo.Core.Outlook.Model;
using System.Windows.Input;

namespace TelroVo.Kleos.Outlook.Infrastractures
{
    public interface IViewModel : IUserInterfaceObserver, IDisposable
    {
        MailItemInfo MailItem { get; set; }

        bool CanGoBack { get; }
        ICommand GoBackCommand { get; }
        bool IsDetachedWindow { get; set; }
        Action<bool> Action { get; set; }
    }
}
