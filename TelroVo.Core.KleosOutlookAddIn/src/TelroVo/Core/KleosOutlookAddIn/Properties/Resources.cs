using System.Drawing;

namespace TelroVo.Core.KleosOutlookAddIn.Properties
{
    /// <summary>
    /// The add-in's embedded resources. kleos_icon_eu is a blank 16x16 icon (no art is shipped).
    /// </summary>
    internal static class Resources
    {
        internal static Icon kleos_icon_eu
        {
            get
            {
                using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("TelroVo.Core.KleosOutlookAddIn.Properties.kleos_icon_eu.ico"))
                {
                    return new Icon(stream);
                }
            }
        }
    }
}
