/*
 * Tree node with a parent link, observable children, a lazy-loading flag and settable expansion
 * and selection state.
 */
using System.Collections.ObjectModel;

namespace TelroVo.Kleos.Outlook.Infrastractures.ViewModels
{
    public interface IHierarchicalViewModel
    {
        IHierarchicalViewModel Parent { get; }
        ObservableCollection<IHierarchicalViewModel> Children { get; }

        bool IsLazyLoading { get; }
        bool IsExpanded { get; set; }
        bool IsSelected { get; set; }
    }
}
