/*
 * Checks by file extension whether a path names an email file.
 */
using System.IO;
using System.Linq;

namespace TelroVo.Kleos.Outlook.Commons
{
    public class FileUtility
    {
        private static readonly string[] EmailExtensions = { ".msg", ".eml" };

        public static bool IsEmail(string path)
        {
            // Lower-casing makes "Mail.EML" match ".eml" in the lower-case list.
            var extension = Path.GetExtension(path).ToLower();
            return EmailExtensions.Contains(extension);
        }
    }
}
