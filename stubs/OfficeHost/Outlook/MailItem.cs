// Plain stand-in of the Outlook object model (Microsoft.Office.Interop.Outlook) for running the add-in without
// its host: the mail item and what hangs off it (recipients, attachments, user properties), in memory.
//
// SaveAs does not write Outlook's binary MSG format: whatever the OlSaveAsType, it writes the mail as a MIME
// (RFC 822 / EML-like) text file: headers, plain and HTML body, attachments in base64 with their content ids, and
// the mail's PS_INTERNET_HEADERS named properties (such as X-KleosId) as X- headers. The Redemption stand-in
// (RDOSession.GetMessageFromMsgFile) reads that file back.
//
// Send() does what Outlook does for the add-in: it raises Application.ItemSend (Cancel honoured), stamps sender and
// SentOn, closes the mail's inspector if open, and moves the mail into the Sent Items folder of the sending
// account's store, which raises that folder's Items.ItemAdd with the same MailItem object.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Microsoft.Office.HostStandIn;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>The mail members the add-in reaches through the _MailItem interface.</summary>
    public interface _MailItem
    {
        string Subject { get; set; }

        string To { get; set; }

        string Body { get; set; }

        OlImportance Importance { get; set; }

        UserProperties UserProperties { get; }

        void Display(object Modal = null);
    }

    public class MailItem : _MailItem
    {
        /// <summary>Outlook's "no date" (1 January 4501), the SentOn of a mail that was not sent.</summary>
        internal static readonly DateTime NoDate = new DateTime(4501, 1, 1);

        private readonly OutlookInstance _instance;
        private string _body = string.Empty;
        private string _htmlBody = "<html><body></body></html>";
        private Inspector _inspector;
        private Folder _folder;
        private bool _sent;

        internal MailItem(OutlookInstance instance)
        {
            _instance = instance;
            Recipients = new Recipients(instance);
            Attachments = new Attachments();
            UserProperties = new UserProperties();
            PropertyAccessor = new PropertyAccessor();
            ConversationIndex = "01" + Guid.NewGuid().ToString("N").ToUpperInvariant() + DateTime.UtcNow.Ticks.ToString("X10").Substring(0, 10);
        }

        public Application Application => _instance.Application;

        /// <summary>Empty until the mail is saved, sent or moved into a folder.</summary>
        public string EntryID { get; private set; } = string.Empty;

        public string Subject { get; set; } = string.Empty;

        /// <summary>Plain-text body; setting it replaces the HTML body with the text as HTML.</summary>
        public string Body
        {
            get => _body;
            set
            {
                _body = value ?? string.Empty;
                _htmlBody = "<html><body>" + WebUtility.HtmlEncode(_body).Replace("\r\n", "\n").Replace("\n", "<br>\n") + "</body></html>";
            }
        }

        /// <summary>HTML body; setting it also sets Body to the text of the HTML.</summary>
        public string HTMLBody
        {
            get => _htmlBody;
            set
            {
                _htmlBody = value ?? string.Empty;
                _body = HtmlToText(_htmlBody);
            }
        }

        /// <summary>The display names of the To recipients, "; "-separated; setting it replaces the To recipients.</summary>
        public string To
        {
            get => string.Join("; ", Recipients.OfType<Recipient>().Where(r => r.Type == (int)OlMailRecipientType.olTo).Select(r => r.Name));
            set
            {
                Recipients.RemoveAll(r => r.Type == (int)OlMailRecipientType.olTo);
                foreach (var name in (value ?? string.Empty).Split(';').Select(s => s.Trim()).Where(s => s.Length > 0))
                {
                    Recipients.Add(name);
                }
            }
        }

        /// <summary>1 January 4501 until sent; a host may set it on a mail it delivers.</summary>
        public DateTime SentOn { get; set; } = NoDate;

        public OlImportance Importance { get; set; } = OlImportance.olImportanceNormal;

        /// <summary>Semicolon-separated category names, null when none.</summary>
        public string Categories { get; set; }

        /// <summary>Hex string; longer than 44 characters for a reply or a forward.</summary>
        public string ConversationIndex { get; set; }

        /// <summary>Set by Send from the sending account; a host sets it on a mail it delivers.</summary>
        public string SenderName { get; set; } = string.Empty;

        /// <summary>Set by Send from the sending account; a host sets it on a mail it delivers.</summary>
        public string SenderEmailAddress { get; set; } = string.Empty;

        /// <summary>The account to send with; null sends with the profile's first account.</summary>
        public Account SendUsingAccount { get; set; }

        public Recipients Recipients { get; }

        public Attachments Attachments { get; }

        public UserProperties UserProperties { get; }

        public PropertyAccessor PropertyAccessor { get; }

        /// <summary>The mail's inspector (the same object each time while it lives); it is not opened by this.</summary>
        public Inspector GetInspector => _inspector ?? (_inspector = new Inspector(_instance, this));

        /// <summary>Opens the mail in an inspector window, as Application.OpenInspector(this).</summary>
        public void Display(object Modal = null) => _instance.Application.OpenInspector(this);

        /// <summary>Saves the mail: an unsaved mail goes to the Drafts folder of the default store.</summary>
        public void Save()
        {
            if (_folder == null)
            {
                MoveTo(_instance.Session.DefaultAccount.DeliveryStore.GetDefaultFolder(OlDefaultFolders.olFolderDrafts));
            }
        }

        /// <summary>Writes the mail to the file as MIME text (see the top of this file), whatever the type.</summary>
        public void SaveAs(string Path, object Type = null)
        {
            MimeFile.Write(ToMessageData(), Path);
        }

        /// <summary>See the top of this file.</summary>
        public void Send()
        {
            if (_sent)
            {
                throw new COMException("The item has already been sent.");
            }

            if (Recipients.Count == 0)
            {
                throw new COMException("There must be at least one name or contact group in the To, Cc, or Bcc box.");
            }

            if (_instance.RaiseItemSend(this))
            {
                return;
            }

            var account = SendUsingAccount ?? _instance.Session.DefaultAccount;
            SenderName = account.UserName;
            SenderEmailAddress = account.SmtpAddress;
            SentOn = DateTime.Now;
            _sent = true;

            if (_inspector != null && _inspector.IsOpen)
            {
                _inspector.Close(OlInspectorClose.olDiscard);
            }

            MoveTo(account.DeliveryStore.GetDefaultFolder(OlDefaultFolders.olFolderSentMail));
        }

        /// <summary>
        /// Host side (Outlook's own Move): puts the mail into the folder, e.g. a received mail into the Inbox,
        /// which raises that folder's Items.ItemAdd. Returns the same mail.
        /// </summary>
        public MailItem Move(Folder DestFldr)
        {
            MoveTo(DestFldr ?? throw new ArgumentNullException(nameof(DestFldr)));
            return this;
        }

        internal void InspectorClosed(Inspector inspector)
        {
            if (ReferenceEquals(_inspector, inspector))
            {
                _inspector = null;
            }
        }

        internal void Delete()
        {
            _folder?.Items.Left(this);
            _folder = null;
        }

        internal MessageData ToMessageData()
        {
            var account = SendUsingAccount ?? _instance.Session.DefaultAccount;
            return new MessageData
            {
                Subject = Subject,
                Body = Body,
                HtmlBody = HTMLBody,
                SenderName = _sent || SenderEmailAddress.Length > 0 ? SenderName : account.UserName,
                SenderAddress = _sent || SenderEmailAddress.Length > 0 ? SenderEmailAddress : account.SmtpAddress,
                Date = SentOn == NoDate ? DateTime.Now : SentOn,
                Importance = Importance,
                Recipients = Recipients.OfType<Recipient>().Select(r => new RecipientData(r.Name, r.Address, r.Type)).ToList(),
                Attachments = Attachments.OfType<Attachment>().Select(a => a.ToData()).ToList(),
                Headers = PropertyAccessor.Values
                    .Where(p => p.Key.StartsWith(MimeFile.InternetHeadersPrefix, StringComparison.OrdinalIgnoreCase) && p.Value != null)
                    .Select(p => new KeyValuePair<string, string>(p.Key.Substring(MimeFile.InternetHeadersPrefix.Length), p.Value.ToString()))
                    .ToList(),
            };
        }

        private void MoveTo(Folder folder)
        {
            _folder?.Items.Left(this);
            _folder = folder;
            if (EntryID.Length == 0)
            {
                EntryID = _instance.NewId("AA");
            }

            folder.Items.Arrived(this);
        }

        private static string HtmlToText(string html)
        {
            var text = Regex.Replace(html, @"<(head|style|script)\b.*?</\1\s*>", string.Empty, RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<br\s*/?>|</(p|div|tr|li|h[1-6])\s*>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<[^>]*>", string.Empty);
            text = Regex.Replace(text, @"\r?\n", "\n");
            text = WebUtility.HtmlDecode(text).Replace('\u00A0', ' ');
            var lines = text.Split('\n').Select(l => Regex.Replace(l, @"[ \t]+", " ").Trim());
            text = Regex.Replace(string.Join("\r\n", lines), @"(\r\n){3,}", "\r\n\r\n");
            return text.Trim('\r', '\n');
        }
    }

    public class Recipients : IEnumerable
    {
        private readonly OutlookInstance _instance;
        private readonly List<Recipient> _items = new List<Recipient>();

        internal Recipients(OutlookInstance instance) => _instance = instance;

        public int Count => _items.Count;

        /// <summary>1-based, as Outlook's collections.</summary>
        public Recipient this[object Index] => _items[Convert.ToInt32(Index) - 1];

        /// <summary>Adds a To recipient from "address" or "Display Name &lt;address&gt;".</summary>
        public Recipient Add(string Name)
        {
            var match = Regex.Match(Name ?? string.Empty, @"^\s*""?(?<name>[^""<]*?)""?\s*<(?<address>[^>]+)>\s*$");
            var recipient = match.Success
                ? new Recipient(_instance, match.Groups["name"].Value.Length > 0 ? match.Groups["name"].Value : match.Groups["address"].Value, match.Groups["address"].Value, (int)OlMailRecipientType.olTo)
                : new Recipient(_instance, Name, Name, (int)OlMailRecipientType.olTo);
            _items.Add(recipient);
            return recipient;
        }

        /// <summary>True when every recipient has an SMTP address.</summary>
        public bool ResolveAll() => _items.All(r => r.Address != null && r.Address.Contains("@"));

        public IEnumerator GetEnumerator() => _items.ToList().GetEnumerator();

        internal void RemoveAll(Predicate<Recipient> match) => _items.RemoveAll(match);
    }

    public class Recipient
    {
        internal Recipient(OutlookInstance instance, string name, string address, int type)
        {
            Name = name;
            Type = type;
            EntryID = instance.NewId("EE");
            AddressEntry = new SmtpAddressEntry(name, address);
        }

        public string Name { get; }

        public string Address => AddressEntry.Address;

        public string EntryID { get; }

        /// <summary>An OlMailRecipientType value: 1 To, 2 CC, 3 BCC (0 for the current user).</summary>
        public int Type { get; set; }

        public AddressEntry AddressEntry { get; }
    }

    /// <summary>The address entry of a recipient: an SMTP entry ("SMTP"); set Type to "EX" for an Exchange user.</summary>
    internal sealed class SmtpAddressEntry : AddressEntry
    {
        private const string PrSmtpAddress = "http://schemas.microsoft.com/mapi/proptag/0x39FE001F";

        internal SmtpAddressEntry(string name, string address)
        {
            Name = name;
            Address = address;
            Type = "SMTP";
            PropertyAccessor = new PropertyAccessor(tag => PropertyAccessor.Is(tag, PrSmtpAddress) ? SmtpAddress : null);
            SmtpAddress = address;
        }

        public string Address { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }

        public OlAddressEntryUserType AddressEntryUserType =>
            Type == "EX" ? OlAddressEntryUserType.olExchangeUserAddressEntry : OlAddressEntryUserType.olSmtpAddressEntry;

        public PropertyAccessor PropertyAccessor { get; }

        internal string SmtpAddress { get; }

        public ExchangeUser GetExchangeUser() => Type == "EX" ? new ExchangeUser(SmtpAddress) : null;
    }

    public class ExchangeUser
    {
        internal ExchangeUser(string primarySmtpAddress) => PrimarySmtpAddress = primarySmtpAddress;

        public string PrimarySmtpAddress { get; }
    }

    public class Attachments : IEnumerable
    {
        private readonly List<Attachment> _items = new List<Attachment>();

        internal Attachments()
        {
        }

        public int Count => _items.Count;

        /// <summary>1-based, as Outlook's collections.</summary>
        public Attachment this[object Index] => _items[Convert.ToInt32(Index) - 1];

        /// <summary>
        /// Attaches a copy of the file at Source (a path); Type is an OlAttachmentType (olByValue when missing),
        /// DisplayName a string (the file name when missing). Position is ignored.
        /// </summary>
        public Attachment Add(object Source, object Type = null, object Position = null, object DisplayName = null)
        {
            if (!(Source is string path))
            {
                throw new ArgumentException("The Outlook stand-in attaches files only (Source must be a path).", nameof(Source));
            }

            var attachment = new Attachment(
                _items.Count + 1,
                System.IO.Path.GetFileName(path),
                DisplayName as string,
                Type is OlAttachmentType type ? type : OlAttachmentType.olByValue,
                File.ReadAllBytes(path));
            _items.Add(attachment);
            return attachment;
        }

        public IEnumerator GetEnumerator() => _items.ToList().GetEnumerator();
    }

    public class Attachment
    {
        /// <summary>PR_ATTACH_CONTENT_ID: always present on an attachment here, empty unless set.</summary>
        internal const string ContentIdTag = "http://schemas.microsoft.com/mapi/proptag/0x3712001F";

        private readonly byte[] _content;

        internal Attachment(int index, string fileName, string displayName, OlAttachmentType type, byte[] content)
        {
            Index = index;
            FileName = fileName;
            DisplayName = string.IsNullOrEmpty(displayName) ? fileName : displayName;
            Type = type;
            _content = content;
            PropertyAccessor = new PropertyAccessor(tag => PropertyAccessor.Is(tag, ContentIdTag) ? string.Empty : null);
        }

        public int Index { get; }

        public string FileName { get; }

        public string DisplayName { get; set; }

        /// <summary>Empty: only linked attachments have a path in Outlook.</summary>
        public string PathName => string.Empty;

        public int Size => _content.Length;

        public OlAttachmentType Type { get; }

        public PropertyAccessor PropertyAccessor { get; }

        /// <summary>Writes the attached file's content to Path.</summary>
        public void SaveAsFile(string Path) => File.WriteAllBytes(Path, _content);

        internal AttachmentData ToData() =>
            new AttachmentData(FileName, DisplayName, (string)PropertyAccessor.GetProperty(ContentIdTag), _content);
    }

    public class UserProperties : IEnumerable
    {
        private readonly List<UserProperty> _items = new List<UserProperty>();

        internal UserProperties()
        {
        }

        public int Count => _items.Count;

        /// <summary>By name (null when there is none) or by 1-based index.</summary>
        public UserProperty this[object Index] => Index is string name ? Find(name) : _items[Convert.ToInt32(Index) - 1];

        public UserProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields = null, object DisplayFormat = null)
        {
            var property = new UserProperty(Name, Type);
            _items.Add(property);
            return property;
        }

        /// <summary>The property with that name, or null.</summary>
        public UserProperty Find(string Name, object Custom = null) =>
            _items.FirstOrDefault(p => string.Equals(p.Name, Name, StringComparison.OrdinalIgnoreCase));

        /// <summary>Removes the property at the 1-based index.</summary>
        public void Remove(int Index) => _items.RemoveAt(Index - 1);

        public IEnumerator GetEnumerator() => _items.ToList().GetEnumerator();
    }

    public class UserProperty
    {
        internal UserProperty(string name, OlUserPropertyType type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; }

        public OlUserPropertyType Type { get; }

        public object Value { get; set; }
    }
}
