using System;

namespace TelroVo.Core.Outlook.Model
{
    // Types of the follow-up routes (IFollowUpService).

    /// <summary>
    /// One entry of DocumentManager/GetFollowUpActions.
    /// </summary>
    public class FollowUpAction
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// A follow-up of a document: request of DocumentManager/CreateFollowUp and entry of
    /// DocumentManager/GetDocumentTreatingStatuses.
    /// </summary>
    public class FollowUpData
    {
        public int ID { get; set; }
        public int DocumentID { get; set; }
        public int ActionID { get; set; }
        public string ActionName { get; set; }
        public int OwnerID { get; set; }
        public DateTime? DueDate { get; set; }
        public string Note { get; set; }
        public bool Done { get; set; }
        public DateTime CreationDate { get; set; }
    }
}
