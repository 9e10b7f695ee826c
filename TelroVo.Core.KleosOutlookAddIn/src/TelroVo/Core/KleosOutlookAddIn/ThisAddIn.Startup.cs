using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Threading;
using Microsoft.Office.Interop.Outlook;
using Serilog;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.WPF;

namespace TelroVo.Core.KleosOutlookAddIn
{
    /// <summary>
    /// The add-in's start (ThisAddIn_Startup, run when the host raises Startup) and the state the
    /// handlers in ThisAddIn.cs share.
    /// </summary>
    public sealed partial class ThisAddIn
    {
        /// <summary>
        /// App setting with the log file's path relative to the ApplicationData folder.
        /// </summary>
        private const string LOCAL_LOG_PATH = "LocalLogPath";

        private Dispatcher _dispatcher;
        private readonly Dictionary<Guid, IEnumerable<string>> _lastSelectedMailEntryIds = new Dictionary<Guid, IEnumerable<string>>();
        private System.Windows.Forms.Timer _timer;
        private KleosOutlookRibbon _mainRibbon;
        private IAddinApplication outlookAddinApplication;
        private ISettingsService settingsService;

        // Outlook raises its events only while the objects they were subscribed on are alive.
        private Explorers _explorers;
        private Inspectors _inspectors;
        private List<Items> _sentItems;

        /// <summary>
        /// The ribbon Office loaded, kept by the ribbon's onLoad callback; null until then.
        /// </summary>
        internal Microsoft.Office.Core.IRibbonUI _ribbon;

        /// <summary>
        /// Mails sent with a filing callback (MailHelperExte.SendMail), by their X-KleosId, until their
        /// copy reaches a sent folder.
        /// </summary>
        internal IDictionary<string, Tuple<Func<MailItemInfo, Task<bool>>, MailItemInfo>> MailInSending { get; } =
            new Dictionary<string, Tuple<Func<MailItemInfo, Task<bool>>, MailItemInfo>>();

        /// <summary>
        /// The add-in's UI thread, where the detached window is built.
        /// </summary>
        internal SynchronizationContext TheWindowsFormsSynchronizationContext { get; private set; }

        /// <summary>
        /// Null until the add-in's application is booted, then the user's choice to show the pane.
        /// </summary>
        private bool? IsCurrentInstanceEnabled => outlookAddinApplication == null ? (bool?)null : Properties.Settings.Default.IsKleosAddinEnabled;

        /// <summary>
        /// The reason for the courtesy page that the Outlook state gives: an inline reply in the
        /// reading pane calls for the send-and-file guidance.
        /// </summary>
        private CourtesyStatus GetCourtesyStatus()
        {
            return GetInlineResponse() != null ? CourtesyStatus.GUIDE_SEND_AND_FILE : CourtesyStatus.Unknown;
        }

        /// <summary>
        /// Log, exception watcher, UI thread, the add-in's application and settings, then the Outlook
        /// events: sending, new windows, each sent folder, and the pane's "send" request. The explorer
        /// already open when Outlook starts is wrapped like a new one.
        /// </summary>
        private void ThisAddIn_Startup(object sender, System.EventArgs e)
        {
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Verbose()
                .WriteTo.File(RetrieveLocalLogPath(), shared: true)
                .CreateLogger();
            Log.Information("Kleos for Outlook starting in Outlook {version}", Application.Version);

            _dispatcher = Dispatcher.CurrentDispatcher;
            if (!(SynchronizationContext.Current is WindowsFormsSynchronizationContext))
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            }
            TheWindowsFormsSynchronizationContext = SynchronizationContext.Current;

            GlobalExceptionWatcher.GlobalExceptionCaught += GlobalExceptionWatcher_GlobalExceptionCaught;
            GlobalExceptionWatcher.Watch();

            outlookAddinApplication = OutlookBoostrap.BootStrapApplication();
            outlookAddinApplication.CultureInfo = CultureInfo.CurrentUICulture;
            settingsService = new SettingsService();

            Application.ItemSend += Application_ItemSend;

            _explorers = Application.Explorers;
            _explorers.NewExplorer += m_Explorers_NewExplorer;

            _inspectors = Application.Inspectors;
            _inspectors.NewInspector += m_Inspectors_NewInspector;

            _sentItems = GetListOfSentMailFolders().Select(folder => folder.Items).ToList();
            foreach (var items in _sentItems)
            {
                items.ItemAdd += _sentItems_ItemAdd;
            }

            outlookAddinApplication.Enviroment.MailSent += Environment_MailSent;

            var explorer = Application.ActiveExplorer();
            if (explorer != null)
            {
                m_Explorers_NewExplorer(explorer);
            }

            Log.Information("Kleos for Outlook started");
        }
    }
}
