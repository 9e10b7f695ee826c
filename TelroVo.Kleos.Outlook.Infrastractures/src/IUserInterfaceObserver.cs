/*
 * View lifecycle hooks for loaded, unloaded and data-loaded, each async, plus an untyped
 * Dispatcher.
 */
using System.Threading.Tasks;

namespace TelroVo.Kleos.Outlook.Infrastractures
{
    public interface IUserInterfaceObserver
    {
        Task OnLoaded();
        Task OnUnloaded();
        object Dispatcher { get; set; }

        Task OnDataLoaded();
    }
}
