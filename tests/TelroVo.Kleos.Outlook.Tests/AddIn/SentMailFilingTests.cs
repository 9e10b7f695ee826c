using System.IO;
using System.Runtime.InteropServices;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Office.Interop.Outlook;
using TelroVo.Core.KleosOutlookAddIn.AddinHelpers;
using TelroVo.Core.Outlook.Model;
using Xunit;

namespace TelroVo.Kleos.Outlook.Tests.AddIn
{
    [Collection(ServerCollection.Name)]
    public class SentMailFilingTests
    {
        /// <summary>
        /// A page sends the mail through its MailItemWrappedInfo with the filing callback; when the sent copy reaches
        /// Sent Items the add-in saves it, runs the callback with the saved file and catalogues the copy.
        /// </summary>
        [Fact]
        public async Task AMailSentWithTheFilingCallbackIsFiledWhenItsCopyArrives()
        {
            using (var host = new OutlookHost())
            {
                await host.Start();
                var mail = host.NewMail("Offer 1001");
                string savedCopy = null;

                await host.Run(() =>
                {
                    var info = new MailHelper(mail).GetMailInfo(new RecipientInfo { Email = "anna@demofirm.it", Type = RecipientTypeInfo.FROM }, null, null, null, null);
                    info.MailItemWrappedInfo.SendMail(info, sent =>
                    {
                        savedCopy = sent.MailItemWrappedInfo.Path;
                        return Task.FromResult(File.Exists(savedCopy) && sent.TO.Single().Email == "marco@demofirm.it");
                    }, null);
                });

                await OutlookHost.Until(() => mail.Categories != null);
                Assert.Contains(mail, host.SentItems.Items.OfType<MailItem>());
                Assert.Equal("Filed in Kleos", mail.Categories);
                Assert.Contains("Offer 1001", File.ReadAllText(savedCopy));
                Assert.Empty(host.AddIn.MailInSending);
            }
        }

        /// <summary>A send that fails reaches the page, and no filing is left waiting for a copy that never comes.</summary>
        [Fact]
        public async Task ASendThatFailsIsReportedAndLeavesNothingPending()
        {
            using (var host = new OutlookHost())
            {
                await host.Start();
                var mail = (MailItem)host.Outlook.CreateItem(OlItemType.olMailItem);
                mail.Subject = "No recipient";

                await Assert.ThrowsAsync<COMException>(() => host.Run(() =>
                {
                    var info = new MailHelper(mail).GetMailInfo(new RecipientInfo { Email = "anna@demofirm.it", Type = RecipientTypeInfo.FROM }, null, null, null, null);
                    info.MailItemWrappedInfo.SendMail(info, sent => Task.FromResult(true), null);
                }));
                Assert.Empty(host.AddIn.MailInSending);
            }
        }
    }
}
