using System;
using System.Threading;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools;

namespace TelroVo.Core.KleosOutlookAddIn
{
    /// <summary>
    /// What the add-in keeps for one Outlook window (OutlookExplorer, OutlookInspector): its Kleos pane,
    /// a token that cancels the work started for its mail, and its Close. InvalidateControl asks the
    /// ribbon to refresh the pane's toggle when the pane is shown or hidden.
    /// </summary>
    public abstract class OutlookWindow
    {
        private CancellationTokenSource _tokenSource = new CancellationTokenSource();
        private CustomTaskPane _taskPane;

        public event EventHandler Close;

        public event EventHandler<InvalidateEventArgs> InvalidateControl;

        public CustomTaskPane TaskPane
        {
            get { return _taskPane; }
            set
            {
                if (_taskPane != null)
                {
                    _taskPane.VisibleChanged -= TaskPane_VisibleChanged;
                }
                _taskPane = value;
                if (_taskPane != null)
                {
                    _taskPane.VisibleChanged += TaskPane_VisibleChanged;
                }
            }
        }

        public abstract MailItem CurrentMail { get; }

        public CancellationToken Token => _tokenSource.Token;

        /// <summary>
        /// Cancels the work started with Token.
        /// </summary>
        public void InvalidateToken()
        {
            _tokenSource.Cancel();
        }

        /// <summary>
        /// A new token once the current one is cancelled.
        /// </summary>
        public void RefreshToken()
        {
            if (_tokenSource.IsCancellationRequested)
            {
                _tokenSource = new CancellationTokenSource();
            }
        }

        protected void OnClose()
        {
            Close?.Invoke(this, EventArgs.Empty);
        }

        private void TaskPane_VisibleChanged(object sender, EventArgs e)
        {
            InvalidateControl?.Invoke(this, new InvalidateEventArgs(KleosOutlookRibbon.ToggleButtonId));
        }
    }

    /// <summary>
    /// An Outlook explorer (folder window) as the add-in wraps it.
    /// </summary>
    public class OutlookExplorer : OutlookWindow
    {
        // Outlook raises ModuleSwitch only while its navigation pane object is alive.
        private readonly NavigationPane _navigationPane;

        public OutlookExplorer(Explorer explorer)
        {
            Window = explorer;
            _navigationPane = explorer.NavigationPane;
            ((ExplorerEvents_10_Event)explorer).Close += Explorer_Close;
        }

        public Explorer Window { get; set; }

        /// <summary>
        /// Key of the window's last selection (see ThisAddIn.IsLastSelectionChanged).
        /// </summary>
        public Guid ExplorerGuid { get; set; }

        /// <summary>
        /// The one mail selected in the window, or null.
        /// </summary>
        public override MailItem CurrentMail => Window.Selection.Count == 1 ? Window.Selection[1] as MailItem : null;

        private void Explorer_Close()
        {
            ((ExplorerEvents_10_Event)Window).Close -= Explorer_Close;
            OnClose();
        }
    }

    /// <summary>
    /// An Outlook inspector (the window of one item) as the add-in wraps it.
    /// </summary>
    public class OutlookInspector : OutlookWindow
    {
        private readonly MailItem _currentMail;

        public OutlookInspector(Inspector inspector)
        {
            Window = inspector;
            _currentMail = inspector.CurrentItem as MailItem;
            ((InspectorEvents_10_Event)inspector).Close += Inspector_Close;
        }

        public Inspector Window { get; }

        /// <summary>
        /// The mail the window was opened on (null for another item), kept for after it closes.
        /// </summary>
        public override MailItem CurrentMail => _currentMail;

        private void Inspector_Close()
        {
            ((InspectorEvents_10_Event)Window).Close -= Inspector_Close;
            OnClose();
        }
    }

    /// <summary>
    /// The ribbon control to refresh (IRibbonUI.InvalidateControl).
    /// </summary>
    public class InvalidateEventArgs : EventArgs
    {
        public InvalidateEventArgs(string controlID)
        {
            ControlID = controlID;
        }

        public string ControlID { get; }
    }
}
