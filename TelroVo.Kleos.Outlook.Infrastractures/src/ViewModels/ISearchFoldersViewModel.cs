/*
 * Folder search within the case in CaseVM. It tracks the folder being edited and a filter flag,
 * and declares DefaultFolderChanged, which carries the folder.
 */
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastractures.ViewModels
{
    public interface ISearchFoldersViewModel : IViewModel
    {
        string SearchKey { get; set; }
        ICaseViewModel CaseVM { get; set; }
        int EditingFolderID { get; set; }
        bool IsFilterFolder { get; set; }
        event DefaultFolderChangedEventHandler DefaultFolderChanged;
    }
}
