using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastractures.WPF
{
    /// <summary>
    /// Texts of the add-in by resource key, from the embedded Resources/Kleos.Outlook.AddIn[.culture].json.
    /// A path names its key in its last part: "Resources/Kleos.Outlook.AddIn/Case_SelectACase/".
    /// A multi-language string is a JSON object of culture name to text: {"en-GB":"Letters","it-IT":"Lettere"}.
    /// </summary>
    public class LocalizationService : ILocalizationService
    {
        private const string ResourceName = "TelroVo.Kleos.Outlook.Infrastractures.WPF.Resources.Kleos.Outlook.AddIn";

        public LocalizationService()
        {
            Initialize(CultureInfo.CurrentUICulture);
        }

        public Dictionary<string, string> Resources { get; private set; }

        public CultureInfo CultureInfo { get; private set; }

        public IEnumerable<LanguageInfo> Languages { get; set; }

        /// <summary>
        /// The resources of the culture ("it-IT"), else of its language ("it"), else the default ones.
        /// </summary>
        public void Initialize(CultureInfo cultureInfo)
        {
            CultureInfo = cultureInfo ?? CultureInfo.InvariantCulture;
            var assembly = typeof(LocalizationService).Assembly;
            var stream = new[] { "." + CultureInfo.Name, "." + CultureInfo.TwoLetterISOLanguageName, "" }
                .Select(suffix => assembly.GetManifestResourceStream(ResourceName + suffix + ".json"))
                .First(s => s != null);
            using (var reader = new StreamReader(stream))
            {
                Resources = JsonConvert.DeserializeObject<Dictionary<string, string>>(reader.ReadToEnd());
            }
        }

        /// <summary>
        /// The text of the path's key; without one the fallback; without a fallback the key made
        /// readable ("Case_SelectACase" gives "Case SelectACase").
        /// </summary>
        public string LocalizedString(string path, string fallbackValue = null)
        {
            var key = path?.Split('/').LastOrDefault(part => part.Length > 0) ?? string.Empty;
            if (Resources.TryGetValue(key, out var text))
                return text;
            return fallbackValue ?? key.Replace('_', ' ').Replace('.', ' ');
        }

        /// <summary>
        /// The text for the current culture (or its language, or the first one) of a multi-language
        /// string; any other string is returned as it is.
        /// </summary>
        public string GetLocalizedValue(string localizeValue)
        {
            var values = Parse(localizeValue);
            if (values == null)
                return localizeValue;
            return Find(values, CultureInfo.Name) ?? Find(values, CultureInfo.TwoLetterISOLanguageName) ?? values.Values.FirstOrDefault();
        }

        /// <summary>
        /// multiLangString with its text for the current culture set to value; a plain string is
        /// replaced.
        /// </summary>
        public string SetLocalizedValue(string multiLangString, string value)
        {
            var values = Parse(multiLangString) ?? new Dictionary<string, string>();
            values[CultureInfo.Name] = value;
            return JsonConvert.SerializeObject(values);
        }

        public string InitializeMultistring(string simpleValue)
        {
            return SetLocalizedValue(null, simpleValue);
        }

        private static Dictionary<string, string> Parse(string value)
        {
            if (string.IsNullOrEmpty(value) || !value.TrimStart().StartsWith("{"))
                return null;
            try
            {
                return JObject.Parse(value).Properties().ToDictionary(p => p.Name, p => (string)p.Value);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static string Find(Dictionary<string, string> values, string culture)
        {
            return values.FirstOrDefault(v => string.Equals(v.Key, culture, System.StringComparison.OrdinalIgnoreCase)).Value;
        }
    }
}
