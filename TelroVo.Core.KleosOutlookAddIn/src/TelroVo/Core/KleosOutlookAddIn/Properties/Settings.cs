using System.Configuration;

namespace TelroVo.Core.KleosOutlookAddIn.Properties
{
    /// <summary>
    /// The add-in's user settings, kept by .NET's settings provider per user (user.config).
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default => defaultInstance;

        /// <summary>
        /// The user's choice to show the Kleos pane; new windows open with it.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool IsKleosAddinEnabled
        {
            get { return (bool)this["IsKleosAddinEnabled"]; }
            set { this["IsKleosAddinEnabled"] = value; }
        }
    }
}
