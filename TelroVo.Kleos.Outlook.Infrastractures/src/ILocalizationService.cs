/*
 * Initialize takes the culture that the service then reports through CultureInfo. LocalizedString
 * resolves a resource path, with an optional fallback. GetLocalizedValue, SetLocalizedValue and
 * InitializeMultistring work on multi-language strings, using Languages.
 */
using System.Collections.Generic;
using System.Globalization;
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastractures
{
    public interface ILocalizationService
    {
        string LocalizedString(string path, string fallbackValue = null);
        Dictionary<string, string> Resources { get; }
        CultureInfo CultureInfo { get; }

        string GetLocalizedValue(string localizeValue);
        string SetLocalizedValue(string multiLangString, string value);
        IEnumerable<LanguageInfo> Languages { get; set; }

        void Initialize(CultureInfo cultureInfo);
        string InitializeMultistring(string simpleValue);
    }
}
