using System.Runtime.InteropServices;
using Microsoft.Office.Core;
using TelroVo.Core.KleosOutlookAddIn.AddinHelpers;

namespace TelroVo.Core.KleosOutlookAddIn
{
    /// <summary>
    /// The add-in's ribbon (KleosOutlookRibbon.xml, embedded): a Kleos tab in the Outlook window and the
    /// mail windows, with a toggle that shows or hides the Kleos pane of the window and keeps the choice.
    /// Office calls the callbacks named in the XML by name.
    /// </summary>
    [ComVisible(true)]
    public class KleosOutlookRibbon : IRibbonExtensibility
    {
        internal const string ToggleButtonId = "KleosToggle";

        private const string RibbonXml = "TelroVo.Core.KleosOutlookAddIn.KleosOutlookRibbon.xml";

        /// <summary>
        /// The ribbon XML for the Outlook window and the mail windows (read and compose); none elsewhere.
        /// </summary>
        public string GetCustomUI(string RibbonID)
        {
            switch (RibbonID)
            {
                case "Microsoft.Outlook.Explorer":
                case "Microsoft.Outlook.Mail.Read":
                case "Microsoft.Outlook.Mail.Compose":
                    return ResourceHelper.GetResourceText(RibbonXml);
                default:
                    return null;
            }
        }

        /// <summary>
        /// onLoad: the add-in keeps the ribbon to refresh the toggle.
        /// </summary>
        public void Ribbon_Load(IRibbonUI ribbonUI)
        {
            Globals.ThisAddIn._ribbon = ribbonUI;
        }

        /// <summary>
        /// Pressed while the pane of the window the ribbon belongs to is shown.
        /// </summary>
        public bool GetKleosPressed(IRibbonControl control)
        {
            var pane = ThisAddIn.FindOutlookExplorer(control.Context)?.TaskPane ?? ThisAddIn.FindOutlookInspector(control.Context)?.TaskPane;
            return pane?.Visible ?? false;
        }

        public void OnKleosToggle(IRibbonControl control, bool pressed)
        {
            ThisAddIn.SetAddinStatus(pressed);
            Globals.ThisAddIn.showHideItem(pressed);
        }
    }
}
