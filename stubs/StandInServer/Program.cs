// Stand-in of the back-end server and the sign-in server of the add-in, for local runs and tests:
// the command-line entry point. Usage: StandInServer.exe [port] [--kfo-version X] [--token-lifetime SECONDS]
using System;
using System.Globalization;
using System.Threading;

namespace StandInServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 5000;
            string kfoVersion = null;
            int? tokenLifetime = null;
            for (int i = 0; i < args.Length; i++)
            {
                string a = args[i];
                if (a == "--kfo-version" && i + 1 < args.Length) kfoVersion = args[++i];
                else if (a == "--token-lifetime" && i + 1 < args.Length) tokenLifetime = int.Parse(args[++i], CultureInfo.InvariantCulture);
                else if (int.TryParse(a, NumberStyles.None, CultureInfo.InvariantCulture, out int p) && p > 0 && p < 65536) port = p;
                else
                {
                    Console.Error.WriteLine("Usage: StandInServer.exe [port] [--kfo-version X] [--token-lifetime SECONDS]");
                    return 2;
                }
            }

            using (var stop = new ManualResetEvent(false))
            using (var server = new Server(port))
            {
                if (kfoVersion != null) server.KfoVersion = kfoVersion;
                if (tokenLifetime.HasValue) server.TokenLifetimeSeconds = tokenLifetime.Value;
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
                try { server.Start(); }
                catch (Exception e) // HttpListenerException, or SocketException under Mono
                {
                    Console.Error.WriteLine("Cannot listen on " + server.BaseUri + ": " + e.Message);
                    return 1;
                }
                Console.WriteLine("Stand-in server listening on " + server.BaseUri);
                Console.Out.Flush();
                // Waits on the event, not on standard input: the server keeps running without stdin.
                stop.WaitOne();
                server.Stop();
            }
            return 0;
        }
    }
}
