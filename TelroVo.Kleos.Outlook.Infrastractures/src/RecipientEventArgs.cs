/*
 * Event data pairing a recipient with the Guid of its wrapper.
 */
using System;
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastractures
{
    public class RecipientEventArgs : EventArgs
    {
        public RecipientInfo RecipientInfo { get; set; }
        public Guid WrapperId { get; set; }
    }
}
