/*
 * Settings store keyed by name; SaveSettings reports success as a bool.
 */
namespace TelroVo.Kleos.Outlook.Infrastractures
{
    public interface ISettingsService
    {
        bool SaveSettings(object value, string key);
        object GetSettings(string key);

    }
}
