/*
 * Page view model tied to a case through CaseID.
 */
namespace TelroVo.Kleos.Outlook.Infrastractures.ViewModels
{
    public interface IAppointmentViewModel : IViewModel
    {
        int CaseID { get; set; }
    }
}
