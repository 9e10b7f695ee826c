using System;
using System.IO;
using System.Runtime.CompilerServices;

// The tests share the state file and the stand-in server: one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace TelroVo.Kleos.Outlook.Tests
{
    /// <summary>
    /// Points the ApplicationData folder (Mono: XDG_CONFIG_HOME) at a temporary folder before any test runs,
    /// so the state file of the tests never touches the user's own.
    /// </summary>
    internal static class TestEnvironment
    {
        public static string ApplicationData { get; private set; }

        [ModuleInitializer]
        internal static void Initialize()
        {
            ApplicationData = Path.Combine(Path.GetTempPath(), "kleos-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(ApplicationData);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ApplicationData);
        }
    }
}
