namespace TelroVo.Core.Outlook.Model
{
    /// <summary>
    /// A language offered by the server (LanguageManager/GetLanguageID).
    /// </summary>
    public class LanguageInfo
    {
        public int ID { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
    }
}
