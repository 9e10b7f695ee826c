/*
 * Page view model that gives access to the shared environment view model.
 */
namespace TelroVo.Kleos.Outlook.Infrastractures
{
    public interface IPageViewModel
    {
        IEnviromentViewModel EnvironmentVM { get; }
    }
}
