using System;
using System.Windows;
using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.Commons.Views.ModalWindows
{
    /// <summary>
    /// The WPF shell the add-in shows in a task pane or a detached window. ResourcesMerger.Initialize gives it
    /// its shell view model (DataContext) once loaded; the creator calls InitializeComponent.
    /// </summary>
    public partial class ShellContainer : UserControl, IShellContainer
    {
        private readonly Action _close;

        /// <param name="close">Closes the window or pane that shows the shell.</param>
        /// <param name="owner">Handle of the WinForms window that hosts the shell.</param>
        public ShellContainer(Action close, IntPtr owner)
        {
            _close = close;
            Owner = owner;
        }

        /// <summary>
        /// Handle of the WinForms window that hosts the shell.
        /// </summary>
        public IntPtr Owner { get; }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            _close?.Invoke();
        }
    }
}
