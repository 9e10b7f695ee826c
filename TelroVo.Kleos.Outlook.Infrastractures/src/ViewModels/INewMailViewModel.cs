/*
 * New-mail page view model holding the case selected for it.
 */
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastractures.ViewModels
{
    public interface INewMailViewModel : IViewModel
    {
        CaseInfo SelectedCase { get; set; }
    }
}
