/*
 * Page view model tied to a case through CaseVM and CaseID. It carries hour and fee caps and also
 * supports several selected mails.
 */
using TelroVo.Core.Outlook.Model;
using System;

namespace TelroVo.Kleos.Outlook.Infrastractures.ViewModels
{
    public interface IBookActivityViewModel : IViewModel, IUserInterfaceObserver, IDisposable, IMultipleItemScenarioViewModel
    {
        ICaseViewModel CaseVM { get; set; }
        int CaseID { get; set; }
        double CapOnHours { get; set; }
        double CapOnFees { get; set; }
    }
}
