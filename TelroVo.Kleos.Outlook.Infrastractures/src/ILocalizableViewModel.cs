using System.Collections.Generic;

namespace TelroVo.Kleos.Outlook.Infrastractures
{
    /// <summary>
    /// A view model that hands the localized texts to its view, keyed by resource key.
    /// </summary>
    public interface ILocalizableViewModel
    {
        Dictionary<string, string> Resources { get; }
    }
}
