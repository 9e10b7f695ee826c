/*
 * Reads an embedded manifest resource of the add-in assembly as text, matching its name without
 * regard to case.
 */
using System.IO;
using System.Reflection;

namespace TelroVo.Core.KleosOutlookAddIn.AddinHelpers
{
    internal static class ResourceHelper
    {
        /// <summary>
        /// Returns the whole text of the first resource whose name matches, or null when none
        /// matches.
        /// </summary>
        internal static string GetResourceText(string resourceName)
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            string[] resourceNames = asm.GetManifestResourceNames();
            for (int i = 0; i < resourceNames.Length; ++i)
            {
                // The full manifest name must match, namespace prefix included. Only letter case
                // may differ.
                if (string.Compare(resourceName, resourceNames[i], System.StringComparison.OrdinalIgnoreCase) == 0)
                {
                    using (StreamReader resourceReader = new StreamReader(asm.GetManifestResourceStream(resourceNames[i])))
                    {
                        if (resourceReader != null)
                        {
                            return resourceReader.ReadToEnd();
                        }
                    }
                }
            }
            // Reached when no resource name matches.
            return null;
        }
    }
}
