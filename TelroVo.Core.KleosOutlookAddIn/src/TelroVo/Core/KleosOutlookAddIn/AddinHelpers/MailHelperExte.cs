/*
 * Extension methods that read from and write to Outlook mail items through COM interop, with the
 * Redemption library and Word used where Outlook alone is not enough. The read side turns
 * recipients, address entries and attachments into RecipientInfo and AttachmentsInfo objects,
 * falling back to Redemption when Outlook gives no SMTP address, reports the current value of a
 * named field, and inlines cid images as base64. The write side sets subject, body, priority,
 * sender, recipients, categories and attachments; AddAttachment tags each attachment with an id
 * taken from its path, and GetPartialInfo reads that id back. SendMail writes a thread id and a
 * GUID property onto the mail and registers the caller's MailItemInfo in
 * Globals.ThisAddIn.MailInSending under that GUID before sending. Most property accessors and
 * enumerated recipients and attachments are released with ComObject.Release in finally blocks, and
 * most failures are logged and turned into empty or null results.
 */
extern alias HtmlAgilityPack;

using Microsoft.Office.Tools;
using Serilog;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Core.KleosOutlookAddIn.AddinHelpers
{
    /// <summary>
    /// Keeps no state of its own; the shared state it touches lives on Globals.ThisAddIn: the
    /// MailInSending map, the Outlook Application and the Windows Forms synchronization context.
    /// </summary>
    public static class MailHelperExte
    {
        /// <summary>
        /// Read through the address entry's PropertyAccessor in GetInfo(AddressEntry), only for
        /// Exchange entries that are neither local nor remote Exchange users.
        /// </summary>
        private const string PR_SMTP_ADDRESS = @"http://schemas.microsoft.com/mapi/proptag/0x39FE001E";
        /// <summary>
        /// Named property on each attachment: AddAttachment writes the id carried in the source
        /// path into it, and GetPartialInfo reads it back and parses it as an int.
        /// </summary>
        private const string ATT_CUSTOM_ID = @"http://schemas.microsoft.com/mapi/string/{00063005-0000-0000-C000-000000000046}/ID";
        private const string ATT_CID = @"http://schemas.microsoft.com/mapi/proptag/0x3712001F";
        /// <summary>
        /// Compared with AddressEntry.Type to choose the Exchange branch in GetInfo(AddressEntry).
        /// </summary>
        private const string EX = "EX";
        const string printer = "Microsoft Print to PDF";
        private const int OUTLOOKVERSIONE2010 = 14;
        /// <summary>
        /// Passed to ThreadIDManager both when writing and when reading the thread id, so the two
        /// calls use the same length.
        /// </summary>
        private const int MAX_THREADID_LENGTH = 36;

        /// <summary>
        /// A null mail returns false. Otherwise the mail counts as a reply or forward if either the
        /// conversation index test or the subject prefix test below matches.
        /// </summary>
        public static bool IsReplyOrForward(this Microsoft.Office.Interop.Outlook.MailItem mail)
        {
            if (mail == null) return false;
            //Gli elementi dei quali si è fatto il forward o quelli di risposta, presentano una proprietà del Thread prima
            //del 44° carattere che identifica un Thread se l'email proviene da un messaggio già in invio
            if (!string.IsNullOrEmpty(mail.ConversationIndex) && mail.ConversationIndex.Length > 44)
                return true;
            // The prefix test ignores case through ToUpperInvariant: "Re: offer" becomes "RE:
            // OFFER" and matches. A null subject skips the test and the method returns false.
            string upperSubject = mail.Subject?.ToUpperInvariant();
            if (upperSubject != null && (upperSubject.StartsWith("RE:") || upperSubject.StartsWith("FW:")))
                return true;
            return false;
        }

        /// <summary>
        /// Clear UserProperties of the MailItem
        /// </summary>
        /// <param name="mail"></param>
        public static void ClearUserProperties(this Microsoft.Office.Interop.Outlook.MailItem mail)
        {
            try
            {
                if (mail.UserProperties != null)
                {
                    // Count is read once because each Remove(1) shifts the remaining items down.
                    // With 3 properties, three Remove(1) calls empty the collection; a loop on the
                    // live Count with a rising index would skip some items.
                    int count = mail.UserProperties.Count;
                    for (int i = 0; i < count; i++)
                    {
                        mail.UserProperties.Remove(1); //1 base dell'itemCollection
                    }
                }
            }
            catch
            {
                // Any failure, including one partway through the loop, is only logged. The mail
                // may then keep some of its properties.
                Log.Error("Error during clear properties mail. It is possible if mail is deleted");
            }
        }
        /// <summary>
        /// Returns an SMTP address in one of three ways. For Exchange users and remote users it
        /// takes PrimarySmtpAddress. For other Exchange entries it reads PR_SMTP_ADDRESS. For
        /// non-Exchange entries it returns Address as it is. Every failure is logged and leaves the
        /// empty string.
        /// </summary>
        public static string GetInfo(this Microsoft.Office.Interop.Outlook.AddressEntry address)
        {
            string mailAddress = "";
            try
            {
                if (address != null)
                {
                    if (address.Type == EX/*Exchange*/)
                    {
                        if (address.AddressEntryUserType == Microsoft.Office.Interop.Outlook.OlAddressEntryUserType.olExchangeUserAddressEntry || address.AddressEntryUserType == Microsoft.Office.Interop.Outlook.OlAddressEntryUserType.olExchangeRemoteUserAddressEntry)
                        {
                            Microsoft.Office.Interop.Outlook.ExchangeUser exchangeUser = address.GetExchangeUser();
                            // A null ExchangeUser is turned into an exception. The catch below
                            // logs it, so the caller receives "".
                            if (exchangeUser != null)
                                mailAddress = exchangeUser.PrimarySmtpAddress;
                            else
                                throw new Exception("Mail address not found.");

                        }
                        else
                        {
                            Microsoft.Office.Interop.Outlook.PropertyAccessor propertyAccessor = null;
                            try
                            {
                                propertyAccessor = address.PropertyAccessor;
                                mailAddress = propertyAccessor.GetProperty(PR_SMTP_ADDRESS) as string;
                            }
                            finally
                            {
                                if (propertyAccessor != null)
                                {
                                    ComObject.Release(propertyAccessor);
                                }
                            }
                        }
                    }
                    else
                    {
                        mailAddress = address.Address;
                    }
                }
                else
                {
                    // A null address is also reported through the catch below, so callers receive
                    // "" rather than an exception.
                    throw new ArgumentNullException("The address parameter is null.");
                }
            }
            catch (Exception e)
            {
                Log.Error(e.ToString());
            }

            return mailAddress;
        }
        /// <summary>
        /// Builds one RecipientInfo per recipient whose Type equals typeRecipient and skips all
        /// other recipients. A null collection gives an empty list. When Outlook yields no email
        /// address, Redemption is tried through ResolveMailAddress.
        /// </summary>
        public static IList<RecipientInfo> GetInfo(this Microsoft.Office.Interop.Outlook.Recipients recipients, int typeRecipient, Microsoft.Office.Interop.Outlook.MailItem mailItem)
        {
            IList<RecipientInfo> recInfo = new List<RecipientInfo>();
            if (recipients != null)
            {
                foreach (Microsoft.Office.Interop.Outlook.Recipient recipient in recipients)
                {
                    try
                    {
                        if (recipient.Type == typeRecipient)
                        {
                            RecipientInfo ri = recipient.GetInfo();
                            // A null result means GetInfo(Recipient) failed and logged the
                            // failure. The recipient is left out, and the finally block still
                            // releases it.
                            if (ri == null)
                                continue;
                            if (string.IsNullOrEmpty(ri.Email))
                                ri.Email = ResolveMailAddress(mailItem, recipient);
                            recInfo.Add(ri);
                        }
                    }
                    finally
                    {
                        // Runs for every enumerated recipient, including those skipped by type or
                        // by continue, so each COM reference taken by the foreach is released.
                        ComObject.Release(recipient);
                    }
                }
            }
            return recInfo;
        }

        /// <summary>
        /// Fallback lookup. It loads Redemption next to this assembly, wraps the Outlook mail as an
        /// RDOMail, and finds the RDO recipient whose Address equals the Outlook recipient's
        /// Address. It returns that recipient's SMTPAddress once Resolve succeeds.
        /// </summary>
        private static string ResolveMailAddress(Microsoft.Office.Interop.Outlook.MailItem mailItem, Microsoft.Office.Interop.Outlook.Recipient recipient)
        {
            var mailAddress = "";
            try
            {
                // Builds the DLL locations from the folder of the executing assembly's CodeBase,
                // unescaped from URI form, so both the 32-bit and 64-bit Redemption DLLs are
                // looked up beside the add-in.
                string path = Path.GetDirectoryName(Uri.UnescapeDataString(new UriBuilder(Assembly.GetExecutingAssembly().CodeBase).Path));
                Redemption.RedemptionLoader.DllLocation64Bit = Path.Combine(path, "Redemption64.dll");
                Redemption.RedemptionLoader.DllLocation32Bit = Path.Combine(path, "Redemption.dll");
                Log.Verbose(Redemption.RedemptionLoader.DllLocation32Bit);
                Log.Verbose(Redemption.RedemptionLoader.DllLocation64Bit);
                var session = Redemption.RedemptionLoader.new_RDOSession();

                Redemption.RDOMail rdoMailItem = session.GetRDOObjectFromOutlookObject(mailItem);
                foreach (var r in rdoMailItem.Recipients)
                {
                    var rdoRecipient = r as Redemption.RDORecipient;
                    if (rdoRecipient != null)
                    {
                        // The addresses are compared case-insensitively through ToLower on both
                        // sides. A match that fails Resolve does not end the search; later
                        // recipients are still checked.
                        if (rdoRecipient.Address.ToLower() == recipient.Address.ToLower())
                        {
                            if (rdoRecipient.Resolve())
                            {
                                return rdoRecipient.SMTPAddress;
                            }
                        }
                    }
                }

                // When no recipient matches, this exception lands in the catch below, and the
                // method returns "".
                throw new Exception("Recipient not found.");
            }
            catch
            {
                Log.Error("Error while trying to get mail address through Redemption component.");
            }
            return mailAddress;
        }

        /// <summary>
        /// Combines the entry's SMTP address, the display name and the mapped type. Any exception,
        /// such as a missing AddressEntry, is logged and gives null, which the list builder skips.
        /// </summary>
        public static RecipientInfo GetInfo(this Microsoft.Office.Interop.Outlook.Recipient recipient)
        {
            try
            {
                return new RecipientInfo
                {
                    Email = recipient.AddressEntry.GetInfo(),
                    Name = recipient.Name,
                    Type = GetType(recipient.Type)
                };
            }
            catch
            {
                Log.Error("error retrieve recipient info");
                return null;
            }
        }
        /// <summary>
        /// Maps an Outlook recipient type number to RecipientTypeInfo. Only To, CC and BCC have
        /// their own cases; any other value, 0 included, becomes FROM.
        /// </summary>
        public static RecipientTypeInfo GetType(int type)
        {
            switch (type)
            {
                case (int)Microsoft.Office.Interop.Outlook.OlMailRecipientType.olTo:
                    return RecipientTypeInfo.TO;
                case (int)Microsoft.Office.Interop.Outlook.OlMailRecipientType.olCC:
                    return RecipientTypeInfo.CC;
                case (int)Microsoft.Office.Interop.Outlook.OlMailRecipientType.olBCC:
                    return RecipientTypeInfo.BCC;
                default:
                    return RecipientTypeInfo.FROM;
            }
        }

        /// <summary>
        /// Collects info for each attachment of the mail, leaving out those IsEmbeddedAttachment
        /// reports as inline images. An attachment is also left out when building its info throws
        /// or returns null. A null collection gives an empty list.
        /// </summary>
        public static IList<AttachmentsInfo> GetInfo(this Microsoft.Office.Interop.Outlook.Attachments attachments, Microsoft.Office.Interop.Outlook.MailItem mail)
        {
            IList<AttachmentsInfo> attInfo = new List<AttachmentsInfo>();
            if (attachments != null)
            {
                foreach (Microsoft.Office.Interop.Outlook.Attachment attachment in attachments)
                {
                    try
                    {
                        if (IsEmbeddedAttachment(attachment, mail))
                        {
                            continue;
                        }
                        AttachmentsInfo ai = attachment.GetInfo();
                        if (ai != null)
                        {
                            attInfo.Add(ai);
                        }
                    }
                    catch (System.Runtime.InteropServices.COMException)
                    {
                        // Both catch blocks skip the attachment in the same way: COM errors and
                        // any other exception, including one raised by IsEmbeddedAttachment, drop
                        // that attachment only.
                        continue;
                    }
                    catch
                    {
                        continue;
                    }
                    finally
                    {
                        // Releases every enumerated attachment, whether it was added, skipped or
                        // failed.
                        ComObject.Release(attachment);
                    }
                }
            }
            return attInfo;
        }

        /// <summary>
        /// Builds a lighter AttachmentsInfo that carries the ATT_CUSTOM_ID id instead of the Index.
        /// </summary>
        public static AttachmentsInfo GetPartialInfo(this Microsoft.Office.Interop.Outlook.Attachment attachment)
        {
            int id = 0;
            try
            {
                string stringId = GetPropertyFromAttachment(attachment, ATT_CUSTOM_ID);
                // A missing or non-numeric value leaves id at 0. For example, "42" written by
                // AddAttachment gives 42, and "" gives 0.
                int.TryParse(stringId, out id);
            }
            catch
            {
            }

            // Name and Description both take DisplayName, unlike GetInfo(Attachment), which takes
            // Name from FileName.
            AttachmentsInfo attInfo = new AttachmentsInfo
            {
                Name = attachment.DisplayName,
                Description = attachment.DisplayName,
                Size = attachment.Size,
                Type = attachment.Type.ToString(),
                ID = id
            };
            try
            {
                // PathName can raise a COM error for some attachment kinds. The error only leaves
                // Path unset.
                attInfo.Path = attachment.PathName;
            }
            catch (System.Runtime.InteropServices.COMException)
            {
            }

            return attInfo;
        }

        /// <summary>
        /// Reads one property through a temporary PropertyAccessor and releases the accessor. Any
        /// failure, including a value that cannot become a string, returns string.Empty.
        /// </summary>
        public static string GetPropertyFromAttachment(this Microsoft.Office.Interop.Outlook.Attachment attachment, string property)
        {
            string ret = string.Empty;
            Microsoft.Office.Interop.Outlook.PropertyAccessor accessor = null;
            try
            {
                accessor = attachment.PropertyAccessor;
                ret = accessor.GetProperty(property);
            }
            catch
            {
            }
            finally
            {
                if (accessor != null)
                {
                    ComObject.Release(accessor);
                }
            }
            return ret;
        }

        private static Int64 ParseEMLSize()
        {
            return 0;
        }

        /// <summary>
        /// Reports an attachment as an inline image only when the property read into contentId is
        /// non-empty and the HTML body refers to the attachment. The body refers to it either
        /// through an img tag containing "cid:" plus its FileName, or through an exact src="cid:"
        /// plus contentId. Exceptions from reading the property propagate to the caller.
        /// </summary>
        private static bool IsEmbeddedAttachment(Microsoft.Office.Interop.Outlook.Attachment attachment, Microsoft.Office.Interop.Outlook.MailItem mail)
        {
            Microsoft.Office.Interop.Outlook.PropertyAccessor acc = null;
            string contentId = null;
            try
            {
                acc = attachment.PropertyAccessor;
                contentId = (string)acc.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x3712001E");
            }
            finally
            {
                if (acc != null)
                {
                    ComObject.Release(acc);
                }
            }
            if (!string.IsNullOrEmpty(contentId))
            {
                // The lazy ".+?" with Singleline captures each img tag up to its first ">", even
                // when the tag spans several lines.
                Regex regex = new Regex("<img .+?>", RegexOptions.Singleline | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
                MatchCollection matches = regex.Matches(mail.HTMLBody);
                // Matches by file name anywhere inside a tag, ignoring case. For example, FileName
                // "logo.png" matches <img src="cid:logo.png@01AB">.
                bool cidFound = matches.OfType<Match>().Select(p => p.Value).Where<string>(p => p.IndexOf("cid:" + attachment.FileName, StringComparison.InvariantCultureIgnoreCase) >= 0).Any();

                // Checked as an exact, case-sensitive substring, so it needs double quotes around
                // the src value.
                cidFound |= mail.HTMLBody.Contains(@"src=""cid:" + contentId);
                return cidFound;
            }
            return false;
        }

        /// <summary>
        /// Builds the full AttachmentsInfo. If FileName cannot be read, the result is null and the
        /// list builder skips it. A COM error on a later field still returns the object, with the
        /// fields filled so far.
        /// </summary>
        public static AttachmentsInfo GetInfo(this Microsoft.Office.Interop.Outlook.Attachment attachment)
        {
            AttachmentsInfo attInfo = new AttachmentsInfo();
            try
            {
                try
                {
                    attInfo.Name = attachment.FileName;
                }
                catch
                {
                    return null;
                }
                attInfo.Description = attachment.DisplayName;
                attInfo.Size = attachment.Size;
                attInfo.Type = attachment.Type.ToString();
                // Index is the key SaveAttachmentOnDisk uses later to find this attachment again.
                attInfo.Index = attachment.Index;
                attInfo.Path = attachment.PathName;
            }
            catch (System.Runtime.InteropServices.COMException)
            {
            }
            return attInfo;
        }
        /// <summary>
        /// Prepares and sends a mail. The thread id goes first, into HTMLBody, and then the plain
        /// Body is copied into info. A fresh GUID is written as a named property and used as the
        /// key under which the onMailSent callback and info are registered in MailInSending.
        /// Registration happens before sending, so the add-in's send handler can find the entry.
        /// sendAction replaces mail.Send() when it is given.
        /// </summary>
        public static void SendMail(this Microsoft.Office.Interop.Outlook.MailItem mail, MailItemInfo info, Func<MailItemInfo, System.Threading.Tasks.Task<bool>> onMailSent, Action sendAction)
        {
            // Generated before the try block so both catch blocks can remove the entry registered
            // under it.
            string id = Guid.NewGuid().ToString();
            try
            {
                //Qui ci occupiamo dell'assegnazione del Thread id nascosto all'interno dell'email in caso di risposta e forward
                mail.GetThreadId(isSet: true);
                info.Body = mail.Body;//necessario in quanto ci potrebbe essere un id generatosi da uno già esistente e questo va considerato nelle operazioni successive
                                      //Impostiamo un id, per associare con maggiore sicurezza l'invio dello smtp e l'evento aggiunto in background all'elemento MailInfo
                Microsoft.Office.Interop.Outlook.PropertyAccessor propertyAccessor = null;
                try
                {
                    propertyAccessor = mail.PropertyAccessor;
                    propertyAccessor.SetProperty(@"http://schemas.microsoft.com/mapi/string/{00020386-0000-0000-C000-000000000046}/X-KleosId", id);
                }
                catch
                {
                    // A failure here is only logged; the mail is still registered and sent.
                    Log.Error("Error set property kleos id");
                }
                finally
                {
                    if (propertyAccessor != null)
                    {
                        ComObject.Release(propertyAccessor);
                    }
                }

                //Aggiungiamo il MailInfo all'array che ci servirà in ThisAddIn al verificarsi dell'evento di invio sull'itemSend della mail
                Globals.ThisAddIn.MailInSending
                    .Add(id, Tuple.Create(onMailSent, info));

                //Inviamo la mail utilizzando un azione che sarà diversa a compimento della stessa in base se
                //la mail emetterà un tool che presenterà finestre di sorta.
                if (sendAction != null)
                    sendAction();
                else
                    mail.Send();
                // Reaching this line only means the send call returned without an exception.
                Log.Verbose($"Send mail command OK");
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                Log.Error($"Error send mail {ex.Message} {ex.StackTrace}");
                // Not sent: no copy will come to file, and the caller learns of the failure.
                Globals.ThisAddIn.MailInSending.Remove(id);
                throw;
            }
            catch (Exception ex)
            {
                Log.Error($"Error send mail {ex.Message} {ex.StackTrace}");
                // Same cleanup as for COM errors: the registration is removed and the exception
                // goes back to the caller.
                Globals.ThisAddIn.MailInSending.Remove(id);
                throw;
            }
        }

        /// <summary>
        /// Saves the mail to the email temp folder as a Unicode MSG under a GUID name. For MSG that
        /// path is returned. For EML, Redemption loads the MSG and writes an RFC 822 copy under a
        /// new GUID name, and the .eml path is returned.
        /// </summary>
        public static string SaveOnDisk(this Microsoft.Office.Interop.Outlook.MailItem mail, MailFormat mailFormat, bool mailSent)
        {
            string file = null;
            try
            {
                var tempPath = TempManager.GetEmailTempFolder();
                string path = Path.Combine(tempPath, Guid.NewGuid().ToString() + ".msg");

                Log.Verbose("PERCORSO SAVE MAIL: " + path);
                // Always written first, because the EML conversion reads this MSG file and does
                // not work on the live item.
                mail.SaveAs(path, Microsoft.Office.Interop.Outlook.OlSaveAsType.olMSGUnicode);

                switch (mailFormat)
                {
                    case MailFormat.MSG:
                        file = path;
                        break;
                    case MailFormat.EML:
                        string newPath = Path.Combine(tempPath, Guid.NewGuid().ToString() + ".eml");
                        Redemption.IRDOSession session = Redemption.RedemptionLoader.new_RDOSession();
                        Redemption.RDOMail rDOMail = session.GetMessageFromMsgFile(path);
                        rDOMail.SaveAs(newPath, Redemption.rdoSaveAsType.olRFC822_Outlook);
                        try
                        {
                            // A failure to delete the Redemption message is only logged; the EML
                            // path is still returned.
                            rDOMail.Delete();
                        }
                        catch (Exception ex)
                        {
                            Log.Information("Error delete eml file in " + newPath + " " + ex?.ToString());
                        };
                        file = newPath;
                        break;
                    default:
                        // Any other MailFormat reaches the catch below, which logs it and throws
                        // it again.
                        throw new NotImplementedException();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
                throw ex;
            }

            return file;
        }

        /// <summary>
        /// Saves the attachment whose Index equals attachmentInfo.Index to a GUID-named .tmp file
        /// in the system temp folder and returns that path. If no attachment matches, it returns
        /// "".
        /// </summary>
        public static string SaveAttachmentOnDisk(this Microsoft.Office.Interop.Outlook.MailItem mail, AttachmentsInfo attachmentInfo)
        {
            string attachmentPath = "";
            foreach (Microsoft.Office.Interop.Outlook.Attachment attachment in mail.Attachments)
            {
                try
                {
                    if (attachment.Index == attachmentInfo.Index)
                    {
                        attachmentPath = System.IO.Path.Combine(Path.GetTempPath(), String.Format("{0}.tmp", Guid.NewGuid()));
                        attachment.SaveAsFile(attachmentPath);
                        break;
                    }
                }
                finally
                {
                    // Runs even after break, so the matched attachment is released too.
                    // Attachments after the match are never enumerated.
                    ComObject.Release(attachment);
                }
            }

            return attachmentPath;
        }

        /// <summary>
        /// Puts categoryName on the mail. It first creates a blue master category of that name in
        /// the session if none exists, then saves the mail. On failure the mail's previous
        /// Categories value is put back. categoryName is returned either way.
        /// </summary>
        public static string CatalogueMail(this Microsoft.Office.Interop.Outlook.MailItem mail, string categoryName)
        {
            string categories = null;
            try
            {
                categories = mail.Categories;
                if (mail.Application.Session.Categories[categoryName] == null)
                {
                    mail.Application.Session.Categories.Add(categoryName, Microsoft.Office.Interop.Outlook.OlCategoryColor.olCategoryColorBlue, Microsoft.Office.Interop.Outlook.OlCategoryShortcutKey.olCategoryShortcutKeyNone);
                }
                // With Categories "Work, Other", the split on ';' and ',' plus Trim gives Work and
                // Other, so adding "Archive" gives "Archive;Work, Other". Adding "Work" leaves the
                // value unchanged.
                if (mail.Categories == null)
                    mail.Categories = categoryName;
                else if (!mail.Categories.Split(';', ',').Select(c => c.Trim()).Contains(categoryName))
                    mail.Categories = categoryName + ";" + mail.Categories;
                mail.Save();
            }
            catch (Exception ex)
            {
                Log.Error("Error setting email category " + ex.Message);
                // On failure the mail's categories are put back as they were, without this one.
                if (mail.Categories != categories)
                    mail.Categories = categories;
            }

            return categoryName;
        }

        /// <summary>
        /// Chooses the session account whose SmtpAddress equals recipient.Email exactly, with
        /// case-sensitive string equality. When no account matches, the current sending account
        /// stays.
        /// </summary>
        public static void SetSender(this Microsoft.Office.Interop.Outlook.MailItem mail, RecipientInfo recipient)
        {
            var sender = Globals.ThisAddIn.Application.Session.Accounts.OfType<Microsoft.Office.Interop.Outlook.Account>().FirstOrDefault(x => x.SmtpAddress == recipient.Email);
            if (sender != null)
                mail.SendUsingAccount = sender;
        }

        /// <summary>
        /// Adds the email as a recipient and sets its type from RecipientTypeInfo. FROM and any
        /// other value leave the type Outlook gives a new recipient. ResolveAll then resolves every
        /// recipient of the mail, not just the new one.
        /// </summary>
        public static void AddRecipient(this Microsoft.Office.Interop.Outlook.MailItem mail, RecipientInfo recipient)
        {
            var rec = mail.Recipients.Add(recipient.Email);
            switch (recipient.Type)
            {

                case RecipientTypeInfo.TO:
                    rec.Type = (int)Microsoft.Office.Interop.Outlook.OlMailRecipientType.olTo;
                    break;
                case RecipientTypeInfo.CC:
                    rec.Type = (int)Microsoft.Office.Interop.Outlook.OlMailRecipientType.olCC;
                    break;
                case RecipientTypeInfo.BCC:
                    rec.Type = (int)Microsoft.Office.Interop.Outlook.OlMailRecipientType.olBCC;
                    break;
            }
            mail.Recipients.ResolveAll();
        }

        public static string SetSubject(this Microsoft.Office.Interop.Outlook.MailItem mail, string subject)
        {
            mail.Subject = subject;
            // Returns the subject as Outlook reads it back, not the argument.
            return mail.Subject;
        }

        /// <summary>
        /// Maps High, Low and Normal onto Outlook importance. Other values leave Importance
        /// unchanged. The argument is returned as it is.
        /// </summary>
        public static MailPriority SetPriority(this Microsoft.Office.Interop.Outlook.MailItem mail, System.Net.Mail.MailPriority mailPriority)
        {
            switch (mailPriority)
            {
                case MailPriority.High:
                    mail.Importance = Microsoft.Office.Interop.Outlook.OlImportance.olImportanceHigh;
                    break;
                case MailPriority.Low:
                    mail.Importance = Microsoft.Office.Interop.Outlook.OlImportance.olImportanceLow;
                    break;
                case MailPriority.Normal:
                    mail.Importance = Microsoft.Office.Interop.Outlook.OlImportance.olImportanceNormal;
                    break;
                default:
                    break;
            }

            return mailPriority;
        }

        public static string SetBody(this Microsoft.Office.Interop.Outlook.MailItem mail, string body)
        {
            // Null or empty text leaves the mail unchanged. Otherwise the text is put before the
            // existing HTMLBody, which can already hold a signature, with a newline between them.
            if (!String.IsNullOrEmpty(body))
            {
                //I take the email body and it add the signature to the body, in the end compose the body returning it
                mail.HTMLBody = body + "\n" + mail.HTMLBody;
            }
            // Returns the plain-text Body that Outlook derives from the new HTML, not the HTML
            // itself.
            return mail.Body;
        }

        /// <summary>
        /// Returns the mail's current HTMLBody with cid image sources replaced by base64 data, as
        /// described in GetBodyHtmlWithBase64.
        /// </summary>
        public static string GetBodyHtml(this Microsoft.Office.Interop.Outlook.MailItem mail)
        {
            return mail.GetBodyHtmlWithBase64(mail.HTMLBody);
        }

        /// <summary>
        /// Returns the src value without "cid:" when the value starts with that lowercase prefix,
        /// and "" otherwise. For example, "cid:img1@x" gives "img1@x".
        /// </summary>
        private static string GetCidFromImageTag(HtmlAgilityPack::HtmlAgilityPack.HtmlNode imageTag)
        {
            var source = imageTag.GetAttributeValue("src", "");
            if (source.StartsWith("cid:"))
            {
                return source.Replace("cid:", "");
            }
            else
                return "";
        }
        /// <summary>
        /// Rewrites each img whose cid source matches an attachment's ContentID into a base64 data
        /// URI. Redemption reads the attachments from an MSG copy of the mail in a private temp
        /// folder. A null input returns null. Without any img src tag, the parsed HTML is returned
        /// without saving the mail. Any unhandled failure returns string.Empty.
        /// </summary>
        public static string GetBodyHtmlWithBase64(this Microsoft.Office.Interop.Outlook.MailItem mail, string htmlWithCidIdentifiers)
        {
            if (htmlWithCidIdentifiers == null)
                return null;

            string tmpPath = null;
            try
            {
                // Each call gets its own GUID-named folder, so concurrent calls do not collide,
                // and the whole folder can be deleted at the end.
                tmpPath = Path.Combine(TempManager.GetEmailTempFolder(), "tmpAddinAttachments" + Guid.NewGuid().ToString());
                Directory.CreateDirectory(tmpPath);

                var doc = new HtmlAgilityPack::HtmlAgilityPack.HtmlDocument();
                doc.LoadHtml(htmlWithCidIdentifiers);
                // SelectNodes returns null, not an empty collection, when nothing matches, hence
                // the check before the attachment work.
                var imgTags = doc.DocumentNode.SelectNodes("//img[@src]");
                if (imgTags != null)
                {
                    string path = Path.GetDirectoryName(Uri.UnescapeDataString(new UriBuilder(Assembly.GetExecutingAssembly().CodeBase).Path));
                    Redemption.RedemptionLoader.DllLocation64Bit = Path.Combine(path, "Redemption64.dll");
                    Redemption.RedemptionLoader.DllLocation32Bit = Path.Combine(path, "Redemption.dll");
                    Log.Verbose(Redemption.RedemptionLoader.DllLocation32Bit);
                    Log.Verbose(Redemption.RedemptionLoader.DllLocation64Bit);
                    var session = Redemption.RedemptionLoader.new_RDOSession();

                    var newPath = Path.Combine(tmpPath, Guid.NewGuid().ToString() + ".msg");
                    // The live item is saved to an MSG file so Redemption can open its attachments
                    // and read their ContentID values.
                    mail.SaveAs(newPath, Microsoft.Office.Interop.Outlook.OlSaveAsType.olMSGUnicode);

                    Redemption.RDOMail rDOMail = session.GetMessageFromMsgFile(newPath);
                    var rdoAttachments = rDOMail.Attachments;

                    try
                    {
                        for (int i = 0; i < mail.Attachments.Count; i++)
                        {
                            // The loop bound is the Outlook item's attachment count, while the
                            // Redemption collection is indexed from 1. With 3 attachments, i runs
                            // 0 to 2 and reads items 1 to 3.
                            var rdoAttachment = rdoAttachments[i + 1];

                            try
                            {
                                var rdoAttachmentCid = rdoAttachment.ContentID;
                                foreach (var imgTag in imgTags)
                                {
                                    var cid = GetCidFromImageTag(imgTag);
                                    if (!String.IsNullOrEmpty(cid))
                                    {
                                        // The ContentID must equal the cid exactly. Every img tag
                                        // with the same cid gets the same image.
                                        if (rdoAttachmentCid == cid)
                                        {
                                            byte[] imageBytes = null;
                                            try
                                            {
                                                var destPath = Path.Combine(tmpPath, Guid.NewGuid().ToString() + ".tmp");
                                                rdoAttachment.SaveAsFile(destPath);
                                                imageBytes = File.ReadAllBytes(destPath);
                                            }
                                            catch (Exception ex)
                                            {
                                                // The image keeps its cid source; the other images
                                                // and the body are still converted.
                                                Log.Error($"Error in GetBodyHtmlWithBase64: saving image {cid} {ex}");
                                                continue;
                                            }
                                            var base64ImageRepresentation = Convert.ToBase64String(imageBytes);
                                            // The data URI always states image/png, whatever the
                                            // saved bytes contain.
                                            imgTag.SetAttributeValue("src", $"data:image/png;base64,{base64ImageRepresentation}");
                                        }
                                    }
                                }
                            }
                            finally
                            {
                                try
                                {
                                    ComObject.Release(rdoAttachment);
                                }
                                catch { }
                            }
                        }
                    }
                    finally
                    {
                        try
                        {
                            // Each release and the delete are wrapped separately, so one failure
                            // does not stop the rest of the cleanup.
                            ComObject.Release(rdoAttachments);
                        }
                        catch { }
                        try
                        {
                            rDOMail.Delete();
                        }
                        catch (Exception ex)
                        { Log.Error($"Error in GetBodyHtmlWithBase64: mailItem.Delete() {ex}"); }
                        try
                        {
                            ComObject.Release(rDOMail);
                        }
                        catch { }
                    }
                }
                // Clear the temporary folder before return
                if (Directory.Exists(tmpPath))
                    Directory.Delete(tmpPath, true);

                // Returns the whole document's HTML, including every img that was not rewritten.
                return doc.DocumentNode.InnerHtml;
            }
            catch (Exception ex)
            {
                // Failures are logged only at Verbose level. The caller receives string.Empty,
                // which it cannot tell apart from an empty body.
                Log.Verbose($"Error in GetBodyHtmlWithBase64: {ex.Message}");
                Log.Verbose($"Error in GetBodyHtmlWithBase64: {ex.StackTrace}");
                // The temporary folder, with the saved MSG, is cleared on failure too.
                try
                {
                    if (tmpPath != null && Directory.Exists(tmpPath))
                        Directory.Delete(tmpPath, true);
                }
                catch { }
                return String.Empty;
            }
        }

        /// <summary>
        /// Turns one data-URI img match into an attachment. The base64 text is decoded into an
        /// image, which is saved to a GUID-named temp file and added to the mail by value. The same
        /// GUID is set on the attachment through the property at 0x3712001E. It returns an img tag
        /// pointing at cid plus that GUID.
        /// </summary>
        private static string ReplaceImage(Microsoft.Office.Interop.Outlook.MailItem mail, Match match)
        {
            // Splitting on the prefix and on "base64," leaves the data in the last piece. That
            // piece is cut at its first '"': the text before the quote is the base64 data, and the
            // text from two characters after it, minus its last two characters, is kept as endTag.
            string[] items = match.Value.Split(new[] { "<img src=\"data:image/", "base64," }, StringSplitOptions.None);
            string body = items[items.Length - 1];
            int indexOfExtensionEnd = body.IndexOf('"');
            string imageBase64 = body.Substring(0, indexOfExtensionEnd);
            string image = body.Substring(indexOfExtensionEnd + 2);
            string endTag = image.Substring(0, image.Length - 2);

            byte[] imageBytes = Convert.FromBase64String(imageBase64);
            var decodedImage = Image.FromStream(new MemoryStream(imageBytes));
            string id = Guid.NewGuid().ToString();
            string dirTemp = Path.Combine(Path.GetTempPath(), id);
            // The temp file is named only by the GUID, with no extension, and is deleted after
            // Outlook has added it as an attachment.
            decodedImage.Save(dirTemp);

            Microsoft.Office.Interop.Outlook.PropertyAccessor accessor = null;

            Microsoft.Office.Interop.Outlook.Attachment attachment = mail
                .Attachments
                .Add(
                    dirTemp,
                    Microsoft.Office.Interop.Outlook.OlAttachmentType.olByValue,
                    Missing.Value,
                    Missing.Value
                );

            try
            {
                accessor = attachment.PropertyAccessor;
                // Setting this value lets the returned cid source refer to the new attachment.
                accessor.SetProperty(
                     "http://schemas.microsoft.com/mapi/proptag/0x3712001E",
                     id
                 );
            }
            finally
            {
                if (accessor != null)
                {
                    ComObject.Release(accessor);
                }
                ComObject.Release(attachment);
            }

            if (File.Exists(dirTemp))
            {
                File.Delete(dirTemp);
            }

            decodedImage.Dispose();

            return "<img src=\"cid:" + id + "\" " + endTag + "/>";
        }

        /// <summary>
        /// With isSet, ThreadIDManager returns the HTML with a thread id set in it; that HTML
        /// replaces HTMLBody, and the id comes back through the ref argument. Without isSet, the id
        /// is only read from the current HTMLBody and the mail is not changed.
        /// </summary>
        public static string GetThreadId(this Microsoft.Office.Interop.Outlook.MailItem mail, bool isSet)
        {
            var threadId = string.Empty;
            if (isSet)
            {
                mail.HTMLBody = TelroVo.Core.DocumentHelper.Mail.ThreadIDManager.SetThreadID(ref threadId,
                    mail.HTMLBody, MAX_THREADID_LENGTH);
            }
            else
            {
                threadId = TelroVo.Core.DocumentHelper.Mail.ThreadIDManager.GetThreadID(mail.HTMLBody, MAX_THREADID_LENGTH);
            }
            return threadId;

        }

        /// <summary>
        /// Returns the current value of the Outlook field named by propertyName. From gives a
        /// RecipientInfo, To, CC and BCC give lists, Subject and Body give strings, and Priority
        /// gives a MailPriority. Names that do not parse as OutlookField, or fields with no case
        /// here, give null.
        /// </summary>
        public static object MailChanged(this Microsoft.Office.Interop.Outlook.MailItem mail, string propertyName)
        {
            var outlookVersion = Globals.ThisAddIn.Application.Version;

            System.Version.TryParse(outlookVersion, out var version);

            // Enum.TryParse accepts a field name with matching case, and also a numeric string.
            if (Enum.TryParse<OutlookField>(propertyName, out var field))
            {
                switch (field)
                {
                    case OutlookField.From:
                        // SendUsingAccount must be set, or this throws.
                        return new RecipientInfo { Email = mail.SendUsingAccount.SmtpAddress, Name = mail.SenderName, Type = RecipientTypeInfo.FROM };
                    case OutlookField.To:
                        return mail.Recipients.GetInfo((int)Microsoft.Office.Interop.Outlook.OlMailRecipientType.olTo, mail);
                    case OutlookField.BCC:
                        return mail.Recipients.GetInfo((int)Microsoft.Office.Interop.Outlook.OlMailRecipientType.olBCC, mail);
                    case OutlookField.CC:
                        return mail.Recipients.GetInfo((int)Microsoft.Office.Interop.Outlook.OlMailRecipientType.olCC, mail);
                    case OutlookField.Subject:
                        // A null subject is reported as "", but a null Body is returned as null.
                        return mail.Subject ?? string.Empty;
                    case OutlookField.Body:
                        return mail.Body;
                    case OutlookField.Priority:
                        var importance = mail.Importance;
                        switch (importance)
                        {
                            case Microsoft.Office.Interop.Outlook.OlImportance.olImportanceHigh:
                                return MailPriority.High;
                            case Microsoft.Office.Interop.Outlook.OlImportance.olImportanceLow:
                                return MailPriority.Low;
                            case Microsoft.Office.Interop.Outlook.OlImportance.olImportanceNormal:
                                return MailPriority.Normal;
                            default:
                                break;
                        }
                        // Any importance other than the three handled here is reported as Normal.
                        return MailPriority.Normal;
                }

            }
            return null;
        }

        public static object MailCustomPropertyChanged(this Microsoft.Office.Interop.Outlook.MailItem mail, string propertyName)
        {
            var customProperty = mail.UserProperties.Find(propertyName);
            // Find gives null when the mail has no such user property, and the method then returns
            // null.
            return customProperty?.Value;
        }

        /// <summary>
        /// The path carries display name and id in its first segment. For example,
        /// "Report.docx#42\C:\Temp\a.docx" gives the file "C:\Temp\a.docx", the display name
        /// "Report.docx" and the id "42". The file is attached at position 1, then the first
        /// attachment with that display name and no ATT_CUSTOM_ID gets the id. A missing file makes
        /// the call do nothing.
        /// </summary>
        public static void AddAttachment(this Microsoft.Office.Interop.Outlook.MailItem mail, string path)
        {
            string atPath = String.Join("\\", path.Split(new char[] { '\\' }).Skip(1));
            var displayNameAndId = GetDisplayName(path);
            if (File.Exists(atPath))
            {
                // The final argument sets the attachment's display name to the name taken from the
                // path.
                mail.Attachments.Add(atPath, Microsoft.Office.Interop.Outlook.OlAttachmentType.olByValue, 1, displayNameAndId.Item1);

                foreach (Microsoft.Office.Interop.Outlook.Attachment attachment in mail.Attachments)
                {
                    try
                    {
                        //Intercetto l'attachment dall'array di appartenenza e modifico il key value pari all'id di KLEOS
                        //per poterlo referenziare in maniera univoca a livello applicativo in ogni tipo di situazione.
                        if (attachment.DisplayName == displayNameAndId.Item1)
                        {
                            Microsoft.Office.Interop.Outlook.PropertyAccessor propertyAccessor = null;
                            try
                            {
                                propertyAccessor = attachment.PropertyAccessor;
                                string current = string.Empty;
                                try
                                {
                                    // The attachment's existing id, if any. Reading fails when
                                    // none is set; the failure is ignored and current stays empty.
                                    current = propertyAccessor.GetProperty(ATT_CUSTOM_ID);
                                }
                                catch { }

                                //Qualora l'allegato sia un doppione tra S3E e dell'utente, lo escludiamo dall'assegnazione della chiave.
                                if (string.IsNullOrEmpty(current))
                                {
                                    attachment.DisplayName = displayNameAndId.Item1;
                                    propertyAccessor.SetProperty(ATT_CUSTOM_ID, displayNameAndId.Item2);
                                    // Stops after tagging one attachment, so a second attachment
                                    // with the same display name is not given the same id.
                                    break;
                                }
                            }
                            finally
                            {
                                if (propertyAccessor != null)
                                {
                                    ComObject.Release(propertyAccessor);
                                }
                            }
                        }
                    }
                    finally
                    {
                        ComObject.Release(attachment);
                    }
                }

                //escludiamo il file temporaneo creato
                //E' importante eliminare il file temporaneo che viene generato durante la creazione dell'attachment, altrimenti una seconda
                //conversione cloud lato KleosAPI non partirà a causa dell'identica firma del documento. Nel caso in cui l'eliminazione non è permessa,
                //la conversione cloud verrà fatta cmq a causa della modifica all'id applicata sull'attachment che andrebbe quindi ad alterare la chiave di
                //verifica del caching del documento precedentemente convertito.
                try
                {
                    // Failure to delete is ignored; the attachment has already been added.
                    File.Delete(atPath);
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Converts a Word file to a PDF by printing it with a hidden Word instance to the
        /// "Microsoft Print to PDF" printer. A FileSystemWatcher waits for pathPdf to appear. The
        /// printer is changed before printing and restored afterwards, and Word is closed. The
        /// watcher stays alive after a successful print, so the attachment is added later, on
        /// Outlook's thread, once the PDF is complete. pathAttachment is given in the same form
        /// that AddAttachment expects.
        /// </summary>
        public static void AddWordAsPdf(this Microsoft.Office.Interop.Outlook.MailItem mail, string pathWord, string pathPdf, string pathAttachment)
        {
            object missing = Missing.Value;
            object input = pathWord;
            object output = pathPdf;
            object isVisible = false;
            object hasBackgroundSave = true;
            object doNotPrintBlankPages = false;
            FileSystemWatcher watcher = new FileSystemWatcher();
            int attached = 0;
            Microsoft.Office.Interop.Word.Application wordApp = null;
            Microsoft.Office.Interop.Word.Document doc = null;
            bool hadPrintException = false;
            string defaultPrinter = null;
            try
            {
                // Only the PDF's folder and *.pdf files are watched; the handler then requires the
                // exact path, compared case-sensitively.
                watcher.Path = Path.GetDirectoryName(pathPdf);

                watcher.Filter = "*.pdf";
                watcher.Changed += new FileSystemEventHandler((object s, System.IO.FileSystemEventArgs e) =>
                {
                    // Events for other files, or for the PDF while it is still empty, are only
                    // logged. The watcher keeps waiting for a later event.
                    if (System.IO.File.Exists(e.FullPath) && e.FullPath.Equals(pathPdf) && new System.IO.FileInfo(e.FullPath).Length != 0)
                    {
                        // Changed fires on pool threads, possibly together, for each piece the printer
                        // writes: the first match alone disposes the watcher, waits until the printer
                        // has closed the PDF and attaches it on Outlook's thread.
                        if (Interlocked.Exchange(ref attached, 1) != 0)
                            return;

                        Log.Verbose($"Event {e.ChangeType} file {pathAttachment}");
                        watcher.Dispose();
                        // Polls every 100 ms until the printer has closed the file, so the
                        // attachment is not read while the PDF is still being written. This wait
                        // blocks a thread-pool thread, not Outlook.
                        while (!IsWritten(pathPdf))
                            Thread.Sleep(100);
                        // Posting to the captured Windows Forms context makes the Outlook COM
                        // calls in AddAttachment run on the add-in's UI thread.
                        Globals.ThisAddIn.TheWindowsFormsSynchronizationContext.Post(_ => mail.AddAttachment(pathAttachment), null);
                    }
                    else
                    {
                        Log.Verbose($"File empty. Event {e.ChangeType} file {pathAttachment}");
                    }
                });

                // Enabled before Word starts printing, so no change event is missed. PrintOut then
                // gets false in its Background position, pathPdf as OutputFileName, and true as
                // PrintToFile. hasBackgroundSave is also passed in the ReadOnly position of
                // Documents.Open.
                watcher.EnableRaisingEvents = true;
                // Create an instance of Word.exe.
                wordApp = new Microsoft.Office.Interop.Word.Application();

                // Save current system printer.
                defaultPrinter = wordApp.ActivePrinter;
                
                // Change the output printer (the custom virtual printer).
                wordApp.ActivePrinter = printer;
                
                // Make this instance of Word invisible (Can still see it in the taskmgr).
                wordApp.Visible = false;

                // Load a document into our instance of word.exe
                doc = wordApp.Documents.Open(ref input,
                    ref missing, ref hasBackgroundSave, ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref missing, ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref missing, ref missing);

                // Print the document to our virtual printer.
                doc.PrintOut(ref doNotPrintBlankPages, ref missing, ref missing, ref output,
                    ref missing, ref missing, ref missing, ref missing, ref missing, ref missing,
                    ref hasBackgroundSave, ref missing, ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref missing);
                Serilog.Log.Verbose("end print pdf " + pathPdf);
            }
            catch (Exception err)
            {
                // Marks the failure so that the finally block disposes the watcher, which will
                // then never see a PDF.
                hadPrintException = true;
                Log.Error("ERROR PDF " + err.Message + err.StackTrace);
                throw new Kleos.Outlook.Infrastractures.Exception.PdfConversionException("Error conversion pdf", err);
            }
            finally
            {
                // Decomission this instance of word.
                if (doc != null)
                {
                    // Close, printer restore and Quit run on success and on failure alike, so no
                    // hidden Word process keeps the virtual printer set.
                    doc.Close(Missing.Value, Missing.Value, Missing.Value);
                }

                // Restore default printer on failure or success.
                if (wordApp != null && defaultPrinter!= null)
                {
                    // The printer is put back only when it was read first. A failure before that
                    // point leaves nothing to restore.
                    wordApp.ActivePrinter = defaultPrinter;
                }

                if (wordApp != null)
                {
                    wordApp.Quit(Missing.Value, Missing.Value, Missing.Value);
                }


                //Se il componente di conversione non ha generato l'attachment, evitiamo di effettuare l'unsubscribe perchè sarebbero presenti diversi attachment che avrebbero 
                //otenuto un id univoco.
                if (hadPrintException) { 
                    // On success the watcher is not disposed here, because its handler still has
                    // to attach the PDF and then disposes it.
                    watcher.Dispose();
                }
            }
        }

        /// <summary>
        /// True once no one writes the file any more (or it is gone): it opens for exclusive use.
        /// </summary>
        private static bool IsWritten(string path)
        {
            try
            {
                using (File.Open(path, FileMode.Open, FileAccess.Read, FileShare.None))
                    return true;
            }
            catch (IOException)
            {
                // When the file cannot be opened exclusively, it is treated as finished only if it
                // no longer exists. Otherwise the caller keeps polling.
                return !File.Exists(path);
            }
        }

        /// <summary>
        /// Splits the first backslash-separated segment on '#'. For example, "Report.docx#42\..."
        /// gives ("Report.docx", "42"): Item1 is the display name and Item2 the id.
        /// </summary>
        private static Tuple<string, string> GetDisplayName(string path)
        {
            string[] names = path.Split((new[] { '\\' })).First().Split(((new[] { '#' })));
            return new Tuple<string, string>(names[0], names[1]);
        }
    }

}
