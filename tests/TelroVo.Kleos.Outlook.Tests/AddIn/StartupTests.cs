/*
 * Starts the host and checks the boot: the application and its environment exist, and the ribbon
 * is the one the add-in holds. The explorer gets a wrapper, both for the first window and for a
 * Sent Items window opened later, and an opened mail's inspector gets one too. No event handler
 * may have reported an error.
 */
using System.Threading.Tasks;
using TelroVo.Core.KleosOutlookAddIn;
using Xunit;

namespace TelroVo.Kleos.Outlook.Tests.AddIn
{
    [Collection(ServerCollection.Name)]
    public class StartupTests
    {
        [Fact]
        public async Task StartUpBootsTheApplicationAndWrapsTheOutlookWindows()
        {
            using (var host = new OutlookHost())
            {
                await host.Start();

                Assert.NotNull(host.Application);
                Assert.NotNull(host.Application.Enviroment);
                Assert.Same(host.Ribbon, host.AddIn._ribbon);
                Assert.NotNull(ThisAddIn.FindOutlookExplorer(host.Outlook.ActiveExplorer()));
                await host.Run(() => host.Outlook.OpenExplorer(host.SentItems));
                Assert.NotNull(ThisAddIn.FindOutlookExplorer(host.Outlook.ActiveExplorer()));
                var mail = host.NewMail("Draft");
                await host.Run(() => host.Outlook.OpenInspector(mail));
                // Wrapping the inspector is waited for, not asserted at once.
                await OutlookHost.Until(() => ThisAddIn.FindOutlookInspector(mail.GetInspector) != null);
                Assert.Empty(host.Outlook.EventHandlerErrors);
            }
        }
    }
}
