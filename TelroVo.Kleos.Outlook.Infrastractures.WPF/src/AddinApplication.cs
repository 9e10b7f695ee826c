/*
 * Builds and hosts the add-in's dependency container and hands out shell view models for Outlook
 * windows. OutlookBoostrap scans the add-in's assemblies, registers each class against its
 * matching interface with a lifetime picked by type, and resolves IAddinApplication as the entry
 * object. AddinApplication then resolves a shell view model per window. It uses the root
 * container, or, for a new inspector, a child container that it records so UntrackShellViewModel
 * can dispose it later. Saved state and the user's login status are read through the resolved
 * state persister and environment view model.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Controls;

using Unity;
using Unity.Lifetime;
using Unity.RegistrationByConvention;
using Unity.Resolution;

using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.Exception;
using TelroVo.Kleos.Outlook.Infrastructures;

namespace TelroVo.Kleos.Outlook.Infrastractures.WPF
{
    public class AddinApplication : IAddinApplication
    {
        /// <summary>
        /// Root container; what is registered here is seen by every child container created from it
        /// later.
        /// </summary>
        private readonly IUnityContainer _container;
        private readonly IStatePersister _statePersister;
        /// <summary>
        /// Maps each tracked shell to the container it came from; only child containers, which have
        /// a Parent, are disposed on untrack.
        /// </summary>
        private readonly IDictionary<IShellViewModel, IUnityContainer> _containerForShell;
        private readonly IEnviromentViewModel _enviroment;

        /// <summary>
        /// Built by Unity, which supplies the container itself for the IUnityContainer parameter;
        /// the state persister is resolved at once and kept for GetState.
        /// </summary>
        public AddinApplication(IUnityContainer container, IEnviromentViewModel enviroment)
        {
            _container = container;
            _enviroment = enviroment;
            _statePersister = container.Resolve<IStatePersister>();
            _containerForShell = new Dictionary<IShellViewModel, IUnityContainer>();
        }

        /// <summary>
        /// Not set here; ResourcesMerger.Initialize reads it when the control loads and passes it
        /// on as the shell's culture.
        /// </summary>
        public CultureInfo CultureInfo { get; set; }

        public IEnviromentViewModel Enviroment
        {
            get { return _enviroment; }
        }

        public T GetState<T>(string key)
        {
            // With StatePersister behind the interface, a missing or unreadable key gives
            // default(T), since its Load swallows failures.
            return _statePersister.Load<T>(key);
        }

        public IShellViewModel GetAndTrackShellViewModel(CultureInfo cultureInfo, ISettingsService settingService,
            bool newInspector = false, MailItemInfo mailItem = null)
        {
            // Passes no window service, so one registered by an earlier call stays in the
            // container, and the add-in counts as enabled.
            return GetAndTrackShellViewModel(cultureInfo, settingService, null, newInspector, mailItem, true);
        }

        public IShellViewModel GetAndTrackShellViewModel(CultureInfo cultureInfo, ISettingsService settingService, IWindowService windowService,
          bool newInspector = false, MailItemInfo mailItem = null, bool isAddInEnabled = true)
        {

            // Each call replaces the root registration, so view models resolved from now on, in
            // any container, get this settings service.
            _container.RegisterInstance(settingService, new ContainerControlledLifetimeManager());
            if (windowService != null)
            {
                _container.RegisterInstance(windowService, new ContainerControlledLifetimeManager());
            }
            IShellViewModel shellViewModel;
            if (newInspector)
            {

                // A child container gives this inspector its own instances of
                // hierarchical-lifetime types while sharing the root's container-controlled ones.
                IUnityContainer childContainer = _container.CreateChildContainer();
                // The override fills the constructor parameter named culture.
                shellViewModel = childContainer.Resolve<IShellViewModel>(new ParameterOverride("culture", cultureInfo));
                // Recorded so UntrackShellViewModel can dispose the child container together with
                // the shell.
                _containerForShell.Add(shellViewModel, childContainer);
            }
            else
            {
                // Not recorded here; a root-resolved shell is tracked only through
                // TrackShellViewModel.
                shellViewModel = _container.Resolve<IShellViewModel>(new ParameterOverride("culture", cultureInfo));
            }
            shellViewModel.SetServiceSettings(settingService);
            // An enabled add-in gets the current mail item and starts a fresh navigation; a
            // disabled one navigates with CloseAndContinueWith and never receives the mail item.
            if (isAddInEnabled)
            {
                shellViewModel.NotifyMailItemChanged(mailItem);
                shellViewModel.NavigateToStart(NavigationMode.New);
            }
            else
            {
                shellViewModel.NavigateToStart(NavigationMode.CloseAndContinueWith);
            }
            return shellViewModel;
        }

        public void UntrackShellViewModel(IShellViewModel viewModeltoUntrack)
        {
            // View models not in the map are ignored, so a second call for the same one does
            // nothing.
            if (_containerForShell.ContainsKey(viewModeltoUntrack))
            {
                var container = _containerForShell[viewModeltoUntrack];
                if (container.Parent != null)
                {
                    ((IDisposable)viewModeltoUntrack.Content)?.Dispose();
                    // Order is content, view model, then the child container, whose disposal also
                    // disposes the instances it owns.
                    viewModeltoUntrack.Dispose();
                    container.Dispose();
                }
                _containerForShell.Remove(viewModeltoUntrack);
            }
        }

        /// <summary>
        /// Tracked under the root container, which has no parent, so UntrackShellViewModel only
        /// forgets it.
        /// </summary>
        public void TrackShellViewModel(IShellViewModel viewModelToTrack)
        {
            // Null and already tracked view models are ignored, so an entry from
            // GetAndTrackShellViewModel keeps its child container.
            if (viewModelToTrack != null && !_containerForShell.ContainsKey(viewModelToTrack))
            {
                _containerForShell.Add(viewModelToTrack, _container);
            }
        }

        /// <summary>
        /// Nothing in the application depends on these yet: they are logged.
        /// </summary>
        public void HandleButtonPanelStatusChangedFromOutlook(AddinInstanceStatus addinStatus, UserStatus userStatus, CourtesyStatus courtesyStatus)
        {
            Serilog.Log.Verbose($"Outlook status: add-in {addinStatus}, user {userStatus}, courtesy {courtesyStatus}");
        }

        public UserStatus TryGetUserHasLoggedKleos(bool reloadState)
        {
            // With reloadState the environment refreshes its user info first; otherwise the last
            // known UserOpStatus is returned.
            if (reloadState)
            {
                _enviroment.GetUserInfo();
            }
            return _enviroment.UserOpStatus;
        }
    }
    public static class OutlookBoostrap
    {
        public static IAddinApplication BootStrapApplication()
        {
            IReadOnlyCollection<System.Reflection.Assembly> assemblies;
            // Loads every DLL in the application base directory whose name starts with
            // TelroVo.Kleos.Outlook and lists its public concrete classes, dropping types that
            // fail to load.
            var modelTypes = Assemblies.FromConvention(out assemblies, "TelroVo.Kleos.Outlook", skipOnError:true);
            var container = new UnityContainer();
            // Each class maps to the interface named like it (Foo to IFoo), unnamed; environment
            // view model, state persister and URI environment implementations get one instance per
            // registration, view models a new one per resolve, all else hierarchical.
            container.RegisterTypes(modelTypes, WithMappings.FromMatchingInterface,
                     WithName.Default,
                        OutlookAddInApplicationLifeTimeManager.LifetimeControlledBasedOnType<IEnviromentViewModel, IStatePersister, IViewModel, IRestUriEnvironment>);
            // Resolving IAddinApplication builds AddinApplication from this same container.
            return container.Resolve<IAddinApplication>();
        }
    }
}
