using System;
using System.Windows;

namespace TelroVo.Kleos.Outlook.Infrastractures.WPF
{
    /// <summary>
    /// Delegate for handling exceptions in the global exception watcher.
    /// </summary>
    /// <param name="sender">The object that raised the event.</param>
    /// <param name="e">Event arguments containing the exception details.</param>
    public delegate void GlobalExceptionWatcherCaughtEventHandler(object sender, GlobalExceptionWatcherCaughtEventArgs e);
}
