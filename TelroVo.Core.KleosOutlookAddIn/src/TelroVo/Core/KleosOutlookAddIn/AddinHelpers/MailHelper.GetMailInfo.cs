using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Threading.Tasks;
using Microsoft.Office.Interop.Outlook;
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Core.KleosOutlookAddIn.AddinHelpers
{
    public partial class MailHelper
    {
        /// <summary>
        /// The mail as the pane shows and files it, with its MailItemWrappedInfo over this Outlook item.
        /// A mail not yet saved (no EntryID) is a new mail, sent by currentUser; any other is from its sender.
        /// actionAfterSendMail runs once a mail sent from the pane is filed; sendMailInlineResponse (given for
        /// explorer windows, where a mail being written is an inline reply) sends it when the page gives no
        /// send action. showHideItem and openNewPreparedEmail have no operation in the model to serve.
        /// Null when there is no mail.
        /// </summary>
        public MailItemInfo GetMailInfo(RecipientInfo currentUser, Action<MailItemInfo> actionAfterSendMail, System.Action sendMailInlineResponse,
            Action<bool> showHideItem, Action<string, string> openNewPreparedEmail)
        {
            if (_mail == null)
            {
                return null;
            }

            var isNewMail = string.IsNullOrEmpty(_mail.EntryID);
            return new MailItemInfo
            {
                EntryId = _mail.EntryID,
                ThreadID = _mail.GetThreadId(false),
                Subject = _mail.Subject,
                Body = _mail.Body,
                MailDate = _mail.SentOn,
                Priority = (MailPriority)_mail.MailChanged(OutlookField.Priority.ToString()),
                IsNewMail = isNewMail,
                From = isNewMail ? currentUser : new RecipientInfo { Email = _mail.SenderEmailAddress, Name = _mail.SenderName, Type = RecipientTypeInfo.FROM },
                TO = _mail.Recipients.GetInfo((int)OlMailRecipientType.olTo, _mail),
                CC = _mail.Recipients.GetInfo((int)OlMailRecipientType.olCC, _mail),
                BCC = _mail.Recipients.GetInfo((int)OlMailRecipientType.olBCC, _mail),
                Attachments = _mail.Attachments.GetInfo(_mail),
                UserProperties = _mail.UserProperties.OfType<UserProperty>().Select(p => Tuple.Create(p.Name, p.Value)).ToList(),
                MailItemWrappedInfo = new OutlookMailItem(_mail, actionAfterSendMail, sendMailInlineResponse)
            };
        }

        /// <summary>
        /// The pages' handle on the Outlook mail: each operation is the MailHelperExte method of the same name.
        /// </summary>
        private sealed class OutlookMailItem : MailItemWrappedInfo
        {
            private readonly MailItem _mail;
            private readonly Action<MailItemInfo> _actionAfterSendMail;
            private readonly System.Action _sendMailInlineResponse;

            public OutlookMailItem(MailItem mail, Action<MailItemInfo> actionAfterSendMail, System.Action sendMailInlineResponse)
            {
                _mail = mail;
                _actionAfterSendMail = actionAfterSendMail;
                _sendMailInlineResponse = sendMailInlineResponse;
            }

            public override string Subject => _mail.Subject;

            public override IEnumerable<Tuple<string, object>> UserProperties =>
                _mail.UserProperties.Count == 0 ? null : _mail.UserProperties.OfType<UserProperty>().Select(p => Tuple.Create(p.Name, p.Value)).ToList();

            public override void AddRecipient(RecipientInfo recipient) => _mail.AddRecipient(recipient);

            public override void ClearUserProperties() => _mail.ClearUserProperties();

            public override string SaveOnDisk(MailFormat mailFormat, bool mailSent) => _mail.SaveOnDisk(mailFormat, mailSent);

            public override string SaveAttachmentOnDisk(AttachmentsInfo attachmentInfo) => _mail.SaveAttachmentOnDisk(attachmentInfo);

            /// <summary>
            /// Once the sent copy is filed (onMailSent answers true), actionAfterSendMail runs with info. Without a
            /// send action from the page, the explorer's inline-reply send is used when given.
            /// </summary>
            public override void SendMail(MailItemInfo info, Func<MailItemInfo, Task<bool>> onMailSent, System.Action sendAction) =>
                _mail.SendMail(info, async sent =>
                {
                    var filed = await onMailSent(sent);
                    if (filed)
                    {
                        try
                        {
                            _actionAfterSendMail?.Invoke(sent);
                        }
                        catch (System.Exception ex)
                        {
                            // The mail is filed: it is still catalogued when the follow-up window fails.
                            Serilog.Log.Error(ex, "Error opening the window after the mail was sent");
                        }
                    }
                    return filed;
                }, sendAction ?? _sendMailInlineResponse);

            public override string CatalogueMail(string categoryName) => _mail.CatalogueMail(categoryName);

            public override string SetBody(string body) => _mail.SetBody(body);

            public override void AddAttachment(string path) => _mail.AddAttachment(path);
        }
    }
}
