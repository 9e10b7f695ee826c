/*
 * Opens a new mail in an inspector, waits until the add-in has wrapped that inspector, then calls
 * SendMail on the application's environment view model and expects the mail to be among Sent
 * Items.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Office.Interop.Outlook;
using TelroVo.Core.KleosOutlookAddIn;
using Xunit;

namespace TelroVo.Kleos.Outlook.Tests.AddIn
{
    [Collection(ServerCollection.Name)]
    public class PaneSendTests
    {
        /// <summary>
        /// "Send" in the pane of a mail window (IEnviromentViewModel.SendMail) sends the mail open in that window.
        /// </summary>
        [Fact]
        public async Task SendFromThePaneSendsTheMailOfTheActiveMailWindow()
        {
            using (var host = new OutlookHost())
            {
                await host.Start();
                var mail = host.NewMail("From the pane");
                await host.Run(() => host.Outlook.OpenInspector(mail));
                // The wait keeps SendMail from running before the add-in has a wrapper for this
                // inspector.
                await OutlookHost.Until(() => ThisAddIn.FindOutlookInspector(mail.GetInspector) != null);

                await host.Run(() => host.Application.Enviroment.SendMail(null, 1001, 2001));

                Assert.Contains(mail, host.SentItems.Items.OfType<MailItem>());
            }
        }
    }
}
