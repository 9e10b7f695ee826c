/*
 * Finds the public concrete classes to register in the container by loading assemblies from disk
 * and reading their types. FromFolder takes every DLL in the components subfolder of the
 * application base directory, plus an optional named subfolder of it. FromConvention takes DLLs in
 * the base directory whose names start with one of several '|'-separated prefixes. Both load the
 * assemblies at once but return a lazy sequence, so reading types, and any
 * ReflectionTypeLoadException, happens only when the caller enumerates it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;

namespace TelroVo.Kleos.Outlook.Infrastractures.WPF
{
    public static class Assemblies
    {
        public static IEnumerable<Type> FromFolder(string folder, out IReadOnlyCollection<Assembly> assemblies, bool skipOnError = true)
        {
            // Throws DirectoryNotFoundException if the components folder is absent; the extra
            // folder, by contrast, is checked for existence first.
            assemblies = new ReadOnlyCollection<Assembly>(Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "components"), "*.dll").Select(f => Assembly.LoadFile(f)).ToArray());
             if (!string.IsNullOrEmpty(folder))
            {
                var additionalPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "components", folder);
                if (Directory.Exists(additionalPath))
                {
                   // Assemblies from the extra folder come after those of the components folder.
                   var union = assemblies.Union(Directory.GetFiles(additionalPath, "*.dll")
                                                                      .Select(f => Assembly.LoadFile(f)));
                   assemblies = new ReadOnlyCollection<Assembly>(union.ToArray());
                }
            }
            return assemblies
                .SelectMany(a =>
                {
                    IEnumerable<TypeInfo> typeInfos;
                    try
                    {
                        // ToArray forces every type to load here, inside the try, so a load
                        // failure is caught now and not later during filtering.
                        typeInfos = a.DefinedTypes.ToArray();
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        if (!skipOnError)
                            throw;

                        // With skipOnError, types that failed to load are null in e.Types and are
                        // dropped, while the ones that loaded are kept.
                        typeInfos = e.Types.Where(t => t != null).Select(t => t.GetTypeInfo());
                    }

                    return typeInfos
                            .Where(ti => ti.IsClass && !ti.IsAbstract && !ti.IsValueType && ti.IsVisible)
                            .Select(ti => ti.AsType());
                });
        }

        public static IEnumerable<Type> FromConvention(out IReadOnlyCollection<Assembly> assemblies, string convention, bool skipOnError = true)
        {
            assemblies = new ReadOnlyCollection<Assembly>(LoadAssemblies(convention));

            return assemblies
                .SelectMany(a =>
                {
                    IEnumerable<TypeInfo> typeInfos;
                    try
                    {
                        typeInfos = a.DefinedTypes.ToArray();
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        if (!skipOnError)
                            throw;

                        typeInfos = e.Types.Where(t => t != null).Select(t => t.GetTypeInfo());
                    }

                    return typeInfos
                            .Where(ti => ti.IsClass && !ti.IsAbstract && !ti.IsValueType && ti.IsVisible)
                            .Where(ti => !skipOnError || Loads(ti))
                            .Select(ti => ti.AsType());
                });
        }

        /// <summary>
        /// False for a type listed by its assembly that cannot be loaded in full, e.g. one with a
        /// field of a type from an assembly missing on this runtime (Mono has no PresentationCore).
        /// </summary>
        private static bool Loads(TypeInfo typeInfo)
        {
            try
            {
                // Asking for its interfaces loads the type in full.
                typeof(IDisposable).IsAssignableFrom(typeInfo);
                return true;
            }
            catch (TypeLoadException e)
            {
                // The type is logged and dropped from the result.
                Serilog.Log.Warning(e, "Type {type} skipped", typeInfo.FullName);
                return false;
            }
        }

        private static List<Assembly> LoadAssemblies(string searchPattern)
        {
            List<Assembly> assemblies = new List<Assembly>();
            // Example: "A|B" gives the patterns A and B, searched as A*.dll and B*.dll; empty
            // segments such as in "A||B" are skipped.
            string[] patterns = searchPattern.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var pattern in patterns)
            {
                // Only the base directory itself is searched, not its subfolders.
                assemblies.AddRange(Directory.GetFiles(
                        Path.Combine(AppDomain.CurrentDomain.BaseDirectory + ""), pattern + "*.dll")
                        .Select(f => Assembly.LoadFile(f))
                   );
            }
            return assemblies;
        }
    }
}
