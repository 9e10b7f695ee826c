/*
 * Starts Outlook with the add-in on its UI thread, opens a new mail in an inspector and sends it
 * there, then checks that the mail reached Sent Items and that no event handler recorded an error.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Office.Interop.Outlook;
using Xunit;

namespace TelroVo.Kleos.Outlook.Tests.AddIn
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, never in parallel with each other.
    /// </summary>
    [Collection(ServerCollection.Name)]
    public class ItemSendTests
    {
        [Fact]
        public async Task AnOrdinaryMailIsSentWithoutQuestion()
        {
            using (var host = new OutlookHost())
            {
                await host.Start();
                var mail = host.NewMail("Ordinary");

                await host.Run(() =>
                {
                    host.Outlook.OpenInspector(mail);
                    mail.Send();
                });

                Assert.Contains(mail, host.SentItems.Items.OfType<MailItem>());
                Assert.Empty(host.Outlook.EventHandlerErrors);
            }
        }
    }
}
