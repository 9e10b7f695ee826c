// Part of the plain stand-in of Outlook and Redemption for running the add-in without its host: the one file
// format the stand-in writes for a saved mail (MailItem.SaveAs, RDOMail.SaveAs) and reads back
// (RDOSession.GetMessageFromMsgFile). It is MIME text (RFC 822 / EML-like), not Outlook's binary MSG format:
//   From / To / Cc / Bcc / Subject / Date / Importance / X-... headers (non-ASCII as RFC 2047 encoded words),
//   multipart/mixed: a multipart/alternative with text/plain and text/html (UTF-8, base64),
//   then one base64 part per attachment, with its file name and Content-ID.
// The reader understands what the writer writes (and plain single-part or base64/quoted-printable messages).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Outlook;

namespace Microsoft.Office.HostStandIn
{
    internal sealed class RecipientData
    {
        public RecipientData(string name, string address, int type)
        {
            Name = name;
            Address = address;
            Type = type;
        }

        public string Name { get; }

        public string Address { get; }

        /// <summary>An OlMailRecipientType value.</summary>
        public int Type { get; }
    }

    internal sealed class AttachmentData
    {
        public AttachmentData(string fileName, string displayName, string contentId, byte[] content)
        {
            FileName = fileName;
            DisplayName = displayName;
            ContentId = contentId ?? string.Empty;
            Content = content;
        }

        public string FileName { get; }

        public string DisplayName { get; }

        public string ContentId { get; }

        public byte[] Content { get; }
    }

    /// <summary>A mail as saved in a file.</summary>
    internal sealed class MessageData
    {
        public string Subject { get; set; } = string.Empty;

        public string Body { get; set; } = string.Empty;

        public string HtmlBody { get; set; } = string.Empty;

        public string SenderName { get; set; } = string.Empty;

        public string SenderAddress { get; set; } = string.Empty;

        public DateTime Date { get; set; }

        public OlImportance Importance { get; set; } = OlImportance.olImportanceNormal;

        public List<RecipientData> Recipients { get; set; } = new List<RecipientData>();

        public List<AttachmentData> Attachments { get; set; } = new List<AttachmentData>();

        /// <summary>Extra X- headers, e.g. X-KleosId.</summary>
        public List<KeyValuePair<string, string>> Headers { get; set; } = new List<KeyValuePair<string, string>>();
    }

    internal static class MimeFile
    {
        /// <summary>Named properties in this set (PS_INTERNET_HEADERS) are written as headers, as Outlook sends them.</summary>
        internal const string InternetHeadersPrefix = "http://schemas.microsoft.com/mapi/string/{00020386-0000-0000-C000-000000000046}/";

        private static readonly string[] StandardHeaders = { "From", "To", "Cc", "Bcc", "Subject", "Date", "Importance", "MIME-Version", "Content-Type", "Content-Transfer-Encoding" };

        public static void Write(MessageData message, string path)
        {
            var mixed = "=_mixed_" + Guid.NewGuid().ToString("N");
            var alternative = "=_alt_" + Guid.NewGuid().ToString("N");
            var text = new StringBuilder();

            text.Append("From: ").Append(FormatAddress(message.SenderName, message.SenderAddress)).Append("\r\n");
            foreach (var (header, type) in new[] { ("To", OlMailRecipientType.olTo), ("Cc", OlMailRecipientType.olCC), ("Bcc", OlMailRecipientType.olBCC) })
            {
                var list = message.Recipients.Where(r => r.Type == (int)type).Select(r => FormatAddress(r.Name, r.Address)).ToList();
                if (list.Count > 0)
                {
                    text.Append(header).Append(": ").Append(string.Join(", ", list)).Append("\r\n");
                }
            }

            text.Append("Subject: ").Append(EncodeWord(message.Subject)).Append("\r\n");
            text.Append("Date: ").Append(new DateTimeOffset(message.Date).ToString("ddd, dd MMM yyyy HH:mm:ss ", System.Globalization.CultureInfo.InvariantCulture))
                .Append(new DateTimeOffset(message.Date).ToString("zzz", System.Globalization.CultureInfo.InvariantCulture).Replace(":", string.Empty)).Append("\r\n");
            text.Append("Importance: ").Append(message.Importance == OlImportance.olImportanceHigh ? "High" : message.Importance == OlImportance.olImportanceLow ? "Low" : "Normal").Append("\r\n");
            foreach (var header in message.Headers)
            {
                text.Append(header.Key).Append(": ").Append(EncodeWord(header.Value)).Append("\r\n");
            }

            text.Append("MIME-Version: 1.0\r\n");
            text.Append("Content-Type: multipart/mixed; boundary=\"").Append(mixed).Append("\"\r\n\r\n");

            text.Append("--").Append(mixed).Append("\r\n");
            text.Append("Content-Type: multipart/alternative; boundary=\"").Append(alternative).Append("\"\r\n\r\n");
            AppendPart(text, alternative, "text/plain; charset=utf-8", null, Encoding.UTF8.GetBytes(message.Body ?? string.Empty));
            AppendPart(text, alternative, "text/html; charset=utf-8", null, Encoding.UTF8.GetBytes(message.HtmlBody ?? string.Empty));
            text.Append("--").Append(alternative).Append("--\r\n\r\n");

            foreach (var attachment in message.Attachments)
            {
                var headers = "Content-Disposition: attachment; filename=\"" + EncodeWord(attachment.FileName) + "\"\r\n";
                if (!string.IsNullOrEmpty(attachment.DisplayName) && attachment.DisplayName != attachment.FileName)
                {
                    headers += "Content-Description: " + EncodeWord(attachment.DisplayName) + "\r\n";
                }

                if (!string.IsNullOrEmpty(attachment.ContentId))
                {
                    headers += "Content-ID: <" + attachment.ContentId + ">\r\n";
                }

                AppendPart(text, mixed, "application/octet-stream; name=\"" + EncodeWord(attachment.FileName) + "\"", headers, attachment.Content);
            }

            text.Append("--").Append(mixed).Append("--\r\n");
            File.WriteAllText(path, text.ToString(), new UTF8Encoding(false));
        }

        /// <summary>
        /// Read rebuilds a mail only from what Write puts in headers and parts: subject, sender,
        /// recipients, date, importance, X- headers, the two bodies and attachments. Any other item
        /// property does not survive a save and reload here, whereas an Outlook MSG file stores the
        /// item's MAPI properties.
        /// </summary>
        public static MessageData Read(string path)
        {
            var entity = Entity.Parse(File.ReadAllText(path, Encoding.UTF8));
            var message = new MessageData
            {
                Subject = entity.Header("Subject") ?? string.Empty,
                Importance = ParseImportance(entity.Header("Importance")),
                Date = DateTimeOffset.TryParse(Regex.Replace(entity.Header("Date") ?? string.Empty, @"^\w{3},\s*", string.Empty), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var date)
                    ? date.LocalDateTime
                    : DateTime.MinValue,
            };

            var from = ParseAddresses(entity.RawHeader("From")).FirstOrDefault();
            message.SenderName = from.name ?? string.Empty;
            message.SenderAddress = from.address ?? string.Empty;
            foreach (var (header, type) in new[] { ("To", OlMailRecipientType.olTo), ("Cc", OlMailRecipientType.olCC), ("Bcc", OlMailRecipientType.olBCC) })
            {
                message.Recipients.AddRange(ParseAddresses(entity.RawHeader(header)).Select(a => new RecipientData(a.name, a.address, (int)type)));
            }

            message.Headers = entity.Headers
                .Where(h => !StandardHeaders.Contains(h.Key, StringComparer.OrdinalIgnoreCase) && h.Key.StartsWith("X-", StringComparison.OrdinalIgnoreCase))
                .Select(h => new KeyValuePair<string, string>(h.Key, DecodeWords(h.Value)))
                .ToList();

            foreach (var leaf in entity.Leaves())
            {
                var disposition = leaf.Header("Content-Disposition") ?? string.Empty;
                var contentType = leaf.Header("Content-Type") ?? "text/plain";
                var isAttachment = disposition.StartsWith("attachment", StringComparison.OrdinalIgnoreCase) || leaf.Header("Content-ID") != null
                    || !contentType.StartsWith("text/", StringComparison.OrdinalIgnoreCase);
                if (!isAttachment && contentType.StartsWith("text/html", StringComparison.OrdinalIgnoreCase))
                {
                    message.HtmlBody = leaf.Text();
                }
                else if (!isAttachment)
                {
                    message.Body = leaf.Text();
                }
                else
                {
                    var fileName = Parameter(disposition, "filename") ?? Parameter(contentType, "name") ?? "attachment";
                    message.Attachments.Add(new AttachmentData(
                        fileName,
                        leaf.Header("Content-Description") ?? fileName,
                        (leaf.Header("Content-ID") ?? string.Empty).Trim().Trim('<', '>'),
                        leaf.Content()));
                }
            }

            return message;
        }

        private static void AppendPart(StringBuilder text, string boundary, string contentType, string extraHeaders, byte[] content)
        {
            text.Append("--").Append(boundary).Append("\r\n");
            text.Append("Content-Type: ").Append(contentType).Append("\r\n");
            text.Append(extraHeaders ?? string.Empty);
            text.Append("Content-Transfer-Encoding: base64\r\n\r\n");
            var base64 = Convert.ToBase64String(content);
            for (int i = 0; i < base64.Length; i += 76)
            {
                text.Append(base64, i, Math.Min(76, base64.Length - i)).Append("\r\n");
            }

            text.Append("\r\n");
        }

        private static string FormatAddress(string name, string address)
        {
            if (string.IsNullOrEmpty(name) || name == address)
            {
                return "<" + address + ">";
            }

            return (IsPlainAscii(name) ? "\"" + name.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"" : EncodeWord(name)) + " <" + address + ">";
        }

        private static List<(string name, string address)> ParseAddresses(string value)
        {
            var result = new List<(string name, string address)>();
            if (string.IsNullOrWhiteSpace(value))
            {
                return result;
            }

            foreach (Match match in Regex.Matches(value, @"\s*(?:""(?<qname>(?:\\.|[^""\\])*)""|(?<name>[^,<""]*?))\s*<(?<address>[^>]*)>\s*(?:,|$)|\s*(?<bare>[^,<>""\s]+)\s*(?:,|$)"))
            {
                if (match.Groups["bare"].Success)
                {
                    result.Add((match.Groups["bare"].Value, match.Groups["bare"].Value));
                    continue;
                }

                var name = match.Groups["qname"].Success
                    ? Regex.Replace(match.Groups["qname"].Value, @"\\(.)", "$1")
                    : DecodeWords(match.Groups["name"].Value.Trim());
                var address = match.Groups["address"].Value.Trim();
                result.Add((name.Length > 0 ? name : address, address));
            }

            return result;
        }

        private static OlImportance ParseImportance(string value)
        {
            switch ((value ?? string.Empty).Trim().ToLowerInvariant())
            {
                case "high": return OlImportance.olImportanceHigh;
                case "low": return OlImportance.olImportanceLow;
                default: return OlImportance.olImportanceNormal;
            }
        }

        private static string Parameter(string headerValue, string name)
        {
            var match = Regex.Match(headerValue ?? string.Empty, @"(?:^|;)\s*" + Regex.Escape(name) + @"\s*=\s*(?:""(?<v>[^""]*)""|(?<v>[^;\s]+))", RegexOptions.IgnoreCase);
            return match.Success ? DecodeWords(match.Groups["v"].Value) : null;
        }

        private static bool IsPlainAscii(string value) => value.All(c => c >= 32 && c < 127);

        private static string EncodeWord(string value)
        {
            value = value ?? string.Empty;
            return IsPlainAscii(value) ? value : "=?utf-8?B?" + Convert.ToBase64String(Encoding.UTF8.GetBytes(value)) + "?=";
        }

        private static string DecodeWords(string value) =>
            Regex.Replace(value ?? string.Empty, @"=\?(?<charset>[^?]+)\?(?<enc>[BbQq])\?(?<text>[^?]*)\?=", m =>
            {
                var encoding = Encoding.GetEncoding(m.Groups["charset"].Value);
                var bytes = m.Groups["enc"].Value.ToUpperInvariant() == "B"
                    ? Convert.FromBase64String(m.Groups["text"].Value)
                    : QuotedPrintable(m.Groups["text"].Value.Replace('_', ' '));
                return encoding.GetString(bytes);
            });

        private static byte[] QuotedPrintable(string text)
        {
            var bytes = new List<byte>();
            text = Regex.Replace(text, @"=\r?\n", string.Empty);
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '=' && i + 2 < text.Length && Uri.IsHexDigit(text[i + 1]) && Uri.IsHexDigit(text[i + 2]))
                {
                    bytes.Add(Convert.ToByte(text.Substring(i + 1, 2), 16));
                    i += 2;
                }
                else
                {
                    bytes.AddRange(Encoding.UTF8.GetBytes(text[i].ToString()));
                }
            }

            return bytes.ToArray();
        }

        /// <summary>One MIME entity: its headers and either its body or its parts.</summary>
        private sealed class Entity
        {
            private string _body;

            public List<KeyValuePair<string, string>> Headers { get; } = new List<KeyValuePair<string, string>>();

            public List<Entity> Parts { get; } = new List<Entity>();

            public static Entity Parse(string text)
            {
                text = text.Replace("\r\n", "\n");
                var entity = new Entity();
                var split = text.IndexOf("\n\n", StringComparison.Ordinal);
                var headerText = split < 0 ? text : text.Substring(0, split);
                entity._body = split < 0 ? string.Empty : text.Substring(split + 2);

                foreach (var line in Regex.Replace(headerText, @"\n[ \t]+", " ").Split('\n'))
                {
                    var colon = line.IndexOf(':');
                    if (colon > 0)
                    {
                        entity.Headers.Add(new KeyValuePair<string, string>(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim()));
                    }
                }

                var boundary = Parameter(entity.Header("Content-Type"), "boundary");
                if (boundary != null && (entity.Header("Content-Type") ?? string.Empty).StartsWith("multipart/", StringComparison.OrdinalIgnoreCase))
                {
                    var sections = Regex.Split(entity._body, "^--" + Regex.Escape(boundary) + "(?:--)?[ \t]*$", RegexOptions.Multiline);
                    // sections[0] is the preamble, the last one the epilogue.
                    for (int i = 1; i < sections.Length - 1; i++)
                    {
                        entity.Parts.Add(Parse(sections[i].TrimStart('\n')));
                    }
                }

                return entity;
            }

            /// <summary>The header's value with encoded words decoded, or null.</summary>
            public string Header(string name)
            {
                var raw = RawHeader(name);
                return raw == null ? null : DecodeWords(raw);
            }

            /// <summary>The header's value as written (address lists are split before their names are decoded).</summary>
            public string RawHeader(string name) =>
                Headers.Where(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase)).Select(h => h.Value).FirstOrDefault();

            public IEnumerable<Entity> Leaves() => Parts.Count == 0 ? new[] { this } : Parts.SelectMany(p => p.Leaves());

            public byte[] Content()
            {
                switch ((Header("Content-Transfer-Encoding") ?? string.Empty).Trim().ToLowerInvariant())
                {
                    case "base64":
                        return Convert.FromBase64String(Regex.Replace(_body, @"\s", string.Empty));
                    case "quoted-printable":
                        return QuotedPrintable(_body);
                    default:
                        return Encoding.UTF8.GetBytes(_body.TrimEnd('\n'));
                }
            }

            public string Text()
            {
                var charset = Parameter(Header("Content-Type"), "charset") ?? "utf-8";
                return Encoding.GetEncoding(charset).GetString(Content());
            }
        }
    }
}
