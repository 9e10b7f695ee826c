// Plain stand-in of the Outlook object model (Microsoft.Office.Interop.Outlook) for running the add-in without
// its host: Application, the Explorers/Inspectors collections and the running "Outlook" they belong to.
//
// Outlook is a single running program: `new Application()` (as the add-in does in OpenNewPreparedEmail) attaches
// to the Outlook that is running in this process, or starts one with a default profile when none is. A host or a
// test starts its own with `new Application(userName, smtpAddress)`; the latest one started is the running one.
//
// Host-driving helpers (what Outlook's user or Outlook itself does): Application.OpenExplorer(folder) and
// Application.OpenInspector(item), Explorer.Select(...), Explorer.StartInlineResponse/CloseInlineResponse,
// NavigationPane.SwitchModule(...), MailItem.Move(folder); the real members Explorer.Activate/Close,
// Inspector.Activate/Close, MailItem.Send/Display/Save do what Outlook does. Events are raised synchronously on the
// caller's thread. As in Outlook, an exception thrown by an add-in's event handler does not stop Outlook: each handler
// runs on its own, and what one throws is written to Trace and kept in Application.EventHandlerErrors (a test can
// check that list is empty).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Outlook
{
    public class Application
    {
        private static readonly object s_lock = new object();
        private static OutlookInstance s_running;

        internal readonly OutlookInstance Instance;

        /// <summary>
        /// Attaches to the Outlook running in this process, or starts one with the default profile
        /// ("Outlook User", user@example.com) when none is running.
        /// </summary>
        public Application()
        {
            lock (s_lock)
            {
                if (s_running == null)
                {
                    s_running = new OutlookInstance(this, "Outlook User", "user@example.com");
                }

                Instance = s_running;
            }
        }

        /// <summary>
        /// Host side: starts a new Outlook with one profile (one account, one default store holding Inbox, Drafts,
        /// Sent Items, Deleted Items and Outbox) and makes it the running one.
        /// </summary>
        public Application(string userName, string smtpAddress)
        {
            lock (s_lock)
            {
                Instance = s_running = new OutlookInstance(this, userName, smtpAddress);
            }
        }

        public string Version => "16.0.0.0";

        public NameSpace Session => Instance.Session;

        public Explorers Explorers => Instance.Explorers;

        public Inspectors Inspectors => Instance.Inspectors;

        /// <summary>Host side: exceptions thrown by event handlers, which Outlook does not let through (oldest first).</summary>
        public IReadOnlyList<System.Exception> EventHandlerErrors => Instance.EventHandlerErrors;

        /// <summary>Raised by MailItem.Send before the mail leaves; setting Cancel to true stops the send.</summary>
        public event ApplicationEvents_11_ItemSendEventHandler ItemSend
        {
            add { Instance.ItemSend += value; }
            remove { Instance.ItemSend -= value; }
        }

        /// <summary>Only "MAPI" is known, as in Outlook.</summary>
        public NameSpace GetNamespace(string Type)
        {
            if (!string.Equals(Type, "MAPI", StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException($"Unknown namespace type '{Type}'.", nameof(Type));
            }

            return Instance.Session;
        }

        /// <summary>The most recently activated open explorer, or null.</summary>
        public Explorer ActiveExplorer() => Instance.Windows.OfType<Explorer>().LastOrDefault();

        /// <summary>The most recently activated open inspector, or null.</summary>
        public Inspector ActiveInspector() => Instance.Windows.OfType<Inspector>().LastOrDefault();

        /// <summary>The most recently activated open window (an Explorer or an Inspector), or null.</summary>
        public object ActiveWindow() => Instance.Windows.LastOrDefault();

        /// <summary>Creates a new unsaved item; only mail items exist here.</summary>
        public object CreateItem(OlItemType ItemType)
        {
            if (ItemType != OlItemType.olMailItem)
            {
                throw new NotSupportedException($"The Outlook stand-in creates only mail items, not {ItemType}.");
            }

            return new MailItem(Instance);
        }

        /// <summary>
        /// Host side: opens a new explorer window on the folder, makes it the active window and raises
        /// Explorers.NewExplorer with it.
        /// </summary>
        public Explorer OpenExplorer(Folder folder)
        {
            var explorer = new Explorer(Instance, folder ?? throw new ArgumentNullException(nameof(folder)));
            Instance.Activate(explorer);
            Instance.Explorers.Opened(explorer);
            return explorer;
        }

        /// <summary>
        /// Host side: opens the item's inspector window (MailItem.Display does the same), makes it the active
        /// window and raises Inspectors.NewInspector with it. An inspector already open is only activated.
        /// </summary>
        public Inspector OpenInspector(object item)
        {
            var mail = item as MailItem ?? throw new ArgumentException("The Outlook stand-in opens only mail items.", nameof(item));
            var inspector = mail.GetInspector;
            if (inspector.IsOpen)
            {
                inspector.Activate();
                return inspector;
            }

            inspector.IsOpen = true;
            Instance.Activate(inspector);
            Instance.Inspectors.Opened(inspector);
            return inspector;
        }
    }

    /// <summary>The state of one running Outlook, shared by every Application object attached to it.</summary>
    internal sealed class OutlookInstance
    {
        private long _lastId;

        internal OutlookInstance(Application application, string userName, string smtpAddress)
        {
            Application = application;
            Explorers = new Explorers(this);
            Inspectors = new Inspectors(this);
            Session = new NameSpace(this, userName, smtpAddress);
        }

        internal Application Application { get; }

        internal NameSpace Session { get; }

        internal Explorers Explorers { get; }

        internal Inspectors Inspectors { get; }

        /// <summary>Open windows, least recently activated first.</summary>
        internal List<object> Windows { get; } = new List<object>();

        internal event ApplicationEvents_11_ItemSendEventHandler ItemSend;

        internal List<System.Exception> EventHandlerErrors { get; } = new List<System.Exception>();

        /// <summary>Returns true when a handler cancelled the send.</summary>
        internal bool RaiseItemSend(object item)
        {
            bool cancel = false;
            Raise(ItemSend, handler => handler(item, ref cancel));
            return cancel;
        }

        /// <summary>Calls each handler of an event in turn; what a handler throws is traced and kept, not thrown.</summary>
        internal void Raise<THandler>(THandler handlers, Action<THandler> invoke)
            where THandler : Delegate
        {
            if (handlers == null)
            {
                return;
            }

            foreach (THandler handler in handlers.GetInvocationList())
            {
                try
                {
                    invoke(handler);
                }
                catch (System.Exception e)
                {
                    EventHandlerErrors.Add(e);
                    System.Diagnostics.Trace.TraceError($"Outlook stand-in: the {typeof(THandler).Name} handler {handler.Method.DeclaringType}.{handler.Method.Name} threw: {e}");
                }
            }
        }

        internal void Activate(object window)
        {
            Windows.Remove(window);
            Windows.Add(window);
        }

        internal void Closed(object window) => Windows.Remove(window);

        /// <summary>A new id in the hex form Outlook uses for EntryID and StoreID (see PropertyAccessor.BinaryToString).</summary>
        internal string NewId(string kind)
        {
            long n = System.Threading.Interlocked.Increment(ref _lastId);
            return "00000000" + Guid.NewGuid().ToString("N").ToUpperInvariant() + kind + n.ToString("X8");
        }
    }

    public class Explorers : IEnumerable
    {
        private readonly OutlookInstance _instance;
        private readonly List<Explorer> _items = new List<Explorer>();

        internal Explorers(OutlookInstance instance) => _instance = instance;

        public event ExplorersEvents_NewExplorerEventHandler NewExplorer;

        public int Count => _items.Count;

        /// <summary>1-based, as Outlook's collections.</summary>
        public Explorer this[object Index] => _items[Convert.ToInt32(Index) - 1];

        public IEnumerator GetEnumerator() => _items.ToList().GetEnumerator();

        internal void Opened(Explorer explorer)
        {
            _items.Add(explorer);
            _instance.Raise(NewExplorer, handler => handler(explorer));
        }

        internal void Closed(Explorer explorer) => _items.Remove(explorer);
    }

    public class Inspectors : IEnumerable
    {
        private readonly OutlookInstance _instance;
        private readonly List<Inspector> _items = new List<Inspector>();

        internal Inspectors(OutlookInstance instance) => _instance = instance;

        public event InspectorsEvents_NewInspectorEventHandler NewInspector;

        public int Count => _items.Count;

        /// <summary>1-based, as Outlook's collections.</summary>
        public Inspector this[object Index] => _items[Convert.ToInt32(Index) - 1];

        public IEnumerator GetEnumerator() => _items.ToList().GetEnumerator();

        internal void Opened(Inspector inspector)
        {
            _items.Add(inspector);
            _instance.Raise(NewInspector, handler => handler(inspector));
        }

        internal void Closed(Inspector inspector) => _items.Remove(inspector);
    }
}
