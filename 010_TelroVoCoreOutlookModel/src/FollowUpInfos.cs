namespace TelroVo.Core.Outlook.Model
{
    // Types of the follow-up routes (IFollowUpService). None of their fields is read or set by
    // the add-in.

    /// <summary>
    /// One entry of DocumentManager/GetFollowUpActions.
    /// </summary>
    public class FollowUpAction
    {
    }

    /// <summary>
    /// A follow-up of a document: request of DocumentManager/CreateFollowUp and entry of
    /// DocumentManager/GetDocumentTreatingStatuses.
    /// </summary>
    public class FollowUpData
    {
    }
}
