using System;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Commons.Views.ModalWindows;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.WPF;

namespace TelroVo.Core.KleosOutlookAddIn
{
    /// <summary>
    /// The control of a Kleos task pane: a WinForms control that hosts the WPF shell (ShellContainer) in an
    /// ElementHost. The shell gets its shell view model when it is first shown (ResourcesMerger.Initialize).
    /// This constructor is for an inspector's pane: its shell has a container of its own and starts from the
    /// inspector's mail. Its close button hides the pane.
    /// Under Mono, which has no WPF, the constructor cannot run: no pane is created.
    /// </summary>
    public class TaskPaneWpfControlHost : UserControl
    {
        // Typed without WPF, so this class also loads where WPF is missing.
        private readonly IShellContainer _shell;

        public TaskPaneWpfControlHost(Func<IAddinApplication> application, Func<ISettingsService> settingsService, MailItemInfo mailItem, bool isAddInEnabled)
            : this(application, settingsService, true, mailItem, isAddInEnabled)
        {
        }

        protected TaskPaneWpfControlHost(Func<IAddinApplication> application, Func<ISettingsService> settingsService, bool newInspector, MailItemInfo mailItem, bool isAddInEnabled)
        {
            var shell = new ShellContainer(ClosePane, Handle);
            shell.Initialize(application(), settingsService(), null, newInspector, mailItem, isAddInEnabled);
            shell.InitializeComponent();
            Controls.Add(new ElementHost { Dock = DockStyle.Fill, Child = shell });
            _shell = shell;
        }

        /// <summary>
        /// The hosted shell; its DataContext is the shell view model once the pane has been shown.
        /// </summary>
        public IShellContainer GetShell()
        {
            return _shell;
        }

        /// <summary>
        /// Hides the pane that holds this control.
        /// </summary>
        protected virtual void ClosePane()
        {
            var pane = Globals.ThisAddIn.CustomTaskPanes.FirstOrDefault(p => p.Control == this);
            if (pane != null)
            {
                pane.Visible = false;
            }
        }
    }

    /// <summary>
    /// The control of an explorer's Kleos pane: its shell comes from the application's own container.
    /// </summary>
    public class TaskPaneWpfControl : TaskPaneWpfControlHost
    {
        private readonly Func<OutlookExplorer> _explorer;

        public TaskPaneWpfControl(Func<IAddinApplication> application, Func<ISettingsService> settingsService, Func<OutlookExplorer> explorer)
            : base(application, settingsService, false, null, true)
        {
            _explorer = explorer;
        }

        protected override void ClosePane()
        {
            var pane = _explorer()?.TaskPane;
            if (pane != null)
            {
                pane.Visible = false;
            }
        }
    }
}
