// Plain stand-in of Redemption (the Outlook/MAPI library the add-in loads from Redemption.dll/Redemption64.dll) for
// running the add-in without its host: the members the add-in calls, working on the stand-in's in-memory mails and
// on the MIME files MailItem.SaveAs writes (see Internal/MimeFile.cs). No DLL is loaded: the DllLocation paths are
// only kept.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Office.HostStandIn;
using Microsoft.Office.Interop.Outlook;

namespace Redemption
{
    public enum rdoSaveAsType
    {
        olRFC822_Outlook = 1024
    }

    public static class RedemptionLoader
    {
        public static string DllLocation64Bit { get; set; }

        public static string DllLocation32Bit { get; set; }

        public static RDOSession new_RDOSession() => new RDOSession();

        public static SafeExplorer new_SafeExplorer() => new SafeExplorer();
    }

    public interface IRDOSession
    {
        RDOMail GetMessageFromMsgFile(string FileName);
    }

    public class RDOSession : IRDOSession
    {
        internal RDOSession()
        {
        }

        /// <summary>The RDO view of an Outlook MailItem (a snapshot of its recipients and attachments).</summary>
        public RDOMail GetRDOObjectFromOutlookObject(object OutlookObject)
        {
            var mail = OutlookObject as MailItem ?? throw new ArgumentException("The Redemption stand-in knows Outlook mail items only.", nameof(OutlookObject));
            return new RDOMail(mail.ToMessageData(), null, mail);
        }

        /// <summary>Opens a mail file written by MailItem.SaveAs or RDOMail.SaveAs.</summary>
        public RDOMail GetMessageFromMsgFile(string FileName) => new RDOMail(MimeFile.Read(FileName), FileName, null);
    }

    public class RDOMail
    {
        private readonly MessageData _message;
        private readonly string _file;
        private readonly MailItem _mail;

        internal RDOMail(MessageData message, string file, MailItem mail)
        {
            _message = message;
            _file = file;
            _mail = mail;
            Recipients = new RDORecipients(message.Recipients.Select(r => new RDORecipient(r.Address)));
            Attachments = new RDOAttachments(message.Attachments.Select(a => new RDOAttachment(a.ContentId, a.Content)));
        }

        public RDORecipients Recipients { get; }

        public RDOAttachments Attachments { get; }

        /// <summary>Writes the mail as MIME text (olRFC822_Outlook: an .eml file).</summary>
        public void SaveAs(string Path, rdoSaveAsType Type) => MimeFile.Write(_message, Path);

        /// <summary>Deletes the message: the file it was opened from, or the Outlook mail from its folder.</summary>
        public void Delete()
        {
            if (_file != null)
            {
                File.Delete(_file);
            }

            _mail?.Delete();
        }
    }

    public class RDORecipients : IEnumerable
    {
        private readonly List<RDORecipient> _items;

        internal RDORecipients(IEnumerable<RDORecipient> items) => _items = items.ToList();

        public int Count => _items.Count;

        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    public class RDORecipient
    {
        internal RDORecipient(string address) => Address = address;

        public string Address { get; }

        /// <summary>The SMTP address (the stand-in's recipients are SMTP recipients).</summary>
        public string SMTPAddress => Address;

        /// <summary>True when the address is an SMTP address.</summary>
        public bool Resolve() => Address != null && Address.Contains("@");
    }

    public class RDOAttachments : IEnumerable
    {
        private readonly List<RDOAttachment> _items;

        internal RDOAttachments(IEnumerable<RDOAttachment> items) => _items = items.ToList();

        public int Count => _items.Count;

        /// <summary>1-based, as Redemption's collections.</summary>
        public RDOAttachment this[int Index] => _items[Index - 1];

        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    public class RDOAttachment
    {
        private readonly byte[] _content;

        internal RDOAttachment(string contentId, byte[] content)
        {
            ContentID = contentId;
            _content = content;
        }

        public string ContentID { get; }

        public void SaveAsFile(string FileName) => File.WriteAllBytes(FileName, _content);
    }

    /// <summary>Acts on an Outlook explorer window (Item).</summary>
    public class SafeExplorer
    {
        internal SafeExplorer()
        {
        }

        /// <summary>The Outlook Explorer to act on.</summary>
        public object Item { get; set; }

        /// <summary>Sends the explorer's inline response (MailItem.Send) and closes it (InlineResponseClose).</summary>
        public void ActiveInlineResponseSend()
        {
            var explorer = Item as Explorer ?? throw new InvalidOperationException("SafeExplorer.Item is not an Outlook explorer.");
            var response = explorer.ActiveInlineResponse ?? throw new InvalidOperationException("The explorer has no inline response.");
            response.Send();
            explorer.CloseInlineResponse();
        }
    }
}
