/*
 * Connects Outlook windows to a WPF task pane and keeps that pane's shell view model in step with
 * the mail the user selects, answers inline or sends. Each explorer and inspector is wrapped in an
 * OutlookExplorer or OutlookInspector held in a static list. The Find helpers look wrappers up in
 * those lists, and the Close handlers remove them. Selection events are debounced by a one-second
 * WinForms timer, filtered per explorer against the previous set of EntryIDs, and turned into
 * MailItemInfo objects by MailHelper, with sender data from GetCurrentUserInfo. Sending is handled
 * in two stages: ItemSend can warn and cancel, and an item-added handler later matches the sent
 * mail against MailInSending, saves it to disk and runs the stored callback. The rest is VSTO
 * start-up plumbing that builds CustomTaskPanes and the ribbon.
 */
using Microsoft.Office.Interop.Outlook;
using System.Configuration;
using System.IO;
using System;
using System.Windows.Forms;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Commons.Views.ModalWindows;
using TelroVo.Kleos.Outlook.Infrastractures.WPF;
using Serilog.Events;
using Serilog;
using System.Threading;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;
using TelroVo.Core.KleosOutlookAddIn.AddinHelpers;
using Newtonsoft.Json;
using System.Net.Mail;
using Redemption;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Win32;
using Microsoft.Office.Tools;
using Application = Microsoft.Office.Interop.Outlook.Application;
using Exception = System.Exception;

namespace TelroVo.Core.KleosOutlookAddIn
{
    [Microsoft.VisualStudio.Tools.Applications.Runtime.StartupObjectAttribute(0)]
    [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    public sealed partial class ThisAddIn : Microsoft.Office.Tools.Outlook.OutlookAddInBase
    {
        /// <summary>
        /// Wrapped explorers. m_Explorers_NewExplorer adds to this list, WrappedWindow_Close
        /// removes from it, and FindOutlookExplorer scans it by comparing the stored Outlook window
        /// object by reference.
        /// </summary>
        private static List<OutlookExplorer> _activeWindows = new List<OutlookExplorer>();
        /// <summary>
        /// Wrapped inspectors. FindOutlookInspector scans this list, and
        /// WrappedInspectorWindow_Close removes the wrapper when its window closes.
        /// </summary>
        private static List<OutlookInspector> _activeInspectors = new List<OutlookInspector>();

        public System.Windows.Threading.Dispatcher Dispatcher => _dispatcher;

        /// <summary>
        /// Reports whether the selected mails of one explorer differ from the set stored for it,
        /// and stores the new set when they do. Lists count as equal when they have the same length
        /// and every id of the new list is found in the old one, so order does not matter. For
        /// example, a stored [A,B] against a new [B,A] gives 2 = 2 and an intersection of 2, so the
        /// result is false. A new [A,C] gives an intersection of 1, so the result is true and [A,C]
        /// replaces the stored list.
        /// </summary>
        private bool IsLastSelectionChanged(Guid explorerGuid, IEnumerable<MailItem> selectedMails)
        {
            // The whole compare-and-replace runs under lastSelectedLock, so two overlapping
            // callers cannot both see the old entry and both overwrite it.
            lock (lastSelectedLock)
            {
                // A null selection counts as changed and leaves the stored entry for this explorer
                // untouched.
                if (selectedMails == null)
                {
                    return true;
                }

                // The EntryIDs are read once, here, so the stored previous selection keeps the ids
                // of that selection.
                var allEntryIds = selectedMails.Select(x =>
                {
                    try
                    {
                        return x.EntryID;
                    }
                    catch (COMException)
                    {
                        return null; // Mail modified and closed/sent?
                    }
                }).ToList();

                // Intersect yields distinct values. A list with a repeated id, such as two nulls
                // from failed EntryID reads, therefore always has a larger count than its
                // intersection and always counts as changed.
                if (_lastSelectedMailEntryIds.ContainsKey(explorerGuid))
                {
                    // Set to true only in case of difference, increasing performance.
                    if (_lastSelectedMailEntryIds[explorerGuid].Count() != allEntryIds.Count() ||
                        _lastSelectedMailEntryIds[explorerGuid].Intersect(allEntryIds).Count() != allEntryIds.Count())
                    {
                        _lastSelectedMailEntryIds[explorerGuid] = allEntryIds;
                        return true;
                    }

                    return false;
                }

                // The first selection seen for an explorer is stored and reported as a change, so
                // the pane is always filled on the first check.
                _lastSelectedMailEntryIds.Add(explorerGuid, allEntryIds);
                return true;
            }
        }

        /// <summary>
        /// Writes the pane-enabled flag to user settings and saves at once. The value then survives
        /// a restart, and later reads of IsKleosAddinEnabled see it.
        /// </summary>
        internal static void SetAddinStatus(bool enabled)
        {
            Properties.Settings.Default.IsKleosAddinEnabled = enabled;
            Properties.Settings.Default.Save();
        }

        #region INTERCEPT MAIL IN SENDING

        /// <summary>
        /// ItemSend handler. It finds the wrapper for the inspector showing the mail and looks for
        /// the shell view model in its WPF pane. Only an external mail with a non-zero DocumentId
        /// and MailStoreMode.InAttachment triggers the warning. Any answer other than Yes sets
        /// Cancel, which makes Outlook drop the send.
        /// </summary>
        void Application_ItemSend(object Item, ref bool Cancel)
        {
            var oi = FindOutlookInspector((Item as MailItem)?.GetInspector);
            if (oi?.TaskPane != null && oi.TaskPane.Control is TaskPaneWpfControlHost)
            {
                var viewModel = ((TaskPaneWpfControlHost)oi.TaskPane.Control).GetShell().DataContext as IShellViewModel;

                if (viewModel != null)
                {
                    if (viewModel.Content.MailItem.ExternalMail &&
                        viewModel.Content.MailItem.DocumentId != 0 &&
                        viewModel.Content.MailItem.MailStoreMode == MailStoreMode.InAttachment)
                    {
                        // Each text is looked up by a resource key and falls back to the given
                        // English text when no localized string exists.
                        var dialogResult = System.Windows.Forms.MessageBox.Show(
                            viewModel.LocalizationService.LocalizedString("Resources/Kleos.Outlook.AddIn/WaringBodyMailSentFromOutlook/", "By continuing, the email will be sent but no changes will be uploaded to Kleos. The draft email will still be checked out in Kleos. Use the \"Send and file\" action in KFO to bring the changes to Kleos. Do you want to continue?"),
                            viewModel.LocalizationService.LocalizedString("Resources/Kleos.Outlook.AddIn/WaringTitleMailSentFromOutlook/", "Kleos for Outlook"),
                            MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

                        if (dialogResult != DialogResult.Yes) {
                            Cancel = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects one sent-mail folder per store. It walks the 1-based Stores collection and
        /// tries GetDefaultFolder first. When that throws, it reads a binary store property,
        /// converts it to a string and searches the store's top two folder levels for a folder with
        /// that EntryID. Each store has its own try/catch, so one failing store is logged and
        /// skipped while the others are still read. An outer failure returns whatever was gathered
        /// so far.
        /// </summary>
        private IEnumerable<Folder> GetListOfSentMailFolders()
        {
            // MAPI property tag in the proptag namespace. PropertyAccessor reads it as binary, and
            // BinaryToString turns it into the hex string form that Folder.EntryID uses.
            string olSentItemsEntryID = "http://schemas.microsoft.com/mapi/proptag/0x35E40102";
            List<Folder> sentMailFolders = new List<Folder>();
            try
            {
                NameSpace olNs = Application.GetNamespace("MAPI");
                Stores stores = olNs.Stores;
                // Outlook COM collections are indexed from 1, so the loop runs from 1 to Count
                // inclusive.
                for (var i = 1; i <= stores.Count; i++)
                {
                    Store oStore = null;
                    Folder rootFolder = null;
                    Folders subFolders = null;
                    PropertyAccessor pa = null;
                    try
                    {
                        oStore = stores[i];

                        try
                        {
                            sentMailFolders.Add(oStore.GetDefaultFolder((OlDefaultFolders.olFolderSentMail)) as Folder);
                            // continue still runs the finally below, so the store object is
                            // released on this path too.
                            continue;
                        }
                        catch (Exception ex)
                        {
                            Log.Error($"Error retrieving information about default sent folder of store {oStore?.DisplayName} path {oStore?.FilePath} id {oStore?.StoreID}, {ex.ToString()}");
                        }

                        // Reached only when GetDefaultFolder threw. It is the fallback search by
                        // property value.
                        if (oStore != null)
                        {
                            rootFolder = oStore.GetRootFolder() as Folder;

                            if (rootFolder != null)
                            {
                                subFolders = rootFolder.Folders;

                                pa = oStore.PropertyAccessor;
                                var result = pa.GetProperty(olSentItemsEntryID);
                                string sentMailEntryID = pa.BinaryToString(result);

                                FindFolder(sentMailFolders, sentMailEntryID, subFolders, 1);
                            }

                        }


                    }
                    catch (COMException ex)
                    {
                        Log.Error($"Error retrieving information about sent folder of store {oStore?.DisplayName} path {oStore?.FilePath} id {oStore?.StoreID}, {ex.ToString()}");
                    }
                    catch (Exception ex)
                    {
                        Log.Error($"Error retrieving information about sent folder of store {oStore?.DisplayName} path {oStore?.FilePath} id {oStore?.StoreID}, {ex.ToString()}");
                    }
                    finally
                    {
                        // COM references taken inside the loop are released in the reverse order
                        // they were obtained, whether the store succeeded or failed.
                        if (pa != null)
                            ComObject.Release(pa);

                        if (subFolders != null)
                            ComObject.Release(subFolders);

                        if (rootFolder != null)
                            ComObject.Release(rootFolder);

                        if (oStore != null)
                            ComObject.Release(oStore);
                    }
                }

                // The collection and namespace are released only after the loop, because every
                // iteration indexes into stores.
                ComObject.Release(stores);
                ComObject.Release(olNs);
            }
            catch (Exception ex)
            {
                Log.Error($"Errror retrieving sent folders {ex.ToString()}");
            }
            return sentMailFolders;
        }

        /// <summary>
        /// Depth-limited search for a folder whose EntryID equals sentMailEntryID. Level 1 is the
        /// root's children and level 2 their children, and a call at level 3 returns false at once.
        /// For root → A → B, both A and B are checked, but B's children are not. A match is added
        /// to the list and not released, so the list keeps that reference. Non-matching folders are
        /// released after their subtree is searched.
        /// </summary>
        private bool FindFolder(List<Folder> sentMailFolders, string sentMailEntryID, Folders folders, int currentLevel)
        {
            if (currentLevel > 2)
                return false;

            // An empty id or missing collection ends the search without a match.
            if (!string.IsNullOrEmpty(sentMailEntryID) && folders != null)
            {
                for (var j = 1; j <= folders.Count; j++)
                {
                    Folder subFolder = folders[j] as Folder;

                    if (subFolder.EntryID == sentMailEntryID)
                    {
                        sentMailFolders.Add(subFolder);
                        Log.Verbose($"Retrieved information about store {subFolder.Store?.DisplayName} folder {subFolder.FullFolderPath}");
                        // Returning true stops every enclosing loop, so at most one folder per
                        // call chain is added.
                        return true;
                    }
                    else
                    {
                        try
                        {
                            if (subFolder.Folders != null && subFolder.Folders.Count > 0)
                            {
                                if (FindFolder(sentMailFolders, sentMailEntryID, subFolder.Folders, currentLevel + 1))
                                    return true;
                            }
                        }
                        finally
                        {
                            // Runs after the recursive call returns, so a subtree is fully
                            // searched before its parent folder object is released.
                            ComObject.Release(subFolder);
                        }
                    }
                }
            }
            return false;
        }

        #endregion INTERCEPT MAIL IN SENDING

        /// <summary>
        /// Shows the explorer's pane only in the Mail module and only while the enabled setting is
        /// on. Changing Visible raises VisibleChanged, but TaskPane_VisibleChanged saves the
        /// setting only while the explorer is in the Mail module, so switching away does not store
        /// a false value.
        /// </summary>
        private void NavigationPane_ModuleSwitch(NavigationModule CurrentModule)
        {
            var oe = FindOutlookExplorer(Globals.ThisAddIn.Application.ActiveExplorer());
            if (oe?.TaskPane != null)
            {
                oe.TaskPane.Visible = (CurrentModule.NavigationModuleType == OlNavigationModuleType.olModuleMail) && Properties.Settings.Default.IsKleosAddinEnabled;
            }
        }

        /// <summary>
        /// Handles a mail appearing among sent items while MailInSending holds pending sends. The
        /// mail's named id property is the key into MailInSending. On a hit, the pending
        /// MailItemInfo is filled from the sent mail, the mail is saved to disk, the entry is
        /// removed and its callback runs. If any step of this lookup throws, the catch below falls
        /// back to matching by thread id and subject. The finally releases the COM item on every
        /// path.
        /// </summary>
        private async void _sentItems_ItemAdd(object item)
        {            
            if (item is MailItem && MailInSending?.Count > 0)
            {
                try
                {
                    try
                    {
                        var mailItem = item as MailItem;

                        // The lambdas give the built info access to the post-send window, the
                        // inline-response send, pane show/hide and the prepared-mail helpers of
                        // this class.
                        MailItemInfo mailInfo = new MailHelper(mailItem).GetMailInfo(await GetCurrentUserInfo(), 
                            (mailItemInfo) => ActionAfterSendMail(mailItemInfo),
                            () => SendMailInlineResponse(),
                            (show) => showHideItem(show),
                            (body, propertyName) => OpenNewPreparedEmail(body, propertyName));

                        try
                        {
                            PropertyAccessor propAcc = mailItem.PropertyAccessor;
                            string uniqueId;
                            try
                            {
                                // Named MAPI string property in the PS_INTERNET_HEADERS property
                                // set. Its value was put on the mail before sending and is the key
                                // of MailInSending.
                                uniqueId = propAcc.GetProperty("http://schemas.microsoft.com/mapi/string/{00020386-0000-0000-C000-000000000046}/X-KleosId");
                            }
                            finally
                            {
                                // Released in a finally so the accessor is freed even when
                                // GetProperty throws and control moves to the fallback path.
                                if (propAcc != null)
                                {
                                    ComObject.Release(propAcc);
                                }
                            }

                            // Each entry pairs an async callback with the MailItemInfo prepared
                            // before sending. The callback decides whether the mail gets
                            // categorised.
                            if (MailInSending.TryGetValue(uniqueId, out Tuple<Func<MailItemInfo, Task<bool>>, MailItemInfo> onSentInfo))
                            {
                                var threadId = mailItem.GetThreadId(false);

                                Log.Verbose($"Mail with threadId {threadId} is sent");

                                onSentInfo.Item2.ThreadID = threadId;
                                onSentInfo.Item2.Body = mailItem.Body;
                                onSentInfo.Item2.BodyHtml = mailItem.GetBodyHtmlWithBase64(mailItem.HTMLBody);
                                onSentInfo.Item2.MailDate = mailItem.SentOn;

                                // Only the three Outlook importance values are mapped. Any other
                                // value leaves the Priority already set on the pending info.
                                switch (mailItem.Importance)
                                {
                                    case OlImportance.olImportanceHigh:
                                        onSentInfo.Item2.Priority = MailPriority.High;
                                        break;
                                    case OlImportance.olImportanceLow:
                                        onSentInfo.Item2.Priority = MailPriority.Low;
                                        break;
                                    case OlImportance.olImportanceNormal:
                                        onSentInfo.Item2.Priority = MailPriority.Normal;
                                        break;
                                    default:
                                        break;
                                }

                                // Recipients, sender and attachments come from the info built from
                                // the sent copy, not from the draft.
                                onSentInfo.Item2.From = mailInfo.From;
                                onSentInfo.Item2.TO = mailInfo.TO;
                                onSentInfo.Item2.CC = mailInfo.CC;
                                onSentInfo.Item2.BCC = mailInfo.BCC;
                                onSentInfo.Item2.Attachments = mailInfo.Attachments;

                                try
                                {
                                    // The second argument is passed as true to SaveOnDisk. The
                                    // returned path is recorded in the wrapped info, so the
                                    // callback can read the saved file.
                                    var path = mailItem.SaveOnDisk(onSentInfo.Item2.MailFormat, true);
                                    onSentInfo.Item2.MailItemWrappedInfo.SetPath(path);

                                    // The entry is removed before the callback is awaited, so
                                    // another ItemAdd for the same id during the await finds
                                    // nothing and does not process the mail twice.
                                    MailInSending.Remove(uniqueId);

                                    var result = await onSentInfo.Item1?.Invoke(onSentInfo.Item2);

                                    if (result == true)
                                    {
                                        // When the pending info has no MailCategory, a fixed
                                        // default category name is applied.
                                        mailItem.CatalogueMail(onSentInfo.Item2.MailCategory ?? "Filed in Kleos");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.Error(ex, $"Error retrieve mail information {ex.Message} {ex.StackTrace}");
                                }
                            }
                            else
                            {
                                Log.Information("mail not found in sent items of kfo");
                                Log.Information(JsonConvert.SerializeObject(mailInfo));
                            }

                        }
                        catch
                        {
                            // Fallback when the id property could not be read or the direct path
                            // threw. The mail's thread id is compared with the ThreadID stored on
                            // each pending entry.
                            if (MailInSending.Count > 0)
                            {
                                var threadId = mailItem.GetThreadId(false);

                                Log.Verbose($"Mail with threadId {threadId} is sent");

                                // Both thread id and subject must match, and the first matching
                                // entry wins. Two pending mails with the same subject in the same
                                // thread are therefore taken in enumeration order.
                                var sent = MailInSending
                                        .FirstOrDefault(x => x.Value.Item2.ThreadID == threadId && x.Value.Item2.Subject == mailItem.Subject);
                                // FirstOrDefault over key/value pairs returns a default pair with
                                // a null Value when nothing matches, so this is the "found" test.
                                if (sent.Value != null)
                                {
                                    // Removed as on the first path, so a later mail of the thread does not match it again.
                                    MailInSending.Remove(sent.Key);
                                    await ManageSentMail(mailItem, threadId, sent.Value, mailInfo);
                                }

                            }
                        }                            
                    }
                    catch (COMException ex)
                    {
                        Log.Error(ex, $"Error retrieve mail information {ex.Message} {ex.StackTrace}");
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, $"Error retrieve mail information {ex.Message} {ex.StackTrace}");
                    }
                }
                finally
                {
                    // item is the same COM object as mailItem, so this single release covers both.
                    if (item != null)
                    {
                        ComObject.Release(item);
                    }
                }
            }
        }

        /// <summary>
        /// Fills the pending entry from the sent mail, saves the mail to disk, and runs its
        /// callback. A true result categorises the mail. The caller has removed the entry from
        /// MailInSending.
        /// </summary>
        private async Task ManageSentMail(MailItem mailItem, string threadId, Tuple<Func<MailItemInfo, Task<bool>>, MailItemInfo> sentInfo, MailItemInfo info)
        {            
                // Copies the same fields as the direct path in _sentItems_ItemAdd. A change to one
                // copy usually needs the same change in the other.
                sentInfo.Item2.ThreadID = threadId;
                sentInfo.Item2.Body = mailItem.Body;
                sentInfo.Item2.BodyHtml = mailItem.GetBodyHtmlWithBase64(mailItem.HTMLBody);
                sentInfo.Item2.MailDate = mailItem.SentOn;

                switch (mailItem.Importance)
                {
                    case OlImportance.olImportanceHigh:
                        sentInfo.Item2.Priority = MailPriority.High;
                        break;
                    case OlImportance.olImportanceLow:
                        sentInfo.Item2.Priority = MailPriority.Low;
                        break;
                    case OlImportance.olImportanceNormal:
                        sentInfo.Item2.Priority = MailPriority.Normal;
                        break;
                    default:
                        break;
                }

                sentInfo.Item2.From = info.From;
                sentInfo.Item2.TO = info.TO;
                sentInfo.Item2.CC = info.CC;
                sentInfo.Item2.BCC = info.BCC;
                sentInfo.Item2.Attachments = info.Attachments;

                try
                {
                    // The save and the callback share one try, so a failed save skips the
                    // callback, and the mail is not categorised.
                    var path = mailItem.SaveOnDisk(sentInfo.Item2.MailFormat, true);
                    sentInfo.Item2.MailItemWrappedInfo.SetPath(path);
                    var result = await sentInfo.Item1?.Invoke(sentInfo.Item2);

                    if (result == true)
                    {
                        mailItem.CatalogueMail(sentInfo.Item2.MailCategory ?? "Filed in Kleos");
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, $"Error retrieve mail information {ex.Message} {ex.StackTrace}");
                }                            
        }

        /// <summary>
        /// Builds the log file path from a relative path in the app setting named by
        /// LOCAL_LOG_PATH, under the roaming ApplicationData folder. It creates the directory when
        /// missing. For example, a setting of Logs\\addin.log gives
        /// ApplicationData\\Logs\\addin.log and creates ApplicationData\\Logs. A missing setting
        /// makes Path.Combine throw on null, and any other failure also lands in the catch, which
        /// returns a fixed file name directly under ApplicationData.
        /// </summary>
        private string RetrieveLocalLogPath()
        {
            try
            {
                var relativePath = ConfigurationManager.AppSettings[LOCAL_LOG_PATH];

                var localPath = Path.Combine(
                       Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                       relativePath);

                var directoryPath = Path.GetDirectoryName(localPath);
                if (!Directory.Exists(directoryPath)) {
                    Directory.CreateDirectory(directoryPath);
                }

                return localPath;
            }
            catch {
                return Path.Combine(
                       Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                       "KFO.log");
            }
        }

        /// <summary>
        /// Logs every exception caught by the global watcher and sets TrySuppress on it.
        /// </summary>
        private void GlobalExceptionWatcher_GlobalExceptionCaught(object sender, GlobalExceptionWatcherCaughtEventArgs e)
        {
            Log.Error(e.Error.ToString());
            e.TrySuppress = true;  // Mark this exception as suppressed.
        }

        /// <summary>
        /// When an inline reply closes, the active explorer's token is refreshed. Stored selections
        /// are cleared for every explorer, so the next selection check reports a change and reloads
        /// the pane.
        /// </summary>
        private void ThisAddIn_InlineResponseClose()
        {
            var oe = FindOutlookExplorer(Globals.ThisAddIn.Application.ActiveExplorer());
            oe?.RefreshToken();

            _lastSelectedMailEntryIds.Clear();
        }

        /// <summary>
        /// Handles an inline reply or forward opening in the reading pane. The pending debounce
        /// timer is stopped first, so a delayed selection callback cannot replace the inline mail
        /// in the pane. A visible pane with a shell view model gets the list view when several
        /// mails are selected, and otherwise gets the inline item through ChangedMail.
        /// </summary>
        private async void ThisAddIn_InlineResponse(object Item)
        {
            try
            {
                ResetEvent();

                var mailItems = Globals.ThisAddIn.Application.ActiveExplorer().Selection?.OfType<MailItem>();

                var existingWindow = FindOutlookExplorer(Globals.ThisAddIn.Application.ActiveExplorer());
                
                if (existingWindow?.TaskPane != null && existingWindow.TaskPane.Visible)
                {
                    var shellViewModel = ((TaskPaneWpfControlHost)existingWindow.TaskPane.Control).GetShell().DataContext as IShellViewModel;
                    if (shellViewModel != null)
                    {
                        // Count() enumerates the lazy OfType query over the live Selection here.
                        // Only MailItem entries are counted.
                        if (mailItems.Count() > 1)
                        {
                            await NotifyMultipleItemSelected(mailItems, shellViewModel);
                        }
                        else
                        {
                            await ChangedMail(existingWindow, shellViewModel, Item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Verbose("ThisAddIn_InlineResponse - There was an error during the process");
                Log.Error(string.Format("Message: {0}\nInnerException: {1}\nStackTrace: {2}", ex.Message, ex.InnerException, ex.StackTrace));
            }
        }

        /// <summary>
        /// Finds the one custom task pane whose window is the active window and whose title is the
        /// one m_Explorers_NewExplorer gives its panes, and sets its visibility. Single throws when
        /// none or several match, and the empty catch then makes the call do nothing.
        /// </summary>
        internal void showHideItem(bool show)
        {
            try
            {
                var myTaskPane = CustomTaskPanes.ToList().Single(s => s.Window == Application.ActiveWindow() && s.Title == "Kleos");

                myTaskPane.Visible = show;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens a new, unaddressed low-importance mail with the given body. It also adds a yes/no
        /// user property named by propertyName, set to false. Display(false) opens the window without
        /// making it modal.
        /// </summary>
        private void OpenNewPreparedEmail(string body, string propertyName)
        {
            var oApp = new Microsoft.Office.Interop.Outlook.Application();
            var oNewMail = (_MailItem)oApp.CreateItem(OlItemType.olMailItem);
            oNewMail.Subject = "";
            oNewMail.To = "";
            oNewMail.Body = body;
            oNewMail.Importance = OlImportance.olImportanceLow;
            // The user property has to be added before the indexer on the next line can find it by
            // name.
            oNewMail.UserProperties.Add(propertyName, OlUserPropertyType.olYesNo,
                Type.Missing, Type.Missing);
            oNewMail.UserProperties[propertyName].Value = false;
            oNewMail.Display(false);
        }

        /// <summary>
        /// Sends the active inline response through Redemption's SafeExplorer. The add-in's own
        /// folder is found from the assembly CodeBase URI, with percent-escapes such as %20
        /// decoded, and both DLL paths point beside the assembly so the loader can pick the one
        /// matching the process bitness. The loader locations are set before new_SafeExplorer,
        /// which loads the DLL. Failures are only logged.
        /// </summary>
        private void SendMailInlineResponse()
        {
            try
            {
                Log.Verbose("SendMailInlineResponse");

                var codeBase = Assembly.GetExecutingAssembly().CodeBase;
                var uri = new UriBuilder(codeBase);
                var pathSafe = Uri.UnescapeDataString(uri.Path);
                var strAddinFolder = Path.GetDirectoryName(pathSafe);

                RedemptionLoader.DllLocation64Bit = Path.Combine(strAddinFolder, "Redemption64.dll");
                RedemptionLoader.DllLocation32Bit = Path.Combine(strAddinFolder, "Redemption.dll");

                Log.Verbose(RedemptionLoader.DllLocation32Bit);
                Log.Verbose(RedemptionLoader.DllLocation64Bit);

                var exp = RedemptionLoader.new_SafeExplorer();
                exp.Item = Globals.ThisAddIn.Application.ActiveExplorer();
                exp.ActiveInlineResponseSend();
            }
            catch (Exception ex)
            {
                Log.Verbose("SendMainInlineResponse - There was an error during the process");
                Log.Error(string.Format("Message: {0}\nInnerException: {1}\nStackTrace: {2}\nSource: {3}", ex.Message, ex.InnerException, ex.StackTrace, ex.Source));
            }
        }

        /// <summary>
        /// Sends the mail shown in the active inspector's wrapped window.
        /// </summary>
        private void Environment_MailSent(object sender, MailEventArgs e)
        {
            var currentInspector = Application.ActiveInspector();
            var oi = FindOutlookInspector(currentInspector);

            if (oi.Window.CurrentItem is MailItem)
            {
                var currentMail = oi.Window.CurrentItem as MailItem;
                currentMail.Send();
            }
        }

        /// <summary>
        /// Opens the post-send window only when the pane setting is on, info was given, and the
        /// info asks for additional steps.
        /// </summary>
        private void ActionAfterSendMail(MailItemInfo mailInfo)
        {
            if (Properties.Settings.Default.IsKleosAddinEnabled && mailInfo != null && mailInfo.AdditionalInfo.ShowAdditionalSteps)
            {
                ShowDetachedWindow(mailInfo);
            }
        }

        /// <summary>
        /// Builds and shows a borderless WinForms window that hosts the WPF shell through an
        /// ElementHost. TheWindowsFormsSynchronizationContext.Send runs the delegate on the UI
        /// thread and blocks the caller until it returns. Size is 70% of the screen under the
        /// cursor with a minimum of 1000×650. A 1920×1080 screen gives 1344×756 placed 288 px from
        /// the left. A 1280×720 screen gives 896 and 504, raised to 1000×650.
        /// </summary>
        public void ShowDetachedWindow(MailItemInfo mailInfo)
        {
            Globals.ThisAddIn.TheWindowsFormsSynchronizationContext.Send(
            new SendOrPostCallback(
              delegate
              {
                  Form form = new Form();

                  // Reading form.Handle here forces the window handle to be created, so the
                  // container gets a real handle before the form is shown.
                  var container = new ShellContainer(() => form.Close(), form.Handle);

                  ResourcesMerger.Initialize(container, outlookAddinApplication, settingsService, new WindowService(() => form.Close()), true, mailInfo, true);

                  var elementHost = new System.Windows.Forms.Integration.ElementHost();
                  elementHost.Dock = DockStyle.Fill;

                  container.InitializeComponent();

                  var screen = System.Windows.Forms.Screen.FromPoint(Cursor.Position);

                  form.FormBorderStyle = FormBorderStyle.None;
                  form.Controls.Add(elementHost);
                  elementHost.Child = container;
                  form.Width = Math.Max(1000, Convert.ToInt32((screen.Bounds.Width * 0.7)));
                  form.Height = Math.Max(650, Convert.ToInt32((screen.Bounds.Height * 0.7)));
                  form.Icon = Properties.Resources.kleos_icon_eu;
                  // When the form closes, its shell view model is untracked, matching the
                  // untracking done when panes are removed.
                  form.FormClosing += (o, e) =>
                  {
                      outlookAddinApplication.UntrackShellViewModel((IShellViewModel)container.DataContext);
                  };
                  // Manual start position is needed, or WinForms ignores the Left and Top values
                  // computed below.
                  form.StartPosition = FormStartPosition.Manual;
                  form.Left = screen.Bounds.Left + (screen.Bounds.Width / 2) - (form.Width / 2);
                  form.Top = screen.Bounds.Top + (screen.Bounds.Height / 2) - (form.Height / 2);
                  form.Show();
              }), null);
        }

        /// <summary>
        /// Linear scan. The == on object compares references, so the caller must pass the same
        /// window object that was stored. A window that is not tracked gives null.
        /// </summary>
        internal static OutlookExplorer FindOutlookExplorer(object window)
        {
            foreach (OutlookExplorer explorer in _activeWindows)
            {
                if (explorer.Window == window)
                {
                    return explorer;
                }
            }
            return null;
        }

        /// <summary>
        /// Same reference-equality scan as FindOutlookExplorer, over inspector wrappers. It returns
        /// null when no wrapper matches.
        /// </summary>
        internal static OutlookInspector FindOutlookInspector(object window)
        {
            foreach (OutlookInspector inspector in _activeInspectors)
            {
                if (inspector.Window == window)
                {
                    return inspector;
                }
            }
            return null;
        }

        /// <summary>
        /// Sets up a newly opened explorer and then works out the pane status. A new wrapper is
        /// created only when the explorer is not tracked yet. It gets a fresh ExplorerGuid as its
        /// key for selection tracking, has its window and pane events hooked, and gets a pane whose
        /// initial visibility follows the saved setting. The busy flag is set before the status
        /// work and cleared in the finally on every path, including the early return.
        /// </summary>
        private async void m_Explorers_NewExplorer(Explorer Explorer)
        {
            OutlookExplorer oe = FindOutlookExplorer(Explorer);

            if (oe == null)
            {
                oe = new OutlookExplorer(Explorer);
                _activeWindows.Add(oe);
                oe.Window = Explorer;
                // This Guid, not the COM object, is the key IsLastSelectionChanged uses for this
                // explorer's stored selection.
                oe.ExplorerGuid = Guid.NewGuid();

                Explorer.SelectionChange += Exp_SelectionChange;
                Explorer.InlineResponse += ThisAddIn_InlineResponse;
                Explorer.InlineResponseClose += ThisAddIn_InlineResponseClose;
                Explorer.NavigationPane.ModuleSwitch += NavigationPane_ModuleSwitch;

                if (oe.TaskPane == null)
                {
                    // The factories are lambdas, so the pane control reads the application,
                    // settings and wrapper when it needs them.
                    oe.TaskPane = CustomTaskPanes.Add(new TaskPaneWpfControl(() => outlookAddinApplication, () => settingsService, () => oe),
                        "Kleos", oe.Window);
                }

                oe.TaskPane.VisibleChanged += this.TaskPane_VisibleChanged;
                oe.Close += WrappedWindow_Close;
                oe.InvalidateControl += WrappedWindow_InvalidateControl;

                oe.TaskPane.Visible = Properties.Settings.Default.IsKleosAddinEnabled;
            }

            try
            {
                var shell = ((TaskPaneWpfControlHost)oe.TaskPane.Control).GetShell().DataContext as IShellViewModel;

                shell?.SetIsBusy(true);

                // Starts the one-second debounce. The call after the status checks restarts the
                // same timer, so only one selection callback runs, about a second after that later
                // call.
                this.Exp_SelectionChange();

                UserStatus userStatus = UserStatus.Unknown;
                AddinInstanceStatus addinStatus = AddinInstanceStatus.Unknown;
                CourtesyStatus courtesyStatus = CourtesyStatus.Unknown;

                if (Explorer != null)
                {
                    // Null means no inline response is open or the late-bound read failed. In that
                    // case the disable check below can hide the pane.
                    var inLineResponse = this.GetInlineResponse();
                    if (inLineResponse == null)
                    {
                        //- non siamo in caso di inline response
                    }
                    else//siamo in modalità InlineResponse
                    {
                        if (Explorer.ActiveInlineResponse != null)
                        {
                            inLineResponse = Explorer.ActiveInlineResponse;
                        }
                    }

                    var currMod = Explorer.NavigationPane.CurrentModule.NavigationModuleType;

                    // In the Mail module the add-in status depends on whether
                    // IsCurrentInstanceEnabled is null. Every other module reports NotVisible.
                    switch (currMod)
                    {
                        case OlNavigationModuleType.olModuleMail:
                            var instanceStatus = IsCurrentInstanceEnabled;

                            instanceStatus = instanceStatus ?? IsCurrentInstanceEnabled;

                            addinStatus = instanceStatus == null ?
                                    AddinInstanceStatus.Disabled :
                                        AddinInstanceStatus.Enabled;

                            break;
                        default:
                            addinStatus = AddinInstanceStatus.NotVisible;
                            break;
                    }

                    if (inLineResponse == null)
                    {
                        // userStatus is still Unknown on this path, so only a Disabled add-in
                        // status enters this branch.
                        if ((addinStatus == AddinInstanceStatus.Disabled || userStatus == UserStatus.Disabled))
                        {
                            // Hide pane
                            userStatus = UserStatus.Logged;
                            // The token is invalidated before the COM reference to the current
                            // mail is released, so nothing keeps using the released object.
                            if (oe.CurrentMail != null)
                            {
                                oe.InvalidateToken();
                                ComObject.Release(oe.CurrentMail);
                            }
                            if (oe.TaskPane.Control != null) oe.TaskPane.Control.Enabled = false;
                            if (oe.TaskPane.Control != null) oe.TaskPane.Control.Visible = false;
                            if (_ribbon != null) _ribbon.Invalidate();
                            // The return still runs the finally, which clears the busy flag.
                            return;
                        }
                        else
                        {
                            if (oe.TaskPane.Control != null) oe.TaskPane.Control.Enabled = true;
                            if (oe.TaskPane.Control != null) oe.TaskPane.Control.Visible = true;
                        }
                    }

                    // ai controlli precendenti consegue la visualizzazione della taskpane
                    this.Exp_SelectionChange();

                    shell?.NotifyAccountChanged();

                    // Both the normal and the error path end by sending the three statuses to the
                    // application object, so the button panel always gets an update.
                    outlookAddinApplication.HandleButtonPanelStatusChangedFromOutlook(addinStatus, userStatus, courtesyStatus);
                }
            }
            catch (Exception)
            {
                // Error fallback. It asks the application for the login state, checks the instance
                // and gets the courtesy status, then replaces each Unknown with Logged, Enabled
                // and GUIDE_SEND_AND_FILE. If any of these lookups throws, the statuses keep their
                // values so far, and the finally still sends them.
                UserStatus userStatus = UserStatus.Unknown;
                AddinInstanceStatus addinStatus = AddinInstanceStatus.Unknown;
                CourtesyStatus courtesyStatus = CourtesyStatus.Unknown;
                try
                {
                    userStatus = outlookAddinApplication.TryGetUserHasLoggedKleos(false);
                    addinStatus = IsCurrentInstanceEnabled == null ? AddinInstanceStatus.Disabled : AddinInstanceStatus.Enabled;
                    courtesyStatus = GetCourtesyStatus();

                    if (userStatus == UserStatus.Unknown)
                    {
                        userStatus = UserStatus.Logged;
                    }

                    if (addinStatus == AddinInstanceStatus.Unknown)
                    {
                        addinStatus = AddinInstanceStatus.Enabled;
                    }

                    if (courtesyStatus == CourtesyStatus.Unknown)
                    {
                        courtesyStatus = CourtesyStatus.GUIDE_SEND_AND_FILE;
                    }
                }
                catch
                {
                    Log.Error("Error retrieve user information");
                }
                finally
                {
                    outlookAddinApplication.HandleButtonPanelStatusChangedFromOutlook(addinStatus, userStatus, courtesyStatus);
                }
            }
            finally
            {
                // Looked up again here because shell from the try block is out of scope. It clears
                // the busy flag set at the start.
                var shell = ((TaskPaneWpfControlHost)oe.TaskPane.Control).GetShell().DataContext as IShellViewModel;

                shell?.SetIsBusy(false);
            }
        }

        /// <summary>
        /// Lazily decides, once per session, whether new items must use the default sending
        /// account. The result is kept in the nullable field _forceDefaultSendingAccount.
        /// Application.Version 16.0.x gives the key path Office\\16.0\\Outlook\\Options\\Mail. The
        /// value counts as true only when its text is "1". A missing value returns the default 0,
        /// and a missing key returns null, which becomes an empty string. Both give false. When
        /// false, a JSON setting is tried next. Any failure caches false.
        /// </summary>
        private bool ForceDefaultSendingAccount
        {
            get
            {
                if (!_forceDefaultSendingAccount.HasValue)
                {
                    try
                    {
                        Version oVer = new Version(Application.Version);
                        string strOutlookVersion = string.Format("{0}.{1}", oVer.Major, oVer.Minor);
                        _forceDefaultSendingAccount = string.Equals(Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Office\" + strOutlookVersion + "\\Outlook\\" + "Options\\Mail", "NewItemsUseDefaultSendingAccount", 0)?.ToString() ?? string.Empty, "1", StringComparison.InvariantCultureIgnoreCase);

                        if (!_forceDefaultSendingAccount.Value)
                        {
                            try
                            {
                                // get the value of the new setting (known as of Outlook 2013)
                                var jsonStringForceDefaultSendingAccount = Microsoft.Win32.Registry.GetValue(
                                    @"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Office\Outlook\Settings\Data", "global_Mail_SendNewItemsUseDefaultSendingAccount", null);
                                if (jsonStringForceDefaultSendingAccount != null)
                                {
                                    // The registry value holds a JSON object, and its "value"
                                    // field is cast to bool. A missing field or a non-boolean
                                    // token throws, and the inner catch stores false.
                                    _forceDefaultSendingAccount = (bool)Newtonsoft.Json.Linq.JObject.Parse(jsonStringForceDefaultSendingAccount.ToString())["value"];
                                }
                            }
                            catch
                            {
                                _forceDefaultSendingAccount = false;
                            }
                        }
                    }
                    catch
                    {
                        Log.Error($"Error to retrieve outlook version {Application?.Version}");
                        _forceDefaultSendingAccount = false;
                    }
                }
                return _forceDefaultSendingAccount.Value;
            }
        }

        /// <summary>
        /// Works out the sender to show for the current context. Unless the check is excluded and
        /// the default sending account is forced, the first account whose SMTP address appears,
        /// ignoring case, in the current folder's full path is used. A mailbox root named after the
        /// account address is such a case. Next comes the account whose delivery store is the
        /// folder's store, and last the session's current user. Errors are logged and the
        /// RecipientInfo built so far is returned, which may be empty. The work is synchronous, and
        /// Task.FromResult only wraps the result.
        /// </summary>
        private async Task<RecipientInfo> GetCurrentUserInfo(bool excludeCheckForceDefaultSending = false)
        {
            RecipientInfo result = new RecipientInfo();
            Folder folder = null;
            try
            {
                if (!excludeCheckForceDefaultSending && ForceDefaultSendingAccount)
                {
                    result = GetCurrentUserRecipientInfo();
                }
                else
                {
                    folder = Application.ActiveExplorer().CurrentFolder as Folder;
                    Store store = folder.Store;

                    Account account = Application.Session.Accounts.OfType<Account>().FirstOrDefault
                        (x => folder?.FullFolderPath.IndexOf(x?.SmtpAddress, StringComparison.InvariantCultureIgnoreCase) >= 0);

                    if (account != null)
                    {
                        result.Email = account.SmtpAddress;
                        result.Name = account.UserName;
                        result.Type = RecipientTypeInfo.FROM;
                    }
                    else
                    {
                        // The first account whose delivery store id equals the folder's store id
                        // wins and returns at once.
                        foreach (Account acc in Application.Session.Accounts)
                        {
                            if (acc.DeliveryStore.StoreID == store.StoreID)
                            {
                                result.Email = acc.SmtpAddress;
                                result.Name = acc.UserName;
                                result.Type = RecipientTypeInfo.FROM;
                                return result;
                            }
                        }
                        result = GetCurrentUserRecipientInfo();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error while trying to retrieve current mail address. {ex.StackTrace}");
            }
            return await Task.FromResult(result);
        }

        /// <summary>
        /// Takes the session's current user info. When that has no email, it uses the SMTP address
        /// of the account whose current user has the same EntryID, or an empty string if no account
        /// matches. A null info is returned unchanged.
        /// </summary>
        private RecipientInfo GetCurrentUserRecipientInfo()
        {
            var result = Application.Session.CurrentUser.GetInfo();
            if (result != null && string.IsNullOrWhiteSpace(result.Email))
            {
                var account = Globals.ThisAddIn.Application.Session.Accounts.OfType<Account>().FirstOrDefault(x => x.CurrentUser.EntryID == Application.Session.CurrentUser.EntryID);
                result.Email = account?.SmtpAddress ?? string.Empty;
            }
            return result;
        }

        /// <summary>
        /// Explorer SelectionChange handler. It only restarts the debounce timer, so fast clicking
        /// through mails does not rebuild the pane for each one.
        /// </summary>
        private void Exp_SelectionChange()
        {
            RetrieveAndSetSelectedMail();
        }

        /// <summary>
        /// Stops and unhooks the pending timer and drops it, so its Tick cannot fire later.
        /// </summary>
        private void ResetEvent()
        {
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Tick -= EventCallback;
                _timer = null;
            }
        }

        /// <summary>
        /// Debounce. Each call discards any pending timer and starts a new 1000 ms one. Changes at
        /// 0, 300 and 700 ms give a single callback at about 1700 ms. The WinForms timer ticks on
        /// the UI thread's message loop, so the callback runs on the thread that owns the Outlook
        /// objects.
        /// </summary>
        private void RetrieveAndSetSelectedMail()
        {
            if (_timer != null)
            {
                ResetEvent();
            }

            _timer = new System.Windows.Forms.Timer();
            _timer.Interval = 1000;
            _timer.Tick += EventCallback;
            _timer.Start();
        }

        /// <summary>
        /// Resets first, so each timer fires at most once.
        /// </summary>
        private async void EventCallback(System.Object sender, EventArgs e)
        {
            ResetEvent();
            await AsyncEventCallback();
        }

        /// <summary>
        /// Updates the active explorer's pane after the debounce, and only when that explorer is
        /// wrapped and its pane is visible. One selected item sends that mail's info. Several items
        /// send the list view, the courtesy view during an inline response, or null for a disabled
        /// user. An empty selection clears the stored selections and sends null. A selection equal
        /// to the stored one sends nothing.
        /// </summary>
        private async Task AsyncEventCallback()
        {
            try
            {
                var exp = Globals.ThisAddIn.Application.ActiveExplorer();

                IEnumerable<MailItem> mailItems = null;

                try
                {
                    // Reading Selection can throw at start-up. mailItems then stays null and is
                    // handled like an empty selection below.
                    mailItems = exp.Selection.OfType<MailItem>();
                }
                catch
                {
                    //manage mail set on start-up outlook
                    Log.Information("user set as start-up folder the principal one");
                }

                var existingWindow = FindOutlookExplorer(exp);

                if (existingWindow != null)
                {
                    var shellViewModel = ((TaskPaneWpfControlHost)existingWindow.TaskPane.Control).GetShell().DataContext as IShellViewModel;
                    if (shellViewModel != null && existingWindow.TaskPane.Visible)
                    {
                        try
                        {
                            shellViewModel.SetIsBusy(true);

                            if (mailItems != null && mailItems.Any())
                            {
                                if (IsLastSelectionChanged(existingWindow.ExplorerGuid, mailItems))
                                {
                                    // Selection.Count includes items that are not mail, so one
                                    // mail selected with one meeting request gives 1 mail but
                                    // Count 2 and takes the multi-item branch.
                                    if (exp.Selection.Count == 1)
                                    {
                                        try
                                        {
                                            shellViewModel.NotifyMailItemChanged(new MailHelper(mailItems.First()).GetMailInfo(
                                                await GetCurrentUserInfo(true),
                                                (mailItemInfo) => ActionAfterSendMail(mailItemInfo),
                                                () => SendMailInlineResponse(),
                                                (show) => showHideItem(show),
                                                (body, propertyName) => OpenNewPreparedEmail(body, propertyName)));
                                        }
                                        catch (COMException e)
                                        {
                                            Log.Error("Error on retrieve last selected mail" + e.ToString());
                                        }
                                    }
                                    else
                                    {
                                        if (outlookAddinApplication.Enviroment.UserOpStatus == UserStatus.Disabled)
                                        {
                                            shellViewModel.NotifyMailItemChanged(null);
                                        }
                                        else {
                                            var inLineResponse = this.GetInlineResponse();
                                            if (inLineResponse != null)
                                            {

                                                shellViewModel.NavigateToCourtesyView(CourtesyStatus.GUIDE_SEND_AND_FILE);
                                            }
                                            else {
                                                await NotifyMultipleItemSelected(mailItems, shellViewModel);
                                            }
                                        }

                                    }
                                }
                            }
                            else
                            {
                                // Clears the stored selection of every explorer, not only this
                                // one.
                                _lastSelectedMailEntryIds.Clear();
                                shellViewModel.NotifyMailItemChanged(null);
                            }
                        }
                        catch
                        {
                            Log.Error("Error retrieve user information");
                        }
                        finally
                        {
                            // Runs on every path through the inner try, so the busy indicator set
                            // above is always cleared.
                            shellViewModel.SetIsBusy(false);
                        }
                    }
                }
            }
            catch
            {
                Log.Error("Error retrieve selected mail");
            }
        }

        private void ThisAddIn_Shutdown(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Looks for the case id shown for a mail with the given body. For each open inspector that
        /// is wrapped, a mail with the same body returns the CaseID from that inspector's pane. At
        /// the first inspector that is not wrapped, it checks the active explorer's pane instead
        /// and stops looping, even without a match. An empty body, no match or any exception gives
        /// 0.
        /// </summary>
        private int GetCaseId(string body)
        {
            int caseId = 0;
            try
            {
                if (!string.IsNullOrEmpty(body))
                {
                    foreach (Inspector inspector in Application.Inspectors)
                    {
                        var oi = FindOutlookInspector(inspector);
                        if (oi == null)
                        {
                            var oe = FindOutlookExplorer(Globals.ThisAddIn.Application.ActiveExplorer());
                            if (oe == null)
                            {
                                continue;
                            }

                            var explorerViewModel = ((TaskPaneWpfControlHost)oe.TaskPane.Control).GetShell().DataContext as IShellViewModel;
                            if (explorerViewModel?.Content?.MailItem != null && body == explorerViewModel.Content.MailItem.Body)
                            {
                                caseId = explorerViewModel.Content?.MailItem?.CaseID ?? 0;
                            }
                            break;
                        }

                        var inspectorMail = inspector.CurrentItem as MailItem;
                        if (inspectorMail.Body == body && oi.TaskPane != null)
                        {
                            var inspectorViewModel = ((TaskPaneWpfControlHost)oi.TaskPane.Control).GetShell().DataContext as IShellViewModel;
                            caseId = inspectorViewModel?.Content?.MailItem?.CaseID ?? 0;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error retrieve caseId {ex.Message} {ex.StackTrace}");
            }
            return caseId;
        }

        /// <summary>
        /// Returns the EntryId that MailHelper reports for the first selected item, when that item
        /// is a mail. Otherwise it returns an empty string. Selection is 1-based, so index 1 is the
        /// first item. Errors, for example an explorer that is not loaded yet, are logged at
        /// verbose level and give the empty string.
        /// </summary>
        private async Task<string> GetParentEntryId()
        {
            string result = string.Empty;
            try
            {
                var exp = Globals.ThisAddIn.Application.ActiveExplorer();
                if (exp != null && exp.Selection.Count > 0)
                {
                    if (exp.Selection[1] is MailItem)
                    {
                        var mailOutlook = exp.Selection[1] as MailItem;
                        var mail = new MailHelper(mailOutlook).GetMailInfo(
                            await GetCurrentUserInfo(),
                            (mailItemInfo) => ActionAfterSendMail(mailItemInfo),
                            () => SendMailInlineResponse(),
                            (show) => showHideItem(show),
                            (body, propertyName) => OpenNewPreparedEmail(body, propertyName));
                        result = mail?.EntryId;
                    }
                }
            }
            catch (COMException)
            {
                Log.Verbose("Explorer not loaded or Mail deleted");
            }
            catch
            {
                Log.Verbose("Explorer not loaded or Mail deleted");
            }
            return result;
        }

        /// <summary>
        /// Reads ActiveInlineResponse from the active explorer by late-bound InvokeMember. A
        /// failure, no response, or a response that is not a MailItem all give null.
        /// </summary>
        private MailItem GetInlineResponse()
        {
            MailItem mailItem = null;
            try
            {
                Explorer oExplorer = Application.ActiveExplorer();
                mailItem = oExplorer.GetType().InvokeMember("ActiveInlineResponse", System.Reflection.BindingFlags.Public |
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.GetProperty,
                    null, oExplorer, null) as MailItem;
            }
            catch (Exception)
            {}
            
            return mailItem;
        }

        /// <summary>
        /// Shows the given mail, usually the inline response, in the explorer's pane. The selection
        /// is first recorded for this explorer, and the result is ignored, so the next debounced
        /// check sees no change and does not replace this mail. The info is built with the
        /// wrapper's Token. For a new unsaved mail with an empty EntryID, the CaseID already shown
        /// in the pane is kept. For example, a pane showing case 42 passes 42 on to the draft.
        /// </summary>
        private async Task ChangedMail(OutlookExplorer existingWindow, IShellViewModel shellViewModel, object Item)
        {
            try
            {
                if (shellViewModel != null)
                {
                    var mailItems = Globals.ThisAddIn.Application.ActiveExplorer()?.Selection?.OfType<MailItem>();
                    IsLastSelectionChanged(existingWindow.ExplorerGuid, mailItems);

                    var mail = new MailHelper((Item as MailItem), existingWindow.Token).GetMailInfo(
                        await GetCurrentUserInfo(true),
                        (mailItemInfo) => ActionAfterSendMail(mailItemInfo),
                        () => SendMailInlineResponse(),
                        (show) => showHideItem(show),
                        (body, propertyName) => OpenNewPreparedEmail(body, propertyName));

                    //for the new mail case
                    if (string.IsNullOrEmpty(((MailItem)Item).EntryID) && mail != null)
                    {
                        mail.CaseID = shellViewModel.Content.MailItem.CaseID;
                    }

                    shellViewModel?.NotifyMailItemChanged(mail);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error to notify mail item changed");
            }
        }

        /// <summary>
        /// Builds one info per selected mail and sends them as an array. If the user lookup throws,
        /// the sender stays null and the list is still built. The send-related callbacks are null,
        /// because these entries do not drive sending.
        /// </summary>
        private async Task NotifyMultipleItemSelected(IEnumerable<MailItem> mailItems, IShellViewModel shellViewModel)
        {
            List<MailItemInfo> mailItemsDto = new List<MailItemInfo>();
            RecipientInfo emailAddress = null;
            try
            {
                emailAddress = await GetCurrentUserInfo();

            }
            catch
            {
                Log.Error("Error retrieve user information");
            }


            foreach (var mailItem in mailItems)
            {
                mailItemsDto.Add(new MailHelper(mailItem).GetMailInfo(
                    emailAddress,
                    null, null,
                    (show) => showHideItem(show),
                    (body, propertyName) => OpenNewPreparedEmail(body, propertyName)));
            }

            shellViewModel.NotifyMultipleMailItemSelected(mailItemsDto.ToArray());
        }

        /// <summary>
        /// Reacts to a pane being shown or hidden. Nothing happens until the ribbon exists.
        /// Invalidate makes Office query the ribbon callbacks again so controls reflect the new
        /// state. The visibility is saved as the add-in status only for controls with a null Tag
        /// whose explorer is in the Mail module. WrappedWindow_Close sets a Tag on controls it
        /// removes.
        /// </summary>
        private async void TaskPane_VisibleChanged(object sender, EventArgs e)
        {
            if (_ribbon == null)
                return;

            _ribbon.Invalidate();

            if (sender is CustomTaskPane)
            {
                CustomTaskPane cst = sender as CustomTaskPane;
                if (cst.Window is Explorer)
                {
                    if (cst.Visible)
                    {
                        // Together with the call at 1189 this restarts the same timer, so only one
                        // debounced refresh runs.
                        this.RetrieveAndSetSelectedMail();
                    }
                }

                if (cst.Control.Tag == null && (cst.Window as Explorer)?.NavigationPane.CurrentModule.NavigationModuleType == OlNavigationModuleType.olModuleMail)
                {
                    SetAddinStatus(cst.Visible);
                }

                if (cst.Window is Explorer && cst.Visible)
                {
                    var inLineResponse = this.GetInlineResponse();
                    if (inLineResponse == null)
                    {
                        this.RetrieveAndSetSelectedMail();
                    }
                    else
                    {
                        var explorerWindow = FindOutlookExplorer(Globals.ThisAddIn.Application.ActiveExplorer());
                        var viewModel = (explorerWindow?.TaskPane != null ? ((TaskPaneWpfControlHost)explorerWindow.TaskPane.Control).GetShell().DataContext : null) as IShellViewModel;

                        if (explorerWindow != null && viewModel != null)
                        {
                            await ChangedMail(explorerWindow, viewModel, inLineResponse);
                        }
                    }
                }

                // Inspector panes are filled here only while the saved setting is off. The
                // inline-send callback is null, because an inspector mail is not an inline
                // response.
                if (cst.Window is Inspector && cst.Visible && !Properties.Settings.Default.IsKleosAddinEnabled)
                {
                    OutlookInspector oi = FindOutlookInspector(cst.Window);
                    if (oi != null && oi.Window.CurrentItem is MailItem)
                    {
                        var viewModel = ((TaskPaneWpfControlHost)oi.TaskPane.Control).GetShell().DataContext as IShellViewModel;

                        if (viewModel != null)
                        {
                            var mailInfoWithoutBody = new MailHelper(oi.Window.CurrentItem as MailItem).GetMailInfo(await GetCurrentUserInfo(),
                                (mailItemInfo) => ActionAfterSendMail(mailItemInfo), null,
                                (show) => showHideItem(show),
                                (body, propertyName) => OpenNewPreparedEmail(body, propertyName));

                            viewModel.NotifyMailItemChanged(mailInfoWithoutBody);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Passes the control id from the inspector wrapper to the ribbon, so only that control is
        /// queried again.
        /// </summary>
        private void WrappedInspectorWindow_InvalidateControl(object sender, InvalidateEventArgs e)
        {
            if (_ribbon != null)
            {
                _ribbon.InvalidateControl(e.ControlID);
            }
        }

        /// <summary>
        /// Cleans up a closing inspector. It unhooks the handlers, untracks the pane's view model
        /// and removes the pane. It then invalidates the token and releases the current mail, and
        /// drops the wrapper so FindOutlookInspector no longer returns it.
        /// </summary>
        private void WrappedInspectorWindow_Close(object sender, System.EventArgs e)
        {
            var oi = (OutlookInspector)sender;
            oi.Close -= WrappedInspectorWindow_Close;

            if (oi.TaskPane != null)
            {
                oi.TaskPane.VisibleChanged -= this.TaskPane_VisibleChanged;

                if (oi.TaskPane.Control is TaskPaneWpfControlHost)
                {
                    var viewModel = ((TaskPaneWpfControlHost)oi.TaskPane.Control).GetShell().DataContext as IShellViewModel;
                    if (viewModel != null)
                    {
                        outlookAddinApplication.UntrackShellViewModel(viewModel);
                    }
                }

                this.CustomTaskPanes.Remove(oi.TaskPane);
            }

            if (oi.CurrentMail != null)
            {
                oi.InvalidateToken();

                ComObject.Release(oi.CurrentMail);
            }

            _activeInspectors.Remove(oi);
        }

        private void WrappedWindow_InvalidateControl(object sender, InvalidateEventArgs e)
        {
            if (_ribbon != null)
            {
                _ribbon.InvalidateControl(e.ControlID);
            }
        }

        /// <summary>
        /// Cleans up a closing explorer in the same way as an inspector. The token is checked
        /// before the view model is untracked, the pane is removed, and the wrapper leaves
        /// _activeWindows last.
        /// </summary>
        private void WrappedWindow_Close(object sender, System.EventArgs e)
        {
            var oe = (OutlookExplorer)sender;
            if (oe.TaskPane != null)
            {
                oe.TaskPane.VisibleChanged -= this.TaskPane_VisibleChanged;

                if (oe.TaskPane.Control is TaskPaneWpfControlHost)
                {
                    // A non-null Tag makes TaskPane_VisibleChanged skip saving the add-in status
                    // for this control.
                    oe.TaskPane.Control.Tag = "DoNotSaveVisibility";
                    var viewModel = ((TaskPaneWpfControlHost)oe.TaskPane.Control).GetShell().DataContext as IShellViewModel;
                    if (viewModel != null)
                    {
                        viewModel.CheckToken();
                        outlookAddinApplication.UntrackShellViewModel(viewModel);
                    }
                }

                this.CustomTaskPanes.Remove(oe.TaskPane);
            }

            oe.Close -= WrappedWindow_Close;
            oe.InvalidateControl -= WrappedWindow_InvalidateControl;
            _activeWindows.Remove(oe);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor. 
        /// </summary>
        private void InternalStartup()
        {
            this.Startup += new System.EventHandler(ThisAddIn_Startup);
            this.Shutdown += new System.EventHandler(ThisAddIn_Shutdown);
        }

        /// <summary>
        /// Create the object that manages the ribbon.
        /// </summary>
        /// <returns>The newly-created ribbon manager object.</returns>        
        protected override Microsoft.Office.Core.IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            // The ribbon is kept in _mainRibbon as well as returned to Office.
            _mainRibbon = new KleosOutlookRibbon();
            return _mainRibbon;
        }

        #region VSTO generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>

        [System.Diagnostics.DebuggerNonUserCode()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        protected override void Initialize()
        {
            base.Initialize();
            // Application is set first, and then Globals.ThisAddIn, because the handlers reach
            // Outlook through Globals.ThisAddIn.Application.
            this.Application = base.GetHostItem<Microsoft.Office.Interop.Outlook.Application>(typeof(Microsoft.Office.Interop.Outlook.Application), "Application");
            Globals.ThisAddIn = this;
            System.Windows.Forms.Application.EnableVisualStyles();
            this.InitializeCachedData();
            // InitializeControls creates CustomTaskPanes, which must exist before any explorer
            // handler calls CustomTaskPanes.Add.
            this.InitializeControls();
            this.InitializeComponents();
            this.InitializeData();
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        protected override void FinishInitialization()
        {
            // InternalStartup attaches the Startup and Shutdown handlers before OnStartup raises
            // Startup, so ThisAddIn_Startup runs.
            this.InternalStartup();
            this.OnStartup();
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        protected override void InitializeDataBindings()
        {
            this.BeginInitialization();
            this.BindToData();
            this.EndInitialization();
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeCachedData()
        {
            // With no data host there is no cached data to fill.
            if ((this.DataHost == null))
            {
                return;
            }
            if (this.DataHost.IsCacheInitialized)
            {
                this.DataHost.FillCachedData(this);
            }
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeData()
        {
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        private void BindToData()
        {
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        private void StartCaching(string MemberName)
        {
            this.DataHost.StartCaching(this, MemberName);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        private void StopCaching(string MemberName)
        {
            this.DataHost.StopCaching(this, MemberName);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        private bool IsCached(string MemberName)
        {
            return this.DataHost.IsCached(this, MemberName);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        private void BeginInitialization()
        {
            ((global::System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            // Pairs with EndInitialization, which ends the panes first and then the add-in, in
            // reverse order.
            this.CustomTaskPanes.BeginInit();
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        private void EndInitialization()
        {
            this.CustomTaskPanes.EndInit();
            ((global::System.ComponentModel.ISupportInitialize)(this)).EndInit();
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeControls()
        {
            this.CustomTaskPanes = Globals.Factory.CreateCustomTaskPaneCollection(null, null, "CustomTaskPanes", "CustomTaskPanes", this);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeComponents()
        {
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        private bool NeedsFill(string MemberName)
        {
            return this.DataHost.NeedsFill(this, MemberName);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        protected override void OnShutdown()
        {
            // Task panes are disposed before the base shutdown runs.
            this.CustomTaskPanes.Dispose();
            base.OnShutdown();
        }
        #endregion

    }
}
