/*
 * Funnels unhandled exceptions from four sources into the single GlobalExceptionCaught event: the
 * calling thread's WPF dispatcher, unobserved task exceptions, Windows Forms thread exceptions and
 * the app domain. Watch subscribes the private handlers and UnWatch removes them. Each handler
 * wraps the exception in event args and raises the event only when a listener is attached.
 * Listeners may set TrySuppress, but only the dispatcher and task handlers act on it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace TelroVo.Kleos.Outlook.Infrastractures.WPF
{
    public static class GlobalExceptionWatcher
    {
        public static event GlobalExceptionWatcherCaughtEventHandler GlobalExceptionCaught;

        public static void Watch()
        {
            // Dispatcher.CurrentDispatcher belongs to the calling thread, so UnWatch must run on
            // that same thread to detach this handler.
            Dispatcher.CurrentDispatcher.UnhandledException += CurrentDispatcher_UnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
            System.Windows.Forms.Application.ThreadException += Application_ThreadException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }

        public static void UnWatch()
        {
            Dispatcher.CurrentDispatcher.UnhandledException -= CurrentDispatcher_UnhandledException;
            TaskScheduler.UnobservedTaskException -= TaskScheduler_UnobservedTaskException;
            System.Windows.Forms.Application.ThreadException -= Application_ThreadException;
            AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;
        }

        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            if (GlobalExceptionCaught != null)
            {
                var ea = new GlobalExceptionWatcherCaughtEventArgs(e.Exception, false);
                GlobalExceptionCaught(sender, ea);
            }
        }


        private static void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            if (GlobalExceptionCaught != null)
            {
                var ea = new GlobalExceptionWatcherCaughtEventArgs(e.Exception, false);
                GlobalExceptionCaught(sender, ea);
                // SetObserved marks the task's exception as observed, so it is no longer treated
                // as unobserved.
                if (ea.TrySuppress)
                    e.SetObserved();
            }
        }

        private static void CurrentDispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            if (GlobalExceptionCaught != null)
            {
                var ea = new GlobalExceptionWatcherCaughtEventArgs(e.Exception, false);
                GlobalExceptionCaught(sender, ea);
                // Marking the exception handled stops the dispatcher from passing it on.
                if (ea.TrySuppress)
                    e.Handled = true;
            }
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (GlobalExceptionCaught != null)
            {
                // ExceptionObject need not be an Exception, and in that case Error is null.
                // IsTerminating becomes IsFatal, and TrySuppress is ignored for this source.
                var ea = new GlobalExceptionWatcherCaughtEventArgs(e.ExceptionObject as System.Exception, e.IsTerminating);
                GlobalExceptionCaught(sender, ea);
            }
        }
    }

    public class GlobalExceptionWatcherCaughtEventArgs : EventArgs
    {
        public System.Exception Error { get; private set; }
        public bool TrySuppress { get; set; }
        /// <summary>
        /// The type allows null, but the watcher always passes a value: false for three sources and
        /// IsTerminating for the app domain.
        /// </summary>
        public bool? IsFatal { get; private set; }

        public GlobalExceptionWatcherCaughtEventArgs(System.Exception error, bool? isFatal)
        {
            TrySuppress = false;
            Error = error;
            IsFatal = isFatal;
        }
    }
}
