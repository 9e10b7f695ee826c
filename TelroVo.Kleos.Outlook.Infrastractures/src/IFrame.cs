/*
 * Container whose Content is the current view model; NavigateToStart uses Ghost mode unless told
 * otherwise.
 */
namespace TelroVo.Kleos.Outlook.Infrastractures
{
    public interface IFrame
    {
        IViewModel Content { get; set; }
        void NavigateToStart(NavigationMode mode = NavigationMode.Ghost);
    }
}
