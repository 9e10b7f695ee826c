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
using TelroVo.Core.KleosOutlookAddIn.Properties;
using Exception = System.Exception;

namespace TelroVo.Core.KleosOutlookAddIn
{
    /// <summary>
    /// The part of ThisAddIn that wraps each new inspector (mail window) and gives it its Kleos pane, with the
    /// selection lock and the cached default-sending-account flag that ThisAddIn.cs uses.
    /// </summary>
    public sealed partial class ThisAddIn : Microsoft.Office.Tools.Outlook.OutlookAddInBase
    {
        private object lastSelectedLock = new object();

        bool? _forceDefaultSendingAccount;

        /// <summary>
        /// Runs once per new inspector. A window already wrapped is left as it is, and only a mail
        /// item gets a Kleos pane. Any other item is wrapped and listed without a pane.
        /// </summary>
        private async void m_Inspectors_NewInspector(Microsoft.Office.Interop.Outlook.Inspector Inspector)
        {
            var existingWindow = FindOutlookInspector(Inspector);

            if (existingWindow == null)
            {
                OutlookInspector wrappedWindow = new OutlookInspector(Inspector);

                // Checked before the wrapper's events are hooked or it is listed, so a throw here
                // leaves nothing registered for this window.
                if (_mainRibbon == null)
                    throw new ApplicationException("Ribbon was not initialized.");

                wrappedWindow.InvalidateControl += WrappedInspectorWindow_InvalidateControl;
                wrappedWindow.Close += WrappedInspectorWindow_Close;

                // Listed before the first await, for every item type and not only for mail.
                _activeInspectors.Add(wrappedWindow);

                if (Inspector.CurrentItem is Microsoft.Office.Interop.Outlook.MailItem)
                {
                    MailHelper mailHelper = new MailHelper((Inspector.CurrentItem as Microsoft.Office.Interop.Outlook.MailItem));
                    MailItemInfo mailInfo = mailHelper.GetMailInfo(await GetCurrentUserInfo(), mailItemInfo => ActionAfterSendMail(mailItemInfo), null, show => showHideItem(show), (body, propertyName) => OpenNewPreparedEmail(body, propertyName));
                    // The inspector's pane, hidden, with the mail its shell starts from (found again below: the last
                    // pane added for a window with this caption, as two mail windows can share a caption).
                    CustomTaskPanes.Add(new TaskPaneWpfControlHost(() => outlookAddinApplication, () => settingsService, mailInfo, Settings.Default.IsKleosAddinEnabled), "Kleos", Inspector);
                    while (CustomTaskPanes.Count == 0)
                    {
                        await Task.Delay(10);
                    }
                    var taskPanes = CustomTaskPanes.ToList();
                    CustomTaskPane customTaskPane = taskPanes.Last(s => !s.Visible && (s.Window as Inspector)?.Caption == Inspector.Caption);

                    wrappedWindow.TaskPane = customTaskPane;
                    // Only when the add-in setting is off: the token is refreshed and the shell is
                    // told of the mail directly.
                    if (customTaskPane != null && !Settings.Default.IsKleosAddinEnabled)
                    {
                        wrappedWindow.RefreshToken();

                        if (wrappedWindow.TaskPane.Control is TaskPaneWpfControlHost)
                        {
                            // The cast gives null when the DataContext is not yet an
                            // IShellViewModel, and the notice is then skipped.
                            var shellViewModel = ((TaskPaneWpfControlHost)wrappedWindow.TaskPane.Control).GetShell().DataContext as IShellViewModel;
                            if (shellViewModel != null)
                            {
                                shellViewModel.NotifyMailItemChanged(mailInfo);
                            }
                        }
                        // After this untrack/track pair the shell is listed under the root
                        // container, so a later UntrackShellViewModel only forgets it and does not
                        // dispose it.
                        outlookAddinApplication.UntrackShellViewModel((wrappedWindow.TaskPane.Control as TaskPaneWpfControlHost).GetShell().DataContext as IShellViewModel);
                        outlookAddinApplication.TrackShellViewModel((wrappedWindow.TaskPane.Control as TaskPaneWpfControlHost).GetShell().DataContext as IShellViewModel);
                    }

                    // Subscribed only when a pane was found. An inspector without a pane gets no
                    // handler.
                    if (wrappedWindow.TaskPane != null)
                    {
                        wrappedWindow.TaskPane.VisibleChanged += TaskPane_VisibleChanged;
                    }
                }
            }
        }
    }
}
