using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace TelroVo.Kleos.Outlook.Infrastractures.WPF.Helpers
{
    /// <summary>
    /// Provides extension methods for working with LINQ expressions and reflection.
    /// </summary>
    public static class ExpressionExtensions
    {
        /// <summary>
        /// Retrieves a property of a type, matching the property name case-insensitively, including interfaces and their hierarchy.
        /// </summary>
        /// <param name="type">The type to search for the property.</param>
        /// <param name="propertyName">The name of the property to retrieve.</param>
        /// <returns>The <see cref="PropertyInfo"/> object if the property is found; otherwise, null.</returns>
        public static PropertyInfo GetPropertyCaseInsensitive(this Type type, string propertyName)
        {
            // Includes all interfaces in the search
            var allTypes = new List<Type> { type };
            if (type.IsInterface)
            {
                // Interface types do not expose members of inherited interfaces through
                // GetProperty, so the base interfaces are searched explicitly; class types find
                // inherited public properties on their own.
                allTypes.AddRange(type.GetInterfaces());
            }

            // Search the property in all found types
            var flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;

            // Order matters: the type itself is checked first, so its own property wins.
            // GetProperty throws AmbiguousMatchException when names differ only by case, e.g. "Id"
            // and "ID".
            return allTypes
                .Select(interfaceType => interfaceType.GetProperty(propertyName, flags))
                .FirstOrDefault(property => property != null);
        }
    }
}
