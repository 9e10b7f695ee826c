using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Runtime.Caching;
using TelroVo.Kleos.Outlook.Infrastractures;
using Xunit;

namespace TelroVo.Kleos.Outlook.Tests
{
    /// <summary>
    /// Starts the stand-in server at the address the environments section of App.config names, and puts the
    /// browser stand-in (stubs/browser/xdg-open) first on PATH for the browser sign-in.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        public ServerFixture()
        {
            var environment = ((System.Collections.Generic.List<IKleosEnvironment>)ConfigurationManager.GetSection("environments")).First();
            Server = new StandInServer.Server(new Uri(environment.Uri).Port);
            Server.Start();
            var browser = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "stubs", "browser"));
            Environment.SetEnvironmentVariable("PATH", browser + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        }

        public StandInServer.Server Server { get; }

        /// <summary>Forgets the signed-in user and the cached answers, as a new Outlook session would.</summary>
        public void SignOut()
        {
            var stateFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "StatePersister.json");
            File.Delete(stateFile);
            foreach (var entry in MemoryCache.Default)
                MemoryCache.Default.Remove(entry.Key);
        }

        public void Dispose()
        {
            Server.Stop();
        }
    }

    [CollectionDefinition(Name)]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
        public const string Name = "stand-in server";
    }
}
