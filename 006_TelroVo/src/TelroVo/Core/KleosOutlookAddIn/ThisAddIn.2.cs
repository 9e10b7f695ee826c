using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Net.Mail;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using System.Configuration;
using System.Windows.Forms.Integration;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.WPF;
using TelroVo.Core.Outlook.Model;
using System.Security.Permissions;
using System.Windows.Threading;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using TelroVo.Core.KleosOutlookAddIn.AddinHelpers;
using Serilog;
using Serilog.Events;
using Serilog.Core;
using Serilog.Sinks.Http.BatchFormatters;
using TelroVo.Core.KleosOutlookAddIn.Properties;
using Exception = System.Exception;

namespace TelroVo.Core.KleosOutlookAddIn
{
    [PermissionSet(SecurityAction.Demand, Name="FullTrust")]
	[StartupObjectAttribute(0)]
    public sealed partial class ThisAddIn : Microsoft.Office.Tools.Outlook.OutlookAddInBase
    {
        public Dispatcher Dispatcher => _dispatcher;


        #region Fields
        private static List<OutlookExplorer> _activeWindows = new List<OutlookExplorer>();
        private static List<OutlookInspector> _activeinspectors = new List<OutlookInspector>();
        private object lastSelectedLock = new object();

        #endregion

        #region Private Methods

        private bool IsLastSelectionChanged(Guid explorerGuid, IEnumerable<Microsoft.Office.Interop.Outlook.MailItem> selectedMails) 
        {
            lock (lastSelectedLock)
            {
                if (selectedMails == null) return true;
                IEnumerable<string> entryIds = selectedMails.Select(x =>
                {
                    try
                    {
                        return x.EntryID;
                    }
                    catch (COMException)
                    {
                        return null as string;
                    }
                });
                if (_lastSelectedMailEntryIds.ContainsKey(explorerGuid))
                {
                    if (!(_lastSelectedMailEntryIds[explorerGuid].Count() == entryIds.Count() && _lastSelectedMailEntryIds[explorerGuid].Intersect(entryIds).Count() == entryIds.Count()))
                    {
                        _lastSelectedMailEntryIds[explorerGuid] = entryIds;
                        return true;
                    }

                    return false;
                }
                else
                {
                    _lastSelectedMailEntryIds.Add(explorerGuid, entryIds);
                    return true;
                }
            }
        }

        internal static void SetAddinStatus(bool enabled)
        {
            Settings.Default.IsKleosAddinEnabled = enabled;
            Settings.Default.Save();
        }

        private void Application_ItemSend(object Item, ref bool Cancel)
        {
            OutlookInspector window = FindOutlookInspector((Item as Microsoft.Office.Interop.Outlook.MailItem).GetInspector);
            if (window?.TaskPane != null)
            {
                if (window.TaskPane.Control is TaskPaneWpfControlHost)
                {
                    IShellViewModel shellViewModel = Caster.Cast<TaskPaneWpfControlHost>(window.TaskPane.Control).GetShell().DataContext as IShellViewModel;
                    if (shellViewModel != null)
                    {
                        if(shellViewModel.Content.MailItem.ExternalMail && shellViewModel.Content.MailItem.DocumentId != 0 && shellViewModel.Content.MailItem.MailStoreMode == Core.Outlook.Model.MailStoreMode.View)
                        {
                            if (System.Windows.Forms.MessageBox.Show(shellViewModel.LocalizationService.LocalizedString("Resources/Kleos.Outlook.AddIn/WaringBodyMailSentFromOutlook/", "By continuing, the email will be sent but no changes will be uploaded to Kleos. The draft email will still be checked out in Kleos. Use the \"Send and file\" action in KFO to bring the changes to Kleos. Do you want to continue?"), shellViewModel.LocalizationService.LocalizedString("Resources/Kleos.Outlook.AddIn/WaringTitleMailSentFromOutlook/", "Kleos for Outlook"), MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning) != DialogResult.Yes)
                                Cancel = true;
                        }
                    }
                }
            }
        }

        private IEnumerable<Folder> GetListOfSentMailFolders()
        {
            string propSchema = "http://schemas.microsoft.com/mapi/proptag/0x35E40102";

            List<Folder> sentMailFolders = new List<Folder>();
            Microsoft.Office.Interop.Outlook.NameSpace ns = null;
            Stores stores = null;

            Microsoft.Office.Interop.Outlook.Folder mailBoxRootFolder = null;
            Microsoft.Office.Interop.Outlook.Folders mailBoxRoot = null;
            PropertyAccessor propAccessor = null;

            try
            {
                ns = this.Application.GetNamespace("MAPI");
                stores = ns.Stores;

                for (int i = 1; i <= stores.Count; i++)
                {
                    Microsoft.Office.Interop.Outlook.Store store = null;
                    try
                    {
                        store = stores[i];

                        try
                        {
                            sentMailFolders.Add(store.GetDefaultFolder(OlDefaultFolders.olFolderSentMail) as Folder);
                            continue;
                        }
                        catch (Exception ex)
                        {
                            Log.Error($"Error retrieving information about default sent folder of store {store?.DisplayName} path {store?.FilePath} id {store?.StoreID}, {ex.ToString()}");
                        }

                        if (store != null)
                        {
                            mailBoxRootFolder = store.GetRootFolder() as Folder;
                            if (mailBoxRootFolder != null)
                            {
                                mailBoxRoot = mailBoxRootFolder.Folders;
                                propAccessor = store.PropertyAccessor;

                                object hexPropertyValue = propAccessor.GetProperty(propSchema);
                                string hexPropertyValueStr = propAccessor.BinaryToString(hexPropertyValue);
                                FindFolder(sentMailFolders, hexPropertyValueStr, mailBoxRoot, 1);
                            }
                        }
                    }
                    catch (COMException ex)
                    {
                        Log.Error($"Error retrieving information about sent folder of store {store?.DisplayName} path {store?.FilePath} id {store?.StoreID}, {ex.ToString()}");

                        continue;
                    }
                    catch (Exception ex)
                    {
                        Log.Error($"Error retrieving information about sent folder of store {store?.DisplayName} path {store?.FilePath} id {store?.StoreID}, {ex.ToString()}");

                        continue;
                    }
                    finally
                    {
                        if (propAccessor != null)
                            Marshal.ReleaseComObject(propAccessor);

                        if (mailBoxRoot != null)
                            Marshal.ReleaseComObject(mailBoxRoot);

                        if (mailBoxRootFolder != null)
                            Marshal.ReleaseComObject(mailBoxRootFolder);

                        if (store != null)
                            Marshal.ReleaseComObject(store);
                    }
                }

                Marshal.ReleaseComObject(stores);
                Marshal.ReleaseComObject(ns);
            }
            catch (Exception ex)
            {
                Log.Error($"Errror retrieving sent folders {ex.ToString()}");
            }            

            return sentMailFolders;
        }


        private bool FindFolder(List<Folder> sentMailFolders, string sentMailEntryID, Folders folders, int currentLevel)
        {
            if (currentLevel > 2)
                return false;

            if (!string.IsNullOrEmpty(sentMailEntryID) && folders != null)
            {
                for (int i = 1; i <= folders.Count; i++)
                {
                    Folder folder = folders[i] as Folder;
                    if (folder.EntryID == sentMailEntryID)
                    {
                        sentMailFolders.Add(folder);
                        Log.Verbose($"Retrieved information about store {folder.Store?.DisplayName} folder {folder.FullFolderPath}");
                        return true;
                    }
                    else
                    {
                        try
                        {
                            if (folder.Folders != null && folder.Folders.Count > 0)
                            {
                                if (FindFolder(sentMailFolders, sentMailEntryID, folder.Folders, currentLevel + 1))
                                    return true;
                            }
                        }
                        finally
                        {
                            Marshal.ReleaseComObject(folder);
                        }
                    }
                }
            }

            return false;
        }

        private void NavigationPane_ModuleSwitch(NavigationModule CurrentModule)
        {
            var window = FindOutlookExplorer(Globals.ThisAddIn.Application.ActiveExplorer());
            if (window?.TaskPane != null)
                window.TaskPane.Visible = CurrentModule.NavigationModuleType == OlNavigationModuleType.olModuleMail && Settings.Default.IsKleosAddinEnabled;
        }

        private async void _sentItems_ItemAdd(object item)
        {
            Microsoft.Office.Interop.Outlook.MailItem mailItem = item as Microsoft.Office.Interop.Outlook.MailItem;

            if(mailItem != null)  
            { 
                if (MailInSending?.Count > 0)
                {
                    try
                    {
                        MailHelper mailHelper = new MailHelper(mailItem);
                        var userInfo = await GetCurrentUserInfo();
                        var Info = mailHelper.GetMailInfo(userInfo, (mailItemInfo) => { ActionAfterSendMail(mailItemInfo); }, () => { SendMailInlineResponse(); }, (show) => { showHideItem(show); } , (body, costante) => { OpenNewPreparedEmail(body, costante); });
                        int requieredOnMailSent = 0;
                        try
                        {
                            PropertyAccessor pa = mailItem.PropertyAccessor;


                            string mailBoxEntryId = null;

                            try
                            {
                                mailBoxEntryId = pa.GetProperty("http://schemas.microsoft.com/mapi/string/{00020386-0000-0000-C000-000000000046}/X-KleosId");
                            }
                            finally
                            {
                                if (pa != null)
                                    Marshal.ReleaseComObject(pa);
                            }

                            if (MailInSending.TryGetValue(mailBoxEntryId, out Tuple<Func<MailItemInfo, Task<bool>>, MailItemInfo> onSentInfo))
                            {
                                string threadId = mailItem.GetThreadId(false);
                                Log.Verbose($"Mail with threadId {threadId} is sent");

                                onSentInfo.Item2.ThreadID = threadId;
                                onSentInfo.Item2.Body = mailItem.Body;
                                onSentInfo.Item2.BodyHtml = mailItem.GetBodyHtmlWithBase64(mailItem.HTMLBody);
                                onSentInfo.Item2.MailDate = mailItem.SentOn;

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
                                }
                                // ripetere valorizzazione per assicurarsi che la classe mail wrapped sia aggiornata
                                onSentInfo.Item2.From = Info.From;
                                onSentInfo.Item2.TO = Info.TO;
                                onSentInfo.Item2.CC = Info.CC;
                                onSentInfo.Item2.BCC = Info.BCC;
                                onSentInfo.Item2.Attachments = Info.Attachments;
                                try
                                {
                                    string path = mailItem.SaveOnDisk(onSentInfo.Item2.MailFormat, embedFiles: true);
                                    onSentInfo.Item2.MailItemWrappedInfo.SetPath(path);

                                    MailInSending.Remove(mailBoxEntryId);

                                    // It is important invoke ActionOnMailSent only for last operation because other operations in that point
                                    // of execution are not mandatoty, if an error occurs the invocation of ActionOnMailSent isn't completed
                                    if (await onSentInfo.Item1(onSentInfo.Item2))
                                    {
                                        mailItem.CatalogueMail(onSentInfo.Item2.MailCategory ?? "Filed in Kleos");
                                    }
                                }
                                catch (Exception ex)
                                {

                                    Log.Error(ex, "Error retrieve mail information " + ex.Message + " " + ex.StackTrace);
                                }
                            }
                            else
                            {
                                Log.Information("mail not found in sent items of kfo");
                                Log.Information(Newtonsoft.Json.JsonConvert.SerializeObject(Info));
                            }
                        }
                        catch
                        {
                            requieredOnMailSent = 1;
                        }

                        if (requieredOnMailSent == 1 && MailInSending.Count > 0)
                        {
                            string threadId = mailItem.GetThreadId(false);
                            Log.Verbose($"Mail with threadId {threadId} is sent");

                            var sentInfo = MailInSending.FirstOrDefault(x => { return x.Value.Item2.ThreadID == threadId && x.Value.Item2.Subject == mailItem.Subject; }).Value;

                            if(sentInfo != null)
                            { 
                                await ManageSentMail(mailItem, threadId, sentInfo, Info);
                            }
                        }
                    }
                    catch (COMException ex)
                    {
                        Log.Error(ex, "Error retrieve mail information " + ex.Message + " " + ex.StackTrace);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Error retrieve mail information " + ex.Message + " " + ex.StackTrace);
                    }
                    finally
                    {
                        if (mailItem != null)
                            Marshal.ReleaseComObject(mailItem);
                    }
                }
            }
        }

        private async Task ManageSentMail(Microsoft.Office.Interop.Outlook.MailItem mailItem, string threadId, Tuple<Func<MailItemInfo, Task<bool>>, MailItemInfo> sentInfo, MailItemInfo info)
        {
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
            }

            // ripetere valorizzazione per assicurarsi che la classe mail wrapped sia aggiornata
            sentInfo.Item2.From = info.From;
            sentInfo.Item2.TO = info.TO;
            sentInfo.Item2.CC = info.CC;
            sentInfo.Item2.BCC = info.BCC;
            sentInfo.Item2.Attachments = info.Attachments;

            try
            {
                string path = mailItem.SaveOnDisk(sentInfo.Item2.MailFormat, embedFiles: true);
                sentInfo.Item2.MailItemWrappedInfo.SetPath(path);


                if (await sentInfo.Item1?.Invoke(sentInfo.Item2))
                {
                    mailItem.CatalogueMail(sentInfo.Item2.MailCategory ?? "Filed in Kleos");
                }
            }
            catch (Exception ex)
            {

                Log.Error(ex, "Error retrieve mail information " + ex.Message + " " + ex.StackTrace);
            }
        }


        private string RetrieveLocalLogPath()
        {
            try
            {
                string localFilePath = System.Configuration.ConfigurationManager.AppSettings[LOCAL_LOG_PATH];
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), localFilePath);
                var parentDir = Path.GetDirectoryName(path);
                if (!Directory.Exists(parentDir))
                {
                    Directory.CreateDirectory(parentDir);
                }

                return path;
            }
            catch
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "KFO.log");
            }
        }

        private void GlobalExceptionWatcher_GlobalExceptionCaught(object sender, GlobalExceptionWatcherCaughtEventArgs e)
        {
            Log.Error(e.Error.ToString());
            e.TrySuppress = true;
        }

        private void ThisAddIn_InlineResponseClose()
        {
            FindOutlookExplorer(Globals.ThisAddIn.Application.ActiveExplorer())?.RefreshToken();
            _lastSelectedMailEntryIds.Clear();
        }

        private async void ThisAddIn_InlineResponse(object Item)
        {
            try
            {
                ResetEvent();

                var lastSelectation = Globals.ThisAddIn.Application.ActiveExplorer().Selection?.OfType<Microsoft.Office.Interop.Outlook.MailItem>();
                var existingWindow = FindOutlookExplorer(Globals.ThisAddIn.Application.ActiveExplorer());
                IShellViewModel shellViewModel;
                if (existingWindow?.TaskPane != null)
                {
                    if (existingWindow.TaskPane.Visible)
                    {

                        shellViewModel =
                            Caster.Cast<TaskPaneWpfControlHost>(
                                    existingWindow.TaskPane.Control)
                                .GetShell().DataContext as IShellViewModel;

                        if (shellViewModel != null)
                        {
                            if(lastSelectation.Count() > 1)
                            { 
                                // Scenario non supportato
                                // mail in modifica rimuovendo dalla selezione un'altra mail
                                // nel caso di cancellamento della mail non sempre il prodotto riesce ad accorgersi della rimozione della mail
                                await NotifyMultipleItemSelected(lastSelectation, shellViewModel);
                            }
                            else
                            { 
                                await ChangedMail(existingWindow, shellViewModel, Item);
                            }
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

        private void showHideItem(bool show)
        {
            try
            {
                CustomTaskPanes.ToList().Single(s => s.Window == Application.ActiveWindow() && s.Title == "Kleos").Visible = show;
            }
            catch (Exception ex)
            {
                string x = ex.StackTrace;
            }
        }

        private void OpenNewPreparedEmail(string body, string costante)
        {


            var outlookItem = (Microsoft.Office.Interop.Outlook.Application)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("0006F03A-0000-0000-C000-000000000046")));
            var outlookMailItem = (Microsoft.Office.Interop.Outlook._MailItem)outlookItem.CreateItem(OlItemType.olMailItem);
            outlookMailItem.Subject = "";
            outlookMailItem.To = "";
            outlookMailItem.Body = body;
            outlookMailItem.Importance = OlImportance.olImportanceLow;
            outlookMailItem.UserProperties.Add(costante, Microsoft.Office.Interop.Outlook.OlUserPropertyType.olYesNo);
            outlookMailItem.UserProperties[costante].Value = false;
            outlookMailItem.Display(false);

        }

        private void SendMailInlineResponse()
        {
            try
            {
                Log.Verbose("SendMailInlineResponse");

                string path = Path.GetDirectoryName(Uri.UnescapeDataString(new UriBuilder(Assembly.GetExecutingAssembly().CodeBase).Path));
                Redemption.RedemptionLoader.DllLocation64Bit = Path.Combine(path, "Redemption64.dll");
                Redemption.RedemptionLoader.DllLocation32Bit = Path.Combine(path, "Redemption.dll");
                Log.Verbose(Redemption.RedemptionLoader.DllLocation32Bit);
                Log.Verbose(Redemption.RedemptionLoader.DllLocation64Bit);

                var safeExplorer = Redemption.RedemptionLoader.new_SafeExplorer();
                safeExplorer.Item = Globals.ThisAddIn.Application.ActiveExplorer();
                safeExplorer.ActiveInlineResponseSend();
            }
            catch (Exception mailException)
            {
                Log.Verbose("SendMainInlineResponse - There was an error during the process");
                Log.Error(String.Format("Message: {0}\nInnerException: {1}\nStackTrace: {2}\nSource: {3}", mailException.Message, mailException.InnerException, mailException.StackTrace, mailException.Source));
            }
        }

        private void Environment_MailSent(object sender, MailEventArgs e)
        {
            var window = FindOutlookInspector(Application.ActiveInspector());
            if (window.Window.CurrentItem is Microsoft.Office.Interop.Outlook.MailItem)
            {
                Microsoft.Office.Interop.Outlook.MailItem currentMail = window.Window.CurrentItem as Microsoft.Office.Interop.Outlook.MailItem;
                currentMail.Send();
            }
        }

        private void ActionAfterSendMail(MailItemInfo mailInfo)
        {
            if (Settings.Default.IsKleosAddinEnabled)
            {
                if (mailInfo != null)
                {
                    if (mailInfo.AdditionalInfo.ShowAdditionalSteps)
                    {
                        ShowDetachedWindow(mailInfo);
                    }
                }
            }
        }

        public void ShowDetachedWindow(MailItemInfo mailInfo)
        {
            Globals.ThisAddIn.TheWindowsFormsSynchronizationContext.Send(new SendOrPostCallback(delegate
            {
                Form form = new Form();

                // create the WPF user control to embed in the WinForm
                // ensure the window's handle so that the container can use it
                var container = new ShellContainer(() => form.Close(), form.Handle);

                ResourcesMerger.Inizialize(container, outlookAddinApplication, settingsService, new WindowService(() => form.Close()), embedded: true, mailInfo, createShell: true);


                // create the ElementHost control for 
                ElementHost host = new ElementHost();

                host.Dock = DockStyle.Fill;

                container.InitializeComponent();

                var screen = Screen.FromPoint(Cursor.Position);
                form.FormBorderStyle = FormBorderStyle.None;

                form.Controls.Add(host);


                // add the stuff to the form
                host.Child = container;

                form.Width = Math.Max(1000, Convert.ToInt32(screen.Bounds.Width * 0.7));
                form.Height = Math.Max(650, Convert.ToInt32(screen.Bounds.Height * 0.7));
                form.Icon = Resources.kleos_icon_eu;
                form.FormClosing += (o, e) =>
                {
                    outlookAddinApplication.UntrackShellViewModel((IShellViewModel)container.DataContext);
                };
                form.StartPosition = FormStartPosition.Manual;
                form.Left = screen.Bounds.Left + (screen.Bounds.Width / 2 - form.Width / 2);
                form.Top = screen.Bounds.Top + (screen.Bounds.Height / 2 - form.Height / 2);
                // show it
                form.Show();
            }), null);
        }

        internal static OutlookExplorer FindOutlookExplorer(object window)
        {
            foreach (var item in _activeWindows)
            {
                if (item.Window == window)
                {
                    return item;
                }
            }

            return null;
        }

        internal static OutlookInspector FindOutlookInspector(object window)
        {
            foreach (var item in _activeinspectors)
            {
                if (item.Window == window)
                {
                    return item;
                }
            }

            return null;
        }


        private async void m_Explorers_NewExplorer(Microsoft.Office.Interop.Outlook.Explorer Explorer)
        {
            var existingWindow = FindOutlookExplorer(Explorer);

            if (existingWindow == null)
            {
                OutlookExplorer wrappedWindow = new OutlookExplorer(Explorer);
                wrappedWindow.ExplorerGuid = Guid.NewGuid();

                if (_ribbon == null)
                    throw new ApplicationException("Ribbon was not initialized.");

                wrappedWindow.InvalidateControl += WrappedWindow_InvalidateControl;
                wrappedWindow.Close += WrappedWindow_Close;

                _activeWindows.Add(wrappedWindow);
                Explorer.SelectionChange += Exp_SelectionChange;
            }
        }

        bool? _forceDefaultSendingAccount;

        bool ForceDefaultSendingAccount
        {
            get
            {
                if (_forceDefaultSendingAccount == null)
                {
                    try
                    {
                        string Version = new System.Version(this.Application.Version).Major + "." + new System.Version(this.Application.Version).Minor;

                        _forceDefaultSendingAccount = string.Equals((Registry.GetValue("HKEY_CURRENT_USER\\SOFTWARE\\Microsoft\\Office\\" + Version + "\\Outlook\\Options\\Mail", "NewItemsUseDefaultSendingAccount", 0) ?? string.Empty).ToString(), "1", StringComparison.InvariantCultureIgnoreCase);

                        if (_forceDefaultSendingAccount == false)
                        {
                            try
                            {
                                object value = Registry.GetValue("HKEY_CURRENT_USER\\SOFTWARE\\Microsoft\\Office\\Outlook\\Settings\\Data", "global_Mail_SendNewItemsUseDefaultSendingAccount", null);
                                if (value != null)
                                {
                                    _forceDefaultSendingAccount = (bool)JObject.Parse(value.ToString())["value"];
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
                        Log.Error("Error to retrieve outlook version " + Application?.Version);
                        _forceDefaultSendingAccount = false;
                    }
                }
                return _forceDefaultSendingAccount.Value;
            }
        }

        private async Task<Core.Outlook.Model.RecipientInfo> GetCurrentUserInfo()
        {
            Core.Outlook.Model.RecipientInfo Info = new Core.Outlook.Model.RecipientInfo();
            Folder folder = null;
            try
            {
                if(ForceDefaultSendingAccount)
                { 
                    Info = GetCurrentUserRecipientInfo();
                    return await Task.FromResult(Info);
                }
                
                folder = Application.ActiveExplorer().CurrentFolder as Folder;
                Microsoft.Office.Interop.Outlook.Store store = folder.Store;
                Microsoft.Office.Interop.Outlook.Account account = Application.Session.Accounts.OfType<Microsoft.Office.Interop.Outlook.Account>().FirstOrDefault(x => folder?.FullFolderPath.IndexOf(x?.SmtpAddress, StringComparison.InvariantCultureIgnoreCase) >= 0);

                if (account != null)
                {
                    Info.Email = account.SmtpAddress;
                    Info.Name = account.UserName;
                    Info.Type = Core.Outlook.Model.RecipientTypeInfo.BCC;

                    return await Task.FromResult(Info);
                }

                // il controllo string.IndexOf non è risolutivo:
                // a volte la cartella (store.displayName) non contiene l'indirizzo smptp
                // allora si prova il controllo sul DeliveryStore
                // ma comunque non sempre restituisce l'account che il service si aspetta
                // per questo motivo abbiamo introdotto opzione in benta ForceDefaultSendingAccount
                foreach (Microsoft.Office.Interop.Outlook.Account item in Application.Session.Accounts)
                {
                    if (item.DeliveryStore.StoreID == store.StoreID)
                    {
                        Info.Email = item.SmtpAddress;
                        Info.Name = item.UserName;
                        Info.Type = Core.Outlook.Model.RecipientTypeInfo.BCC;
                        return Info;
                    }
                }

                Info = GetCurrentUserRecipientInfo();
            }
            catch (Exception ex)
            {
                Log.Error("Error while trying to retrieve current mail address. " + ex.StackTrace);
            }

            return await Task.FromResult(Info);
        }

        private Core.Outlook.Model.RecipientInfo GetCurrentUserRecipientInfo()
        {
            var recipientInfo = Application.Session.CurrentUser.GetInfo();
            if (recipientInfo != null && string.IsNullOrWhiteSpace(recipientInfo.Email))
            {
                Microsoft.Office.Interop.Outlook.Account account = Globals.ThisAddIn.Application.Session.Accounts.OfType<Microsoft.Office.Interop.Outlook.Account>().FirstOrDefault(x => x.CurrentUser.EntryID == Application.Session.CurrentUser.EntryID);
                recipientInfo.Email = account?.SmtpAddress ?? string.Empty;
            }

            return recipientInfo;
        }

        private void Exp_SelectionChange()
        {
            RetrieveAndSetSelectedMail();
        }

        private void ResetEvent()
        {
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Tick -= EventCallback;
                _timer = null;
            }
        }

        private void RetrieveAndSetSelectedMail()
        {
            if (_timer != null)
                ResetEvent();

            _timer = new System.Windows.Forms.Timer();
            _timer.Interval = 1000;
            _timer.Tick += EventCallback;
            _timer.Start();
        }

        private async void EventCallback(object sender, EventArgs e)
        {
            ResetEvent();
            await AsyncEventCallback();
        }

        private async Task AsyncEventCallback()
        {
            try
            {
                Microsoft.Office.Interop.Outlook.Explorer explorer = Globals.ThisAddIn.Application.ActiveExplorer();
                IEnumerable<Microsoft.Office.Interop.Outlook.MailItem> selectedMails = null;

                try
                {
                    selectedMails = explorer.Selection.OfType<Microsoft.Office.Interop.Outlook.MailItem>();
                }
                catch
                {
                    Log.Information("user set as start-up folder the principal one");
                }

                var existingWindow = FindOutlookExplorer(explorer);
                if (existingWindow != null)
                {
                    IShellViewModel shellViewModel = Caster.Cast<TaskPaneWpfControlHost>(existingWindow.TaskPane.Control).GetShell().DataContext as IShellViewModel;
                    if (shellViewModel != null && existingWindow.TaskPane.Visible)
                    {
                        try
                        {
                            shellViewModel.SetIsBusy(true);

                            if (selectedMails != null && selectedMails.Any())
                            {
                                if (IsLastSelectionChanged(existingWindow.ExplorerGuid, selectedMails))
                                {
                                    if (explorer.Selection.Count == 1)
                                    {
                                        try
                                        {
                                            MailHelper mailHelper = new MailHelper(selectedMails.First());
                                            shellViewModel.NotifyMailItemChanged(mailHelper.GetMailInfo(await GetCurrentUserInfo(), (mailItemInfo) => { ActionAfterSendMail(mailItemInfo); }, () => { SendMailInlineResponse(); }, (show) => { showHideItem(show); }, (body, costante) => { OpenNewPreparedEmail(body, costante); }));
                                        }
                                        catch (COMException ex)
                                        {
                                            Log.Error("Error on retrieve last selected mail" + ex.ToString());
                                        }

                                        return;
                                    }

                                    if (outlookAddinApplication.Enviroment.UserOpStatus == default(UserStatus))
                                    {
                                        shellViewModel.NotifyMailItemChanged(null);
                                        return;
                                    }

                                    if (GetInlineResponse() != null)
                                    {
                                        shellViewModel.NavigateToCourtesyView(CourtesyStatus.InlineResponse);
                                        return;
                                    }

                                    await NotifyMultipleItemSelected(selectedMails, shellViewModel);
                                }
                            }
                            else
                            {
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

        private async Task NotifyMultipleItemSelected(IEnumerable<Microsoft.Office.Interop.Outlook.MailItem> mailItems, IShellViewModel shellViewModel)
        {
            List<MailItemInfo> mailItemsDto = new List<MailItemInfo>();
            Core.Outlook.Model.RecipientInfo emailAddress = null;

            try
            {
                emailAddress = await GetCurrentUserInfo();
            }
            catch
            {
                Log.Error("Error retrieve user information");
            }

            foreach (Microsoft.Office.Interop.Outlook.MailItem mailItem in mailItems)
            {
                mailItemsDto.Add(new MailHelper(mailItem).GetMailInfo(emailAddress, null, null, (show) => { showHideItem(show); }, (body, costante) => { OpenNewPreparedEmail(body, costante); }));
            }

            shellViewModel.NotifyMultipleMailItemSelected(mailItemsDto.ToArray());
        }

        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
        }

        private async void m_Inspectors_NewInspector(Microsoft.Office.Interop.Outlook.Inspector Inspector)
        {
            var existingWindow = FindOutlookInspector(Inspector);

            if (existingWindow == null)
            {
                OutlookInspector wrappedWindow = new OutlookInspector(Inspector);

                if (_mainRibbon == null)
                    throw new ApplicationException("Ribbon was not initialized.");

                wrappedWindow.InvalidateControl += WrappedInspectorWindow_InvalidateControl;
                wrappedWindow.Close += WrappedInspectorWindow_Close;

                _activeinspectors.Add(wrappedWindow);

                if (Inspector.CurrentItem is Microsoft.Office.Interop.Outlook.MailItem)
                {
                    MailHelper mailHelper = new MailHelper((Inspector.CurrentItem as Microsoft.Office.Interop.Outlook.MailItem));
                    MailItemInfo Info = mailHelper.GetMailInfo(await GetCurrentUserInfo(), twi => ActionAfterSendMail(twi), null, show => showHideItem(show), (body, costante) => OpenNewPreparedEmail(body, costante));
                    while (CustomTaskPanes.Count == 0)
                    {
                        await Task.Delay(10);
                    }
                    var taskPanes = CustomTaskPanes.ToList();
                    CustomTaskPane customtask = taskPanes.Single(s => !s.Visible && ((Inspector)s.Window).Caption == Inspector.Caption);

                    wrappedWindow.TaskPane = customtask;
                    if (customtask != null && !Settings.Default.IsKleosAddinEnabled)
                    {
                        wrappedWindow.RefreshToken();

                        if (wrappedWindow.TaskPane.Control is TaskPaneWpfControlHost)
                        {
                            var shellViewModel = Caster.Cast<TaskPaneWpfControlHost>(wrappedWindow.TaskPane.Control).GetShell().DataContext as IShellViewModel;
                            if (shellViewModel != null)
                            {
                                shellViewModel.NotifyMailItemChanged(Info);
                            }
                        }
                        outlookAddinApplication.UntrackShellViewModel((wrappedWindow.TaskPane.Control as TaskPaneWpfControlHost).GetShell().DataContext as IShellViewModel);
                        outlookAddinApplication.TrackShellViewModel((wrappedWindow.TaskPane.Control as TaskPaneWpfControlHost).GetShell().DataContext as IShellViewModel);
                    }

                    if (wrappedWindow.TaskPane != null)
                    {
                        wrappedWindow.TaskPane.VisibleChanged += TaskPane_VisibleChanged;
                    }
                }
            }
        }

        int GetCaseId(string body)
        {
            int caseId = 0;

            try
            {
                if (!string.IsNullOrEmpty(body))
                {
                    foreach (Microsoft.Office.Interop.Outlook.Inspector inspector in Application.Inspectors)
                    {
                        var window = FindOutlookInspector(inspector);
                        if (window != null)
                        {
                            if (((Microsoft.Office.Interop.Outlook.MailItem)inspector.CurrentItem).Body == body)
                            {
                                if (window.TaskPane != null)
                                {
                                    var shellViewModel = Caster.Cast<TaskPaneWpfControlHost>(window.TaskPane.Control).GetShell().DataContext as IShellViewModel;
                                    caseId = shellViewModel?.Content?.MailItem?.CaseID ?? 0;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            var existingWindow = FindOutlookExplorer(Globals.ThisAddIn.Application.ActiveExplorer());
                            if (existingWindow != null)
                            {
                                var shellViewModel = Caster.Cast<TaskPaneWpfControlHost>(existingWindow.TaskPane.Control).GetShell().DataContext as IShellViewModel;

                                if (shellViewModel != null)
                                {
                                    if (shellViewModel.Content?.MailItem != null)
                                    {
                                        if (body == shellViewModel.Content.MailItem.Body)
                                        {
                                            caseId = shellViewModel?.Content?.MailItem?.CaseID ?? 0;
                                        }
                                    }
                                }

                                break;
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error retrieve caseId " + ex.Message + " " + ex.StackTrace);
            }

            return caseId;
        }

        private async Task<string> GetParentEntryId()
        {
            string entryId = string.Empty;

            try
            {
                Microsoft.Office.Interop.Outlook.Explorer explorer = Globals.ThisAddIn.Application.ActiveExplorer();
                if (explorer != null)
                {
                    if (explorer.Selection.Count > 0)
                    {
                        if(explorer.Selection[1] is Microsoft.Office.Interop.Outlook.MailItem)
                        { 
                            var selectedItem = explorer.Selection[1] as Microsoft.Office.Interop.Outlook.MailItem;

                            MailHelper mailHelper = new MailHelper(selectedItem);
                            MailItemInfo Info = mailHelper.GetMailInfo(await GetCurrentUserInfo(), (mailItem) => { ActionAfterSendMail(mailItem); }, () => { SendMailInlineResponse(); }, (show) => { showHideItem(show); }, (body, costante) => { OpenNewPreparedEmail(body, costante); });
                            entryId = Info?.EntryId;
                        }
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
                return entryId;
            }

            return entryId;
        }

        private Microsoft.Office.Interop.Outlook.MailItem GetInlineResponse()
        {
            Microsoft.Office.Interop.Outlook.MailItem inspector = null;

            try
            {
                Microsoft.Office.Interop.Outlook.Explorer explorer = Application.ActiveExplorer();
                inspector = explorer.GetType().InvokeMember("ActiveInlineResponse", BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, explorer, null) as
                        Microsoft.Office.Interop.Outlook.MailItem;
            }
            catch (Exception)
            {

            }

            return inspector;
        }

        private async Task ChangedMail(OutlookExplorer existingWindow, IShellViewModel shellViewModel, object Item)
        {
            try
            { 
                if (shellViewModel == null)
                    return;

                var lastSelectation = Globals.ThisAddIn.Application.ActiveExplorer()?.Selection?.OfType<Microsoft.Office.Interop.Outlook.MailItem>();
                IsLastSelectionChanged(existingWindow.ExplorerGuid, lastSelectation);

                MailHelper mailHelper = new MailHelper(Item as Microsoft.Office.Interop.Outlook.MailItem, existingWindow.Token);
                MailItemInfo Info = mailHelper.GetMailInfo(await GetCurrentUserInfo(), (mailItem) => { ActionAfterSendMail(mailItem); }, () => { SendMailInlineResponse(); }, (show) => { showHideItem(show); }, (body, costante) => { OpenNewPreparedEmail(body, costante); });
                if (string.IsNullOrEmpty(((Microsoft.Office.Interop.Outlook.MailItem)Item).EntryID))
                {
                    if (Info != null)
                    { 
                        Info.CaseID = shellViewModel.Content.MailItem.CaseID;
                    }
                }

                shellViewModel?.NotifyMailItemChanged(Info);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error to notify mail item changed");
            }
        }


        private async void TaskPane_VisibleChanged(object sender, EventArgs e)
        {
            if (_ribbon == null)
                return;

            _ribbon.Invalidate();


            if (sender is CustomTaskPane)
            {
                CustomTaskPane taskPane = sender as CustomTaskPane;

                if (taskPane.Window is Microsoft.Office.Interop.Outlook.Explorer && taskPane.Visible)
                {
                    RetrieveAndSetSelectedMail();

                    
                }

                if (taskPane.Control.Tag == null)
                {
                    if ((taskPane.Window as Microsoft.Office.Interop.Outlook.Explorer)?.NavigationPane.CurrentModule.NavigationModuleType == OlNavigationModuleType.olModuleMail)
                    {
                        SetAddinStatus(taskPane.Visible);
                    }
                }

                if (taskPane.Window is Microsoft.Office.Interop.Outlook.Explorer && taskPane.Visible)
                {
                    Microsoft.Office.Interop.Outlook.MailItem mlItem = GetInlineResponse();

                    if (mlItem == null)
                    {
                        RetrieveAndSetSelectedMail();

                        return;
                    }
                    

                    var existingWindow = FindOutlookExplorer(Globals.ThisAddIn.Application.ActiveExplorer());
                    var shellViewModel = existingWindow?.TaskPane != null ? 
                        Caster.Cast<TaskPaneWpfControlHost>(existingWindow.TaskPane.Control).GetShell().DataContext as IShellViewModel : null;
                    
                    
                    if (existingWindow != null && shellViewModel != null)
                    {
                        await ChangedMail(existingWindow, shellViewModel, mlItem);
                    }
                }
                else if (taskPane.Window is Microsoft.Office.Interop.Outlook.Inspector && taskPane.Visible && !Settings.Default.IsKleosAddinEnabled)
                {
                    OutlookInspector existingWindow = FindOutlookInspector(taskPane.Window);

                    if (existingWindow != null)
                    {
                        if (existingWindow?.Window?.CurrentItem is Microsoft.Office.Interop.Outlook.MailItem)
                        {
                            var shellViewModel = Caster.Cast<TaskPaneWpfControlHost>(existingWindow.TaskPane.Control).GetShell().DataContext as IShellViewModel;
                            if (shellViewModel != null)
                            {
                                MailHelper mailHelper = new MailHelper((existingWindow.Window.CurrentItem as Microsoft.Office.Interop.Outlook.MailItem));
                                var info = mailHelper.GetMailInfo(await GetCurrentUserInfo(), (mailItem) => { ActionAfterSendMail(mailItem); }, null, (show) => { showHideItem(show); }, (body, costante) => { OpenNewPreparedEmail(body, costante); });
                                shellViewModel.NotifyMailItemChanged(info);
                            }
                        }
                    }
                }
            }
        }

        private void WrappedInspectorWindow_InvalidateControl(object sender, InvalidateEventArgs e)
        {
            if (_ribbon != null)
                _ribbon.InvalidateControl(e.ControlID);
        }

        private void WrappedInspectorWindow_Close(object sender, EventArgs e)
        {
            OutlookInspector source = Caster.Cast<OutlookInspector>(sender);
            source.Close -= WrappedInspectorWindow_Close;
            if (source.TaskPane != null)
            {
                source.TaskPane.VisibleChanged -= TaskPane_VisibleChanged;
                if (source.TaskPane.Control is TaskPaneWpfControlHost)
                {
                    if ((source.TaskPane.Control as TaskPaneWpfControlHost).GetShell()?.DataContext is IShellViewModel shellViewModel)
                    {
                        outlookAddinApplication.UntrackShellViewModel(shellViewModel);
                    }
               }
                CustomTaskPanes.Remove(source.TaskPane);
            }

            if (source.CurrentMail != null)
            {
                source.InvalidToken();
                Marshal.ReleaseComObject(source.CurrentMail);
            }

            _activeinspectors.Remove(source);
        }

        private void WrappedWindow_InvalidateControl(object sender, InvalidateEventArgs e)
        {
            if (_ribbon != null)
                _ribbon.InvalidateControl(e.ControlID);
        }

        private void WrappedWindow_Close(object sender, EventArgs e)
        {
            OutlookExplorer source = (OutlookExplorer)sender;

            if (source.TaskPane != null)
            {
                source.TaskPane.VisibleChanged -= TaskPane_VisibleChanged;
                if (source.TaskPane.Control is TaskPaneWpfControlHost)
                {
                    source.TaskPane.Control.Tag = "DoNotSaveVisibility";
                    var shellViewModel = Caster.Cast<TaskPaneWpfControlHost>(source.TaskPane.Control).GetShell().DataContext as IShellViewModel;
                    if (shellViewModel != null)
                    {
                        shellViewModel.CheckToken();
                    }
                }
            }
            source.Close -= WrappedWindow_Close;
            _activeWindows.Remove(source);
        }

        private void InternalStartup()
        {
            this.Startup += new System.EventHandler(ThisAddIn_Startup);
            this.Shutdown += new System.EventHandler(ThisAddIn_Shutdown);
        }
        #endregion

        protected override Microsoft.Office.Core.IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            _mainRibbon = new KleosOutlookRibbon();
            return _mainRibbon;
        }

        #region VSTO generated code

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        protected override void Initialize()
        {
            base.Initialize();
            this.Application = this.GetHostItem<Microsoft.Office.Interop.Outlook.Application>(typeof(Microsoft.Office.Interop.Outlook.Application), "Application");
            Globals.ThisAddIn = this;
            System.Windows.Forms.Application.EnableVisualStyles();
            this.InitializeCachedData();
            this.InitializeControls();
            this.InitializeComponents();
            this.InitializeData();
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        protected override void FinishInitialization()
        {
            this.InternalStartup();
            this.OnStartup();
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        protected override void InitializeDataBindings()
        {
            this.BeginInitialization();
            this.BindToData();
            this.EndInitialization();
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeCachedData()
        {
            if (this.DataHost == null)
            {
                return;
            }
            if (this.DataHost.IsCacheInitialized)
            {
                this.DataHost.FillCachedData(this);
            }
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeData()
        {
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private void BindToData()
        {
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        private void StartCaching(string MemberName)
        {
            this.DataHost.StartCaching(this, MemberName);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        private void StopCaching(string MemberName)
        {
            this.DataHost.StopCaching(this, MemberName);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        private bool IsCached(string MemberName)
        {
            return this.DataHost.IsCached(this, MemberName);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private void BeginInitialization()
        {
            this.BeginInit();
            this.CustomTaskPanes.BeginInit();
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private void EndInitialization()
        {
            this.CustomTaskPanes.EndInit();
            this.EndInit();
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeControls()
        {
            this.CustomTaskPanes = Globals.Factory.CreateCustomTaskPaneCollection(null, null, "CustomTaskPanes", "CustomTaskPanes", this);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeComponents()
        {
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        private bool NeedsFill(string MemberName)
        {
            return this.DataHost.NeedsFill(this, MemberName);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        protected override void OnShutdown()
        {
            this.CustomTaskPanes.Dispose();
            base.OnShutdown();
        }

        #endregion

    }
}
