/*
 * Page view model carrying a NewVersion string that callers can set.
 */
namespace TelroVo.Kleos.Outlook.Infrastractures.ViewModels
{
    public interface IOldVersionViewModel:IViewModel
    {
        string NewVersion { get; set; }
    }
}
