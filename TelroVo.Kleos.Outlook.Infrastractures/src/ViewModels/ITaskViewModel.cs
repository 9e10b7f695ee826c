/*
 * Task page tied to a case by CaseID that also handles several selected mails.
 */
namespace TelroVo.Kleos.Outlook.Infrastractures.ViewModels
{
    public interface ITaskViewModel : IViewModel, IMultipleItemScenarioViewModel
    {
        int CaseID { get; set; }
    }
}
