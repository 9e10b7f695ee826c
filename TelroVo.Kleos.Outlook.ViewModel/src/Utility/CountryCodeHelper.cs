using System;
using System.Globalization;
using TelroVo.Kleos.Outlook.Infrastractures;

namespace TelroVo.Kleos.Outlook.ViewModel.Utility
{
    public static class CountryCodeHelper
    {
        /// <summary>
        /// The country's name for a code such as "it": the resource "Country_IT" when there is one,
        /// else the English name ("Italy"), else the code in capitals.
        /// </summary>
        public static string GetLocalizedValue(ILocalizationService localizationService, string countryCode)
        {
            var code = countryCode?.Trim().ToUpperInvariant();
            string name;
            try
            {
                name = new RegionInfo(code).EnglishName;
            }
            catch (ArgumentException)
            {
                name = code;
            }
            return localizationService.LocalizedString("Resources/Kleos.Outlook.AddIn/Country_" + code + "/", name);
        }
    }
}
