using System;
using System.Collections.Generic;

namespace TelroVo.Kleos.Outlook.ViewModel.Helpers
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Every item and, after each, its descendants (depth first, in tree order).
        /// </summary>
        public static IEnumerable<T> Traverse<T>(this IEnumerable<T> items, Func<T, IEnumerable<T>> childrenOf)
        {
            foreach (var item in items)
            {
                yield return item;
                foreach (var descendant in childrenOf(item).Traverse(childrenOf))
                    yield return descendant;
            }
        }
    }
}
