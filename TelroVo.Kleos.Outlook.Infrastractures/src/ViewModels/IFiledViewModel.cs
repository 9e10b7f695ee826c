/*
 * Filing page contract with the booked activity date and description and the selected case.
 * IForceFilingViewModel, which ISearchCasesViewModel shares, adds the FileAgain flag.
 */
using System;
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastractures.ViewModels
{
    public interface IFiledViewModel : IViewModel, IUserInterfaceObserver, IDisposable, IForceFilingViewModel, IMultipleItemScenarioViewModel
    {
        DateTime ActivityDateBooked { get; set; }
        string ActivityDescriptionBooked { get; set; }
        CaseInfo SelectedCase { get; set; }
    }

    public interface IForceFilingViewModel
    {
        bool FileAgain { get; set; }
    }
}
