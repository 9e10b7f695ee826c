namespace TelroVo.Core.Outlook.Model
{
    /// <summary>
    /// File format a mail is saved in.
    /// </summary>
    public enum MailFormat
    {
        MSG,
        EML
    }

    /// <summary>
    /// How a mail opened from the server is handled.
    /// </summary>
    public enum MailStoreMode
    {
        InAttachment,
        View
    }

    /// <summary>
    /// Outlook mail properties the add-in follows; the names are the Outlook property names
    /// parsed with Enum.TryParse.
    /// </summary>
    public enum OutlookField
    {
        From,
        To,
        BCC,
        CC,
        Subject,
        Body,
        Priority
    }
}
