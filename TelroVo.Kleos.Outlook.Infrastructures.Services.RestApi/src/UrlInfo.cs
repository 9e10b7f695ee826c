/*
 * Plain settable strings for one key/value record with its lawfirm, layer, environment, domain,
 * category and ID.
 */
namespace TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi
{
    public class UrlInfo
    {
        public string Lawfirm { get; set; }
        public string Layer { get; set; }
        public string Envirnoment { get; set; }
        public string Domain { get; set; }
        public string Category { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
        public string ID { get; set; }
    }
}
