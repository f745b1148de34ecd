/*
 * A list box with DeselectAll, which clears SelectedItems, and FindItemContainer, which looks up
 * an item's generated container.
 */
using System.Windows;
using System.Windows.Controls;

namespace Calrerix.Studio.Core.Controls
{
    public class TreeListBox : ListBox
    {
        public event RoutedEventHandler ItemActivated;

        public TreeListBox()
            : base()
        {
        }

        public void DeselectAll()
        {
            SelectedItems.Clear();
        }

        public DependencyObject FindItemContainer(object item)
        {
            // Returns null when the item has no generated container.
            return this.ItemContainerGenerator?.ContainerFromItem(item);
        }
    }
}
