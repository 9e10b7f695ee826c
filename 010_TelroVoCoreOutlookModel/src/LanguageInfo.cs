namespace TelroVo.Core.Outlook.Model
{
    /// <summary>
    /// A language offered by the server (LanguageManager/GetLanguageID). Only stored and passed
    /// on; none of its fields is read.
    /// </summary>
    public class LanguageInfo
    {
    }
}
