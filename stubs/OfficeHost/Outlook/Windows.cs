// Plain stand-in of the Outlook object model (Microsoft.Office.Interop.Outlook) for running the add-in without
// its host: the two kinds of Outlook window, Explorer (folder view with selection, navigation pane and inline
// responses) and Inspector (one item in its own window). No window is drawn; the objects only keep state and
// raise Outlook's events. Windows are opened with Application.OpenExplorer / Application.OpenInspector
// (or MailItem.Display).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Outlook
{
    public class Explorer : ExplorerEvents_10_Event
    {
        private readonly OutlookInstance _instance;
        private Folder _currentFolder;
        private ExplorerEvents_10_CloseEventHandler _close;

        internal Explorer(OutlookInstance instance, Folder folder)
        {
            _instance = instance;
            _currentFolder = folder;
            Selection = new Selection();
            NavigationPane = new NavigationPane(instance);
        }

        public event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;

        public event ExplorerEvents_10_InlineResponseEventHandler InlineResponse;

        public event ExplorerEvents_10_InlineResponseCloseEventHandler InlineResponseClose;

        event ExplorerEvents_10_CloseEventHandler ExplorerEvents_10_Event.Close
        {
            add { _close += value; }
            remove { _close -= value; }
        }

        /// <summary>Setting it (the user picks another folder) empties the selection and raises SelectionChange.</summary>
        public Folder CurrentFolder
        {
            get => _currentFolder;
            set
            {
                _currentFolder = value ?? throw new ArgumentNullException(nameof(value));
                Select();
            }
        }

        public Selection Selection { get; }

        public NavigationPane NavigationPane { get; }

        /// <summary>The reply being written in the reading pane, or null.</summary>
        public MailItem ActiveInlineResponse { get; private set; }

        /// <summary>Host side: the user selects these mails (none: an empty selection); raises SelectionChange.</summary>
        public void Select(params MailItem[] items)
        {
            Selection.Set(items);
            _instance.Raise(SelectionChange, handler => handler());
        }

        /// <summary>Host side: the user starts an inline reply in the reading pane; raises InlineResponse(response).</summary>
        public void StartInlineResponse(MailItem response)
        {
            ActiveInlineResponse = response ?? throw new ArgumentNullException(nameof(response));
            _instance.Raise(InlineResponse, handler => handler(response));
        }

        /// <summary>Host side: the inline reply is sent or discarded; raises InlineResponseClose.</summary>
        public void CloseInlineResponse()
        {
            ActiveInlineResponse = null;
            _instance.Raise(InlineResponseClose, handler => handler());
        }

        /// <summary>Makes this the active window.</summary>
        public void Activate() => _instance.Activate(this);

        /// <summary>Closes the window: it leaves Explorers and the window list, then the Close event is raised.</summary>
        public void Close()
        {
            _instance.Explorers.Closed(this);
            _instance.Closed(this);
            _instance.Raise(_close, handler => handler());
        }
    }

    public class Selection : IEnumerable
    {
        private List<object> _items = new List<object>();

        internal Selection()
        {
        }

        public int Count => _items.Count;

        /// <summary>1-based, as Outlook's collections.</summary>
        public object this[object Index] => _items[Convert.ToInt32(Index) - 1];

        public IEnumerator GetEnumerator() => _items.ToList().GetEnumerator();

        internal void Set(IEnumerable<object> items) => _items = (items ?? Enumerable.Empty<object>()).ToList();
    }

    public class NavigationPane
    {
        private readonly OutlookInstance _instance;
        private readonly Dictionary<OlNavigationModuleType, NavigationModule> _modules = new Dictionary<OlNavigationModuleType, NavigationModule>();

        internal NavigationPane(OutlookInstance instance)
        {
            _instance = instance;
            CurrentModule = Module(OlNavigationModuleType.olModuleMail);
        }

        public event NavigationPaneEvents_12_ModuleSwitchEventHandler ModuleSwitch;

        /// <summary>The Mail module when the explorer opens.</summary>
        public NavigationModule CurrentModule { get; private set; }

        /// <summary>Host side: the user switches to another module; raises ModuleSwitch with it.</summary>
        public void SwitchModule(OlNavigationModuleType moduleType)
        {
            CurrentModule = Module(moduleType);
            _instance.Raise(ModuleSwitch, handler => handler(CurrentModule));
        }

        private NavigationModule Module(OlNavigationModuleType type)
        {
            if (!_modules.TryGetValue(type, out var module))
            {
                _modules[type] = module = new NavigationModule(type);
            }

            return module;
        }
    }

    public class NavigationModule
    {
        internal NavigationModule(OlNavigationModuleType type) => NavigationModuleType = type;

        public OlNavigationModuleType NavigationModuleType { get; }
    }

    public class Inspector : InspectorEvents_10_Event
    {
        private readonly OutlookInstance _instance;
        private InspectorEvents_10_CloseEventHandler _close;

        internal Inspector(OutlookInstance instance, object item)
        {
            _instance = instance;
            CurrentItem = item;
        }

        event InspectorEvents_10_CloseEventHandler InspectorEvents_10_Event.Close
        {
            add { _close += value; }
            remove { _close -= value; }
        }

        public object CurrentItem { get; }

        /// <summary>"Subject - Message (HTML)", or "Untitled - Message (HTML)" for a mail without subject.</summary>
        public string Caption
        {
            get
            {
                var subject = (CurrentItem as MailItem)?.Subject;
                return (string.IsNullOrEmpty(subject) ? "Untitled" : subject) + " - Message (HTML)";
            }
        }

        internal bool IsOpen { get; set; }

        /// <summary>Makes this the active window (when it is open).</summary>
        public void Activate()
        {
            if (IsOpen)
            {
                _instance.Activate(this);
            }
        }

        /// <summary>
        /// Closes the window; olSave saves the item first. It leaves Inspectors and the window list, then the
        /// Close event is raised. Closing an inspector that is not open does nothing.
        /// </summary>
        public void Close(OlInspectorClose SaveMode)
        {
            if (!IsOpen)
            {
                return;
            }

            if (SaveMode == OlInspectorClose.olSave)
            {
                (CurrentItem as MailItem)?.Save();
            }

            IsOpen = false;
            (CurrentItem as MailItem)?.InspectorClosed(this);
            _instance.Inspectors.Closed(this);
            _instance.Closed(this);
            _instance.Raise(_close, handler => handler());
        }
    }
}
