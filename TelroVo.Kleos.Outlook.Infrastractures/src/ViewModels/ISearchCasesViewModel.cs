/*
 * Case search page with a search key, a back-navigation flag, force-filing support and support for
 * several selected mails.
 */
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastractures.ViewModels
{
    public interface ISearchCasesViewModel : IViewModel, IForceFilingViewModel, IMultipleItemScenarioViewModel
    {
        string SearchKey { get; set; }
        bool CanGoBackNavigation { get; set; }
    }
}
