// Plain stand-in of VSTO (Microsoft.Office.Tools, Microsoft.Office.Tools.Outlook,
// Microsoft.VisualStudio.Tools.Applications.Runtime) for running the add-in without its host: the add-in base
// class with the start and shut-down sequence, the factory, and the custom task panes.
//
// How a host starts an add-in (what the VSTO runtime does in Outlook):
//     var application = new Microsoft.Office.Interop.Outlook.Application("User", "user@example.com");
//     var factory = new Microsoft.Office.Tools.Outlook.Factory(application);   // the factory holds the host's Application
//     var addIn = new ThisAddIn(factory, null);                                // the designer constructor
//     IEntryPoint entryPoint = addIn;
//     entryPoint.Initialize();               // ThisAddIn.Initialize: Application = GetHostItem<Application>(...), task panes ...
//     entryPoint.InitializeDataBindings();
//     var ribbon = entryPoint.CreateRibbonExtensibilityObject();
//     entryPoint.FinishInitialization();     // ThisAddIn: InternalStartup, then OnStartup raises Startup
//     ...
//     entryPoint.OnShutdown();               // raises Shutdown
// GetHostItem<T>(type, cookie) returns the Application held by the factory (or, failing that, what the
// IServiceProvider passed to the constructor gives for the type).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Microsoft.VisualStudio.Tools.Applications.Runtime;

namespace Microsoft.VisualStudio.Tools.Applications.Runtime
{
    /// <summary>Marks the add-in class the runtime starts.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class StartupObjectAttribute : Attribute
    {
        public StartupObjectAttribute(int index) => Index = index;

        public int Index { get; }
    }

    /// <summary>
    /// The start and shut-down sequence a host runs on an add-in; OutlookAddInBase implements it explicitly
    /// over its protected overridables (see the top of this file for the order).
    /// </summary>
    public interface IEntryPoint
    {
        void Initialize();

        void InitializeDataBindings();

        Microsoft.Office.Core.IRibbonExtensibility CreateRibbonExtensibilityObject();

        void FinishInitialization();

        void OnShutdown();
    }

    /// <summary>The cached-data host of a VSTO add-in. The stand-in has none (OutlookAddInBase.DataHost is null).</summary>
    public interface ICachedDataProvider
    {
        bool IsCacheInitialized { get; }

        void FillCachedData(object component);

        void StartCaching(object component, string memberName);

        void StopCaching(object component, string memberName);

        bool IsCached(object component, string memberName);

        bool NeedsFill(object component, string memberName);
    }
}

namespace Microsoft.Office.Tools.Outlook
{
    /// <summary>Holds the host's Application for the add-in and creates its task-pane collection.</summary>
    public class Factory
    {
        public Factory(global::Microsoft.Office.Interop.Outlook.Application application)
        {
            Application = application ?? throw new ArgumentNullException(nameof(application));
        }

        /// <summary>The host item the add-in gets from GetHostItem.</summary>
        public global::Microsoft.Office.Interop.Outlook.Application Application { get; }

        public CustomTaskPaneCollection CreateCustomTaskPaneCollection(IServiceProvider serviceProvider, object hostItemProvider, string primaryCookie, string identifier, object containerComponent)
            => new CustomTaskPaneCollection();

        internal object GetHostItem(Type type) => type.IsInstanceOfType(Application) ? Application : null;
    }

    public abstract class OutlookAddInBase : ISupportInitialize, IEntryPoint
    {
        private readonly Factory _factory;
        private readonly IServiceProvider _serviceProvider;

        protected OutlookAddInBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
        {
            _factory = factory;
            _serviceProvider = serviceProvider;
        }

        public event EventHandler Startup;

        public event EventHandler Shutdown;

        /// <summary>No cached data here: always null (the add-in's InitializeCachedData then returns at once).</summary>
        protected ICachedDataProvider DataHost => null;

        void IEntryPoint.Initialize() => Initialize();

        void IEntryPoint.InitializeDataBindings() => InitializeDataBindings();

        Microsoft.Office.Core.IRibbonExtensibility IEntryPoint.CreateRibbonExtensibilityObject() => CreateRibbonExtensibilityObject();

        void IEntryPoint.FinishInitialization() => FinishInitialization();

        void IEntryPoint.OnShutdown() => OnShutdown();

        /// <summary>Nothing to do here (the designer code calls it through ISupportInitialize).</summary>
        public void BeginInit()
        {
        }

        /// <summary>Nothing to do here (the designer code calls it through ISupportInitialize).</summary>
        public void EndInit()
        {
        }

        protected virtual void Initialize()
        {
        }

        protected virtual void InitializeDataBindings()
        {
        }

        protected virtual Microsoft.Office.Core.IRibbonExtensibility CreateRibbonExtensibilityObject() => null;

        protected virtual void FinishInitialization() => OnStartup();

        /// <summary>Raises Startup.</summary>
        protected virtual void OnStartup() => Startup?.Invoke(this, EventArgs.Empty);

        /// <summary>Raises Shutdown.</summary>
        protected virtual void OnShutdown() => Shutdown?.Invoke(this, EventArgs.Empty);

        /// <summary>The host item of that type: the Application held by the factory, else the service provider's.</summary>
        protected T GetHostItem<T>(Type type, string primaryCookie)
        {
            var item = _factory?.GetHostItem(type) ?? _serviceProvider?.GetService(type);
            if (item is T hostItem)
            {
                return hostItem;
            }

            throw new InvalidOperationException($"The host has no item of type {type} for '{primaryCookie}'.");
        }
    }
}

namespace Microsoft.Office.Tools
{
    /// <summary>The add-in's task panes. Add creates a hidden pane for a window (an Explorer or an Inspector).</summary>
    public class CustomTaskPaneCollection : IEnumerable<CustomTaskPane>, IDisposable
    {
        private readonly List<CustomTaskPane> _panes = new List<CustomTaskPane>();

        internal CustomTaskPaneCollection()
        {
        }

        public int Count => _panes.Count;

        public CustomTaskPane Add(UserControl control, string title, object window)
        {
            var pane = new CustomTaskPane(control ?? throw new ArgumentNullException(nameof(control)), title, window);
            _panes.Add(pane);
            return pane;
        }

        public bool Remove(CustomTaskPane customTaskPane) => _panes.Remove(customTaskPane);

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        /// <summary>Removes every pane and disposes its control.</summary>
        public void Dispose()
        {
            foreach (var pane in _panes.ToList())
            {
                pane.Control.Dispose();
            }

            _panes.Clear();
        }

        public IEnumerator<CustomTaskPane> GetEnumerator() => _panes.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A task pane shown beside one window; hidden when created. Setting Visible raises VisibleChanged on change.</summary>
    public class CustomTaskPane
    {
        private bool _visible;

        internal CustomTaskPane(UserControl control, string title, object window)
        {
            Control = control;
            Title = title;
            Window = window;
        }

        public event EventHandler VisibleChanged;

        public UserControl Control { get; }

        public string Title { get; }

        /// <summary>The Explorer or Inspector the pane belongs to.</summary>
        public object Window { get; }

        public bool Visible
        {
            get => _visible;
            set
            {
                if (_visible != value)
                {
                    _visible = value;
                    VisibleChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
    }
}
