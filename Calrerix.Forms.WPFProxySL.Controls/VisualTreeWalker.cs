using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Calrerix.Forms.Silverlight.Controls
{
    /// <summary>
    /// Searches the element tree: ancestors (visual parent, else logical parent, so elements that are not
    /// in a visual tree are followed too) and visual descendants.
    /// </summary>
    public static class VisualTreeWalker
    {
        /// <summary>
        /// The nearest ancestor of the given type; null if there is none (or the element is null).
        /// </summary>
        public static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            DependencyObject parent = GetParent(child);
            while (parent != null)
            {
                T found = parent as T;
                if (found != null)
                    return found;
                parent = GetParent(parent);
            }
            return null;
        }

        /// <summary>
        /// The form's pages container: the element itself if it is one, else its nearest such ancestor.
        /// </summary>
        public static NDFormPagesContainer FindFormContainer(DependencyObject element)
        {
            return element as NDFormPagesContainer ?? FindParent<NDFormPagesContainer>(element);
        }

        /// <summary>
        /// The first visual descendant of the given type (depth first); null if there is none.
        /// </summary>
        public static T FindType<T>(DependencyObject root) where T : DependencyObject
        {
            foreach (T found in GetChildren<T>(root))
                return found;
            return null;
        }

        /// <summary>
        /// All visual descendants of the given type, depth first.
        /// </summary>
        public static IEnumerable<T> GetChildren<T>(DependencyObject root) where T : DependencyObject
        {
            if (root == null || !(root is Visual || root is Visual3D))
                yield break;

            int count = VisualTreeHelper.GetChildrenCount(root);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(root, i);
                T found = child as T;
                if (found != null)
                    yield return found;
                foreach (T descendant in GetChildren<T>(child))
                    yield return descendant;
            }
        }

        private static DependencyObject GetParent(DependencyObject element)
        {
            if (element == null)
                return null;

            DependencyObject parent = null;
            if (element is Visual || element is Visual3D)
                parent = VisualTreeHelper.GetParent(element);
            return parent ?? LogicalTreeHelper.GetParent(element);
        }
    }
}
