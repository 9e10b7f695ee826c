/*
 * Display model for one recipient, holding its name, genre, case recipient type, emails, flags and
 * child recipients for a tree view.
 */
using System.Collections.Generic;
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    public class WrapperRecipientInfo
    {
        public string Name { get; set; }

        public RecipientGenreInfo Genre { get; set; }

        public string CaseRecipientType { get; set; }

        public IEnumerable<RecipientInfo> Emails { get; set; }

        public bool IsLegal { get; set; }

        public bool IsNeutral
        {
            // Always the opposite of IsLegal, with no setter of its own.
            get { return !IsLegal; }
        }

        public bool IsDummy { get; set; }

        public bool IsReal { get; set; }

        public bool HasEmail { get; set; }

        public bool IsExpanded { get; set; }

        public List<WrapperRecipientInfo> Children { get; set; }
    }
}
