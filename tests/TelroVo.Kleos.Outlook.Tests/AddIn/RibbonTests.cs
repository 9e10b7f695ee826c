using System.Threading.Tasks;
using Microsoft.Office.Core;
using TelroVo.Core.KleosOutlookAddIn;
using Xunit;

namespace TelroVo.Kleos.Outlook.Tests.AddIn
{
    [Collection(ServerCollection.Name)]
    public class RibbonTests
    {
        /// <summary>
        /// The ribbon is loaded for the Outlook window and its toggle keeps the user's choice to show the pane
        /// (IsKleosAddinEnabled), read back from the saved user settings.
        /// </summary>
        [Fact]
        public async Task TheToggleKeepsTheChoiceToShowThePane()
        {
            using (var host = new OutlookHost())
            {
                await host.Start();
                Assert.Same(host.Ribbon, host.AddIn._ribbon);
                var toggle = new RibbonControl("KleosToggle", host.Outlook.ActiveExplorer());

                await host.Run(() => host.RibbonExtensibility.OnKleosToggle(toggle, false));
                TelroVo.Core.KleosOutlookAddIn.Properties.Settings.Default.Reload();
                Assert.False(TelroVo.Core.KleosOutlookAddIn.Properties.Settings.Default.IsKleosAddinEnabled);

                await host.Run(() => host.RibbonExtensibility.OnKleosToggle(toggle, true));
                TelroVo.Core.KleosOutlookAddIn.Properties.Settings.Default.Reload();
                Assert.True(TelroVo.Core.KleosOutlookAddIn.Properties.Settings.Default.IsKleosAddinEnabled);
            }
        }
    }
}
