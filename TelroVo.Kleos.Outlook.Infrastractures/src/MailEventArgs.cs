/*
 * Event data carrying one MailItemInfo, used by the MailSent event.
 */
using System;
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastractures
{
    public class MailEventArgs : EventArgs
    {
        public MailItemInfo MailInfo { get; set; }
    }
}
