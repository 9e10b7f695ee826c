/*
 * Attaches a shell view model and shared WPF resources to a user control once it loads. Initialize
 * subscribes to Loaded, where the application resolves the shell view model as DataContext and
 * MergeDictionaries pulls compiled resource dictionaries out of every *View.dll in the base
 * directory. Those dictionaries are found by opening each assembly's .resources streams, keeping
 * BAML entries whose keys name templates, styles or themes, and rebuilding each into a
 * ResourceDictionary.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Baml2006;
using System.Windows.Controls;
using System.Xaml;

using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastractures.WPF
{
    public static class ResourcesMerger
    {

        public static void Initialize(this UserControl shell, IAddinApplication application, ISettingsService settingsService
            ,IWindowService windowService=null,bool newInspector = false, MailItemInfo mailItem = null, bool isAddInEnabled = true)
        {
            // The handler runs on every Loaded event, so a control loaded again resolves another
            // view model and merges the dictionaries again.
            shell.Loaded += (object o, RoutedEventArgs e) =>
            {
                // Culture is read from application.CultureInfo when the control loads, not when
                // Initialize is called.
                shell.DataContext = application.GetAndTrackShellViewModel(application.CultureInfo, settingsService,windowService , newInspector, mailItem, isAddInEnabled);
                MergeDictionaries(shell.Resources);
            };
        }
        private static List<Stream> GetBamlStreams(AssemblyName skinAssemblyName)
        {
            List<Stream> bamlStreams = new List<Stream>();
            Assembly skinAssembly = Assembly.Load(skinAssemblyName);
            string[] resourcenames = skinAssembly.GetManifestResourceNames();
            foreach (string resourcename in resourcenames)
            {
                ManifestResourceInfo resourceInfo = skinAssembly.GetManifestResourceInfo(resourcename);
                if (resourceInfo.ResourceLocation ==
                     ResourceLocation.ContainedInAnotherAssembly) continue;
                Stream manifestStream = skinAssembly.GetManifestResourceStream(resourcename);
                // Every manifest resource is read as a .resources file; ResourceReader throws on
                // one in any other format.
                using (ResourceReader resourceReader =
                       new ResourceReader(manifestStream))
                {
                    foreach (DictionaryEntry entry in resourceReader)
                    {
                        if (IsRelevantResource(entry))
                        {
                            bamlStreams.Add(entry.Value as Stream);
                        }
                    }
                }
            }
            return bamlStreams;
        }

        private static bool IsRelevantResource(DictionaryEntry entry)
        {
            // Matches keys containing, for example, themes/; the test is case-sensitive.
            return (entry.Key != null && entry.Key.ToString().Contains("template") || entry.Key.ToString().Contains("style") || entry.Key.ToString().Contains("themes"));
        }

        private static T LoadBaml<T>(Stream stream)
        {
            using (Baml2006Reader baml2006Reader = new Baml2006Reader(stream))
            {
                using (XamlObjectWriter xamlObjectWriter = new XamlObjectWriter(baml2006Reader.SchemaContext))
                {
                    // Copies every BAML node into the object writer, which builds the object tree;
                    // Result is its root, and the cast throws if that root is not a T.
                    while (baml2006Reader.Read())
                        xamlObjectWriter.WriteNode(baml2006Reader);
                    return (T)xamlObjectWriter.Result;
                }
            }
        }

        public static void MergeDictionaries(ResourceDictionary targetDictionary)
        {

            // Only the base directory is searched, for files whose names end in View.dll.
            var viewAssemblies = Directory.GetFiles(
                      System.AppDomain.CurrentDomain.BaseDirectory, "*View.dll")
                     .Select(f => Assembly.LoadFile(f));
            foreach (var viewAssembly in viewAssemblies.ToArray())
                foreach (var bamlStream in GetBamlStreams(viewAssembly.GetName()))
                    targetDictionary.MergedDictionaries.Add(LoadBaml<ResourceDictionary>(bamlStream));
        }
    }
}
