using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Serilog;

namespace TelroVo.Kleos.Outlook.Infrastractures.WPF
{
    /// <summary>
    /// The add-in's settings (key to value), kept as JSON in KleosSettings.json in the
    /// ApplicationData folder. Every instance reads and writes the same file.
    /// </summary>
    public class SettingsService : ISettingsService
    {
        private static readonly object settingsLock = new object();

        private static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "KleosSettings.json");

        /// <summary>
        /// False when the file cannot be written; the error is logged.
        /// </summary>
        public bool SaveSettings(object value, string key)
        {
            try
            {
                lock (settingsLock)
                {
                    var settings = Read();
                    settings[key] = value;
                    File.WriteAllText(FilePath, JsonConvert.SerializeObject(settings));
                }
                return true;
            }
            catch (System.Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                Log.Error(ex, "Settings not saved: " + key);
                return false;
            }
        }

        /// <summary>
        /// Null for a key never saved. Values come back as JSON reads them: text, number, bool or date.
        /// </summary>
        public object GetSettings(string key)
        {
            lock (settingsLock)
            {
                return Read().TryGetValue(key, out var value) ? value : null;
            }
        }

        private static Dictionary<string, object> Read()
        {
            if (!File.Exists(FilePath))
                return new Dictionary<string, object>();
            return JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, object>();
        }
    }
}
