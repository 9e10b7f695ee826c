namespace TelroVo.Kleos.Outlook.ViewModel.Events
{
    /// <summary>
    /// Payload CaseInfo: the case picked in the case search.
    /// </summary>
    public class SelectedCaseEvent { }

    /// <summary>
    /// Payload FolderViewModel: the folder picked in the folder search.
    /// </summary>
    public class SelectedFolderEvent { }

    /// <summary>
    /// Payload SelectedFilterFolderEventArgs: the folder picked as a filter.
    /// </summary>
    public class SelectedFilterFolderEvent { }

    /// <summary>
    /// Payload RefreshEventArgs: the case data is to be reloaded.
    /// </summary>
    public class RefreshEvent { }

    public class SelectedFilterFolderEventArgs
    {
        public FolderViewModel FolderFilter { get; set; }
    }

    public class RefreshEventArgs { }
}
