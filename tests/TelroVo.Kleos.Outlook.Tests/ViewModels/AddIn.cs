using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.ViewModels;
using TelroVo.Kleos.Outlook.Infrastractures.WPF;
using TelroVo.Kleos.Outlook.Infrastructures.Services;
using TelroVo.Kleos.Outlook.ViewModel;
using Unity;

namespace TelroVo.Kleos.Outlook.Tests.ViewModels
{
    /// <summary>
    /// The add-in as the host starts it: OutlookBoostrap.BootStrapApplication, then a shell from
    /// GetAndTrackShellViewModel.
    /// </summary>
    internal sealed class AddIn
    {
        public AddIn(MailItemInfo mail = null)
        {
            Application = OutlookBoostrap.BootStrapApplication();
            Container = (IUnityContainer)typeof(AddinApplication).GetField("_container", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Application);
            Settings = new SettingsService();
            Shell = (ShellViewModel)Application.GetAndTrackShellViewModel(CultureInfo.GetCultureInfo("en-GB"), Settings, false, mail);
        }

        public IAddinApplication Application { get; }
        public IUnityContainer Container { get; }
        public ISettingsService Settings { get; }
        public ShellViewModel Shell { get; }
        public INavigationService Navigation => Container.Resolve<INavigationService>();

        /// <summary>
        /// Password sign-in, then the session kept as LoginViewModel keeps it.
        /// </summary>
        public async Task SignIn(string user = "marco", string password = "marco123")
        {
            Settings.SaveSettings("it", "CountryCode");
            var session = await Container.Resolve<ILoginService>().LoginUser(user, password, "demofirm", CancellationToken.None);
            Application.Enviroment.SetUserInfo(new LoginPersisterState { User = session });
        }

        /// <summary>
        /// The pages the shell shows from now on, in order: a page may already have moved on (the
        /// filing page opens its case search once the server answers).
        /// </summary>
        public List<IViewModel> ShownPages()
        {
            var shown = new List<IViewModel>();
            Shell.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(ShellViewModel.Content))
                    lock (shown)
                        shown.Add(Shell.Content);
            };
            return shown;
        }

        /// <summary>
        /// What the task pane's views do: the page the shell shows is loaded, the one it stops
        /// showing is unloaded.
        /// </summary>
        public void HostViews()
        {
            IViewModel shown = null;
            Shell.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName != nameof(ShellViewModel.Content))
                    return;
                shown?.OnUnloaded();
                shown = Shell.Content;
                shown?.OnLoaded();
            };
        }

        /// <summary>
        /// Waits for what an async command or a load started to show.
        /// </summary>
        public static async Task Until(Func<bool> condition, int seconds = 20)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                    throw new TimeoutException("The condition was not met in " + seconds + " s");
                await Task.Delay(50);
            }
        }

        /// <summary>
        /// A thread running a WPF dispatcher, as a view's UI thread does (a DispatcherTimer ticks only
        /// there); the action returned runs code on it. Reached by reflection: the tests do not reference WindowsBase.
        /// Mono runs one dispatcher in a process (another one's Run throws), so the thread is started once and shared.
        /// </summary>
        public static Action<Action> UiThread()
        {
            if (_uiThread != null)
                return _uiThread;
            var dispatcherType = Type.GetType("System.Windows.Threading.Dispatcher, WindowsBase, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35", true);
            var priorityType = dispatcherType.Assembly.GetType("System.Windows.Threading.DispatcherPriority", true);
            var beginInvoke = dispatcherType.GetMethod("BeginInvoke", new[] { priorityType, typeof(Delegate) });
            object dispatcher = null;
            var started = new ManualResetEventSlim();
            new Thread(() =>
            {
                dispatcher = dispatcherType.GetProperty("CurrentDispatcher").GetValue(null);
                started.Set();
                dispatcherType.GetMethod("Run").Invoke(null, null);
            }) { IsBackground = true }.Start();
            started.Wait();
            return _uiThread = action => beginInvoke.Invoke(dispatcher, new[] { Enum.Parse(priorityType, "Normal"), action });
        }

        private static Action<Action> _uiThread;
    }
}
