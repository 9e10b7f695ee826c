/*
 * Delegate and event data for ISearchFoldersViewModel.DefaultFolderChanged; the folder is set once
 * in the constructor and is read-only from outside.
 */
namespace TelroVo.Kleos.Outlook.Infrastractures.ViewModels
{
    public delegate void DefaultFolderChangedEventHandler(object sender, DefaultFolderChangedEventArgs e);

    public class DefaultFolderChangedEventArgs
    {
        public IHierarchicalViewModel Folder { get; private set; }
        public DefaultFolderChangedEventArgs(IHierarchicalViewModel folder)
        {
            Folder = folder;
        }
    }
}
