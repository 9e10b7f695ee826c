/*
 * Chooses Unity lifetime managers by the type being registered, for use as the lifetime selector
 * in convention-based registration.
 */
using System;

using Serilog;

using Unity.Lifetime;

namespace TelroVo.Kleos.Outlook.Infrastractures.WPF
{
    public static class OutlookAddInApplicationLifeTimeManager
    {
        /// <summary>
        /// Implementations of T get one instance per registration; all others get one per
        /// container, so each child container builds its own.
        /// </summary>
        public static LifetimeManager ContainerControlledBasedOnType<T>(Type type)
        {
            if (typeof(T).IsAssignableFrom(type))
            {
                return new ContainerControlledLifetimeManager();
            }
            else
                return new HierarchicalLifetimeManager();
        }

        /// <summary>
        /// The three container-controlled checks run before the transient one, so a class
        /// implementing both IViewModel and IStatePersister, as wired in OutlookBoostrap, gets one
        /// instance. A new manager is returned on each call because every registration holds its
        /// own.
        /// </summary>
        public static LifetimeManager LifetimeControlledBasedOnType<ContainerControlled, ContainerControlled1, Transient, ContainerControlled2>(Type currentType)
        {
            if (typeof(ContainerControlled).IsAssignableFrom(currentType)
                || typeof(ContainerControlled1).IsAssignableFrom(currentType) ||
                typeof(ContainerControlled2).IsAssignableFrom(currentType))
            {
                Log.Verbose($"created ContainerControlledLifetimeManager for {currentType})");
                return new ContainerControlledLifetimeManager();
            }
            else if (typeof(Transient).IsAssignableFrom(currentType))
            {
                Log.Verbose($"created TransientLifetimeManager for {currentType})");
                return new TransientLifetimeManager();
            }
            else
            {
                Log.Verbose($"created HierarchicalLifetimeManager for {currentType})");
                return new HierarchicalLifetimeManager();
            }
        }
    }
}
