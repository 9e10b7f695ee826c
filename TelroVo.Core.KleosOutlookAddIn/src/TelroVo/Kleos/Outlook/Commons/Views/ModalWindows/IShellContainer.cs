namespace TelroVo.Kleos.Outlook.Commons.Views.ModalWindows
{
    /// <summary>
    /// The shell as the add-in's handlers see it (TaskPaneWpfControlHost.GetShell): only its data context,
    /// the shell view model. ShellContainer's DataContext (FrameworkElement's) implements it. The handlers
    /// name no WPF type through it, so they also run where WPF is missing (Mono), where no shell is built.
    /// </summary>
    public interface IShellContainer
    {
        object DataContext { get; set; }
    }
}
