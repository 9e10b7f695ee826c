using System.Linq;
using System.Windows;

namespace TelroVo.Kleos.Outlook.View.Helpers
{
    /// <summary>
    /// Lookups in a tree of WPF elements.
    /// </summary>
    public static class DependencyObjectExtensions
    {
        /// <summary>
        /// First descendant of type T, depth first, or null. It walks the logical tree, which is
        /// filled as soon as the XAML is read, before any layout or template (e.g. an icon loaded
        /// by XamlReader).
        /// </summary>
        public static T FindChild<T>(this DependencyObject parent) where T : DependencyObject
        {
            foreach (var child in LogicalTreeHelper.GetChildren(parent).OfType<DependencyObject>())
            {
                var found = child as T ?? child.FindChild<T>();
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
