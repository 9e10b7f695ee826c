using System;

namespace TelroVo.Core.KleosOutlookAddIn
{
    /// <summary>
    /// The designer part of the add-in: the constructor the VSTO runtime calls, the host's Application
    /// and the task panes.
    /// </summary>
    public sealed partial class ThisAddIn
    {
        internal Microsoft.Office.Tools.CustomTaskPaneCollection CustomTaskPanes;

        internal Microsoft.Office.Interop.Outlook.Application Application;

        [System.Diagnostics.DebuggerNonUserCode()]
        public ThisAddIn(Microsoft.Office.Tools.Outlook.Factory factory, IServiceProvider serviceProvider)
            : base(factory, serviceProvider, "AddIn", "ThisAddIn")
        {
            Globals.Factory = factory;
        }
    }

    /// <summary>
    /// The running add-in and its factory, for code that has no reference to them.
    /// </summary>
    internal static class Globals
    {
        internal static ThisAddIn ThisAddIn { get; set; }

        internal static Microsoft.Office.Tools.Outlook.Factory Factory { get; set; }
    }
}
