using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Tests.ViewModels
{
    /// <summary>
    /// The Outlook side of a mail, as 006 wraps it, working on real files: the mail is saved as an
    /// EML file, an attachment as a file with its name as content.
    /// </summary>
    public class TestMail : MailItemWrappedInfo
    {
        private readonly string _subject;
        private MailItemInfo _sending;
        private Func<MailItemInfo, Task<bool>> _onSent;

        public TestMail(string subject = "Test")
        {
            _subject = subject;
        }

        public List<RecipientInfo> Recipients { get; } = new List<RecipientInfo>();
        public List<Tuple<string, object>> Properties { get; } = new List<Tuple<string, object>>();
        public List<string> Attached { get; } = new List<string>();
        public List<string> Categories { get; } = new List<string>();
        public string Body { get; private set; } = "Regards";
        public bool Sent => _onSent != null;

        public override string Subject => _subject;
        public override IEnumerable<Tuple<string, object>> UserProperties => Properties;
        public override void AddRecipient(RecipientInfo recipient) => Recipients.Add(recipient);
        public override void ClearUserProperties() => Properties.Clear();
        public override string CatalogueMail(string categoryName) { Categories.Add(categoryName); return categoryName; }
        public override string SetBody(string body) => Body = body + "\n" + Body;

        public override string SaveOnDisk(MailFormat mailFormat, bool mailSent)
        {
            var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".eml");
            File.WriteAllText(path, "Subject: " + _subject + "\r\nTo: " + string.Join(", ", Recipients.ConvertAll(r => r.Email)) + "\r\n\r\n" + Body);
            return path;
        }

        public override string SaveAttachmentOnDisk(AttachmentsInfo attachmentInfo)
        {
            var path = System.IO.Path.GetTempFileName();
            File.WriteAllText(path, attachmentInfo.Name);
            return path;
        }

        /// <summary>"name#id\path": the file is attached under its name and removed, as 006 does.</summary>
        public override void AddAttachment(string path)
        {
            var cut = path.IndexOf('\\');
            var file = path.Substring(cut + 1);
            if (!File.Exists(file))
                return;
            Attached.Add(path.Substring(0, cut).Split('#')[0]);
            File.Delete(file);
        }

        public override void SendMail(MailItemInfo info, Func<MailItemInfo, Task<bool>> onMailSent, Action sendAction)
        {
            _sending = info;
            _onSent = onMailSent;
        }

        /// <summary>
        /// The sent copy reaches the sent folder: ThisAddIn saves it, runs the callback kept at sending
        /// and catalogues the copy when the callback answers true.
        /// </summary>
        public async Task<bool> Arrive()
        {
            SetPath(SaveOnDisk(_sending.MailFormat, true));
            var filed = await _onSent(_sending);
            if (filed)
                CatalogueMail(_sending.MailCategory ?? "Filed in Kleos");
            return filed;
        }

        public static MailItemInfo Received(int documentId = 0, string subject = "Test") =>
            new MailItemInfo { Subject = subject, EntryId = Guid.NewGuid().ToString("N"), DocumentId = documentId, MailFormat = MailFormat.EML, MailItemWrappedInfo = new TestMail(subject) };

        public static MailItemInfo Composed(string subject) =>
            new MailItemInfo { Subject = subject, EntryId = Guid.NewGuid().ToString("N"), IsNewMail = true, MailFormat = MailFormat.EML, MailItemWrappedInfo = new TestMail(subject) };
    }
}
