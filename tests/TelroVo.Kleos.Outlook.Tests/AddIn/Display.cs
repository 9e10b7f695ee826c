using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace TelroVo.Kleos.Outlook.Tests.AddIn
{
    /// <summary>
    /// WinForms under Mono needs an X display, also when nothing is drawn. Without one (DISPLAY unset), a virtual
    /// display (Xvfb) is started for this test run; it is stopped once the test process has ended.
    /// </summary>
    internal static class Display
    {
        private static readonly object s_lock = new object();

        public static void Ensure()
        {
            lock (s_lock)
            {
                if (Type.GetType("Mono.Runtime") == null || !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
                    return;

                var testProcess = Process.GetCurrentProcess().Id;
                for (var n = 90; n < 200; n++)
                {
                    if (File.Exists("/tmp/.X" + n + "-lock") || File.Exists("/tmp/.X11-unix/X" + n))
                        continue;
                    var script = "Xvfb :" + n + " -nolisten tcp 2>/dev/null & x=$!; while kill -0 " + testProcess + " 2>/dev/null && kill -0 $x 2>/dev/null; do sleep 1; done; kill $x 2>/dev/null";
                    Process.Start(new ProcessStartInfo("sh", "-c \"" + script + "\"") { UseShellExecute = false });
                    for (var i = 0; i < 100 && !File.Exists("/tmp/.X11-unix/X" + n); i++)
                        Thread.Sleep(50);
                    if (!File.Exists("/tmp/.X11-unix/X" + n))
                        continue;
                    Environment.SetEnvironmentVariable("DISPLAY", ":" + n);
                    return;
                }
                throw new InvalidOperationException("No X display: install Xvfb or run the tests under xvfb-run");
            }
        }
    }
}
