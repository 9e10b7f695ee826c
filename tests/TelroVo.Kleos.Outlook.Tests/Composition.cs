/*
 * Builds a new Unity container on each call. It registers the types found by convention in the
 * add-in's assemblies against their matching interfaces, and
 * OutlookAddInApplicationLifeTimeManager picks each lifetime based on the four interfaces given.
 * Every test that calls Build gets its own instances.
 */
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.WPF;
using TelroVo.Kleos.Outlook.Infrastructures;
using Unity;
using Unity.RegistrationByConvention;

namespace TelroVo.Kleos.Outlook.Tests
{
    /// <summary>The container as OutlookBoostrap.BootStrapApplication composes it, for the tests that start below the shell.</summary>
    internal static class Composition
    {
        public static IUnityContainer Build()
        {
            var types = Assemblies.FromConvention(out _, "TelroVo.Kleos.Outlook", skipOnError: true);
            var container = new UnityContainer();
            container.RegisterTypes(types, WithMappings.FromMatchingInterface, WithName.Default,
                OutlookAddInApplicationLifeTimeManager.LifetimeControlledBasedOnType<IEnviromentViewModel, IStatePersister, IViewModel, IRestUriEnvironment>);
            return container;
        }
    }
}
