using System;
using System.IO;
using System.Threading.Tasks;
using TelroVo.Core.KleosOutlookAddIn.AddinHelpers;
using Xunit;

namespace TelroVo.Kleos.Outlook.Tests.AddIn
{
    [Collection(ServerCollection.Name)]
    public class WordAsPdfTests
    {
        /// <summary>
        /// AddWordAsPdf prints the document to PDF and attaches the PDF when the printer has written it: the printer
        /// (here the test) writes it in pieces, and the mail gets the whole file.
        /// </summary>
        [Fact]
        public async Task ThePdfIsAttachedWholeOnceThePrinterHasWrittenIt()
        {
            using (var host = new OutlookHost())
            {
                await host.Start();
                var mail = host.NewMail("Offer 1001");
                var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
                var word = Path.Combine(folder, "Offer.docx");
                var pdf = Path.Combine(folder, "Offer.pdf");
                File.WriteAllText(word, "Offer");

                await host.Run(() => mail.AddWordAsPdf(word, pdf, "Offer.pdf#42\\" + pdf));
                using (var printer = new FileStream(pdf, FileMode.Create))
                {
                    printer.Write(new byte[] { 1, 2, 3 }, 0, 3);
                    printer.Flush();
                    await Task.Delay(1500);
                    printer.Write(new byte[] { 4, 5, 6 }, 0, 3);
                }

                await OutlookHost.Until(() => mail.Attachments.Count > 0);
                mail.Attachments[1].SaveAsFile(Path.Combine(folder, "attached"));
                Assert.Equal(6, new FileInfo(Path.Combine(folder, "attached")).Length);
                Directory.Delete(folder, true);
            }
        }
    }
}
