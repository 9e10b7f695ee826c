/*
 * Side pane that is both a frame and a page; it navigates through its NavigationService, and can
 * navigate to a view model type with a mail item.
 */
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastractures.ViewModels
{
    public interface ISideShellViewModel: IFrame, IViewModel
    {
        INavigationService NavigationService { get; set; }

        void NavigateToViewModel<T>(MailItemInfo mailItemInfo)
            where T : IViewModel;
    }
}
