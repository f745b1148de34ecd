/*
 * Walks the WPF element trees: up from an element to the nearest element of a type, or down to
 * the first descendant of a type (e.g. the ScrollViewer inside a TreeView's template).
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Calrerix.Studio.Core
{
    public static class UIHelper
    {
        /// <summary>
        /// Finds the nearest element of type T that holds the given element, the element itself
        /// included. Visuals are walked through the visual tree, other elements (e.g. a Run in a
        /// TextBlock) through the logical tree.
        /// </summary>
        /// <returns>The element found, or null.</returns>
        public static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            DependencyObject current = child;
            while (current != null)
            {
                var found = current as T;
                if (found != null)
                    return found;

                current = (current is Visual || current is Visual3D)
                    ? VisualTreeHelper.GetParent(current)
                    : LogicalTreeHelper.GetParent(current);
            }

            return null;
        }

        /// <summary>
        /// Finds the first descendant of type T in the visual tree of an element, depth first.
        /// </summary>
        /// <returns>The element found, or null.</returns>
        public static T FindType<T>(DependencyObject parent) where T : DependencyObject
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                var found = child as T ?? FindType<T>(child);
                if (found != null)
                    return found;
            }

            return null;
        }
    }
}
