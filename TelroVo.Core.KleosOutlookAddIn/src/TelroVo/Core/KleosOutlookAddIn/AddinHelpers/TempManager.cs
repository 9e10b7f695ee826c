/*
 * Manages two folders under the user temp path: an attachments folder and a KFO_Emails folder for
 * emails. DeleteTempFolders clears both and logs errors through Serilog instead of throwing.
 */
using Serilog;
using System;
using System.IO;
using System.Threading.Tasks;

namespace TelroVo.Core.KleosOutlookAddIn.AddinHelpers
{
    public class TempManager
    {
        private const string AttachmentsFolderName = "attachments";

        public static void DeleteTempAttachmentsFolder()
        {
            var tempPath = Path.Combine(Path.GetTempPath(), AttachmentsFolderName);

            if (Directory.Exists(tempPath))
                Directory.Delete(tempPath, true);
        }

        public static string GetEmailTempFolder()
        {
            // Creates the folder if it is absent, so callers always get a path that exists.
            var tempPath = Path.Combine(Path.GetTempPath(), "KFO_Emails");
            if (!Directory.Exists(tempPath))
                Directory.CreateDirectory(tempPath);

            return tempPath;
        }

        /// <summary>
        /// Each deletion has its own try block, so a failure on the attachments folder still lets
        /// the email folder be removed.
        /// </summary>
        public static async Task DeleteTempFolders()
        {
            try
            {
                DeleteTempAttachmentsFolder();
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
            }

            try
            {
                // GetEmailTempFolder creates the folder first if needed, so the recursive delete
                // always has a target.
                Directory.Delete(GetEmailTempFolder(), true);
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
            }
        }
    }
}
