/*
 * Holds a side shell view model as replaceable SideContent.
 */
using TelroVo.Kleos.Outlook.Infrastractures.ViewModels;

namespace TelroVo.Kleos.Outlook.Infrastractures
{
    public interface ISideViewmodel
    {
        ISideShellViewModel SideContent { get; set; }
    }
}
