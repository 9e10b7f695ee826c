namespace TelroVo.Core.Outlook.Model
{
    /// <summary>
    /// A sender or recipient of a mail, or a party of a case.
    /// </summary>
    public class RecipientInfo
    {
        public string Email { get; set; }

        public string Name { get; set; }

        public RecipientTypeInfo Type { get; set; }
    }

    /// <summary>
    /// Role of a RecipientInfo in a mail.
    /// </summary>
    public enum RecipientTypeInfo
    {
        TO,
        CC,
        BCC,
        FROM
    }

    /// <summary>
    /// Kind of a case party. Only carried; no value is named by the code.
    /// </summary>
    public enum RecipientGenreInfo
    {
    }
}
