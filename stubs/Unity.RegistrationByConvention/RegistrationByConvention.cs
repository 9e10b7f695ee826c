// Stand-in for Unity's RegistrationByConvention part, which Unity 5.11 no longer ships:
// RegisterTypes, WithMappings.FromMatchingInterface and WithName.Default, as OutlookBoostrap calls them.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Lifetime;

namespace Unity.RegistrationByConvention
{
    public static class WithMappings
    {
        /// <summary>The interfaces of the type named "I" + the type's name.</summary>
        public static IEnumerable<Type> FromMatchingInterface(Type implementationType)
        {
            return implementationType.GetInterfaces().Where(i => i.Name == "I" + implementationType.Name);
        }
    }

    public static class WithName
    {
        public static string Default(Type type)
        {
            return null;
        }
    }

    public static class UnityContainerRegistrationByConventionExtensions
    {
        /// <summary>Registers each type under each of its mapped interfaces, with the lifetime chosen for it.</summary>
        public static IUnityContainer RegisterTypes(this IUnityContainer container, IEnumerable<Type> types,
            Func<Type, IEnumerable<Type>> getFromTypes, Func<Type, string> getName, Func<Type, LifetimeManager> getLifetimeManager)
        {
            foreach (var type in types)
            {
                foreach (var from in getFromTypes(type))
                {
                    container.RegisterType(from, type, getName(type), (ITypeLifetimeManager)getLifetimeManager(type));
                }
            }
            return container;
        }
    }
}
