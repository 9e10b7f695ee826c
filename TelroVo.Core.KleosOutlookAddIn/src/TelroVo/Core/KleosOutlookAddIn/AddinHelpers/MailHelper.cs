/*
 * Wraps one Outlook mail item for the store-mail flow. It holds helpers that run work on the
 * thread pool under an optional cancellation token, and report store failures to the log and to a
 * message box. It also reads and writes a thread identifier in the mail body, capped at
 * MAX_THREADID_LENGTH characters, and closes the active inspector or opens the add-in's detached
 * window.
 */
using System;
using Microsoft.Office.Interop.Outlook;
using System.Windows;
using TelroVo.Core.Outlook.Model;
using System.Threading.Tasks;
using System.Threading;
using Serilog;
using System.Windows.Threading;
using TelroVo.Core.DocumentHelper.Mail;
using System.Net.Mail;

namespace TelroVo.Core.KleosOutlookAddIn.AddinHelpers
{
    public partial class MailHelper
    {
        readonly MailItem _mail;
        /// <summary>
        /// Left at its default when the mail-only constructor is used, so the work started by
        /// RunWithCancellation then cannot be cancelled.
        /// </summary>
        private CancellationToken _cancToken;


        #region Private Constants

        /// <summary>
        /// Il numero massimo di caratteri della stringa di ThreadID
        /// </summary>
        private const int MAX_THREADID_LENGTH = 36;

        #endregion

        #region Constructor

        /// <summary>
        /// Chains to the mail-only constructor first, then stores the token.
        /// </summary>
        public MailHelper(MailItem mail, CancellationToken cancToken) : this(mail)
        {
            _cancToken = cancToken;
        }

        public MailHelper(MailItem mail)
        {
            _mail = mail;
        }

        #endregion

        public async Task RunWithCancellation(System.Action action)
        {
            try
            {
                // The token only stops the action if it is cancelled before the action starts.
                // That case surfaces as TaskCanceledException, which is logged at debug level and
                // swallowed; other exceptions reach the caller.
                await Task.Run(action, _cancToken);
            }
            catch (TaskCanceledException)
            {
                Log.Debug("Task was cancelled");
            }
        }

        #region MailStore methods

        private static void ShowSendMailError(System.Exception ex, MailItemWrappedInfo mailItem)
        {
            // ex may be null; the message box is shown either way, naming only the mail subject.
            if (ex != null)
            {
                Log.Error("Error during Kleos store mail process.", ex);
                Log.Error($"Message: {ex.Message}\nInnerException: {ex.InnerException}\nStackTrace: {ex.StackTrace}");
            }

            string msg = $"Error during Kleos process, mail subject:\n{mailItem.Subject}";

            MessageBox.Show(msg, "Error during Kleos store mail process.");
        }


        /// <summary>
        /// Recupera il testo del ThreadID
        /// </summary>
        private static string GetKleosThreadID(string mailBody)
        {
            return ThreadIDManager.GetThreadID(mailBody, MAX_THREADID_LENGTH);
        }

        /// <summary>
        /// Scrive il ThreadID, all'interno del'body della mail.
        /// </summary>
        private static string WriteKleosThreadID(ref string threadID, string mailBody)
        {

            // threadID is passed by ref so SetThreadID can replace the caller's value.
            return ThreadIDManager.SetThreadID(ref threadID, mailBody, MAX_THREADID_LENGTH);

        }

        private static void CloseActiveInspector(OlInspectorClose closeOption)
        {
            //Sembra ci sia un problema di bug della funzionalità di hide, in questo caso facciamo la chiusura dell'inspector
            Globals.ThisAddIn.Application.ActiveInspector().Close(closeOption);
        }

        private static void ShowDetachedWindow(MailItemInfo mailItemInfo)
        {
            Globals.ThisAddIn.ShowDetachedWindow(mailItemInfo);
        }

        #endregion
    }
}
