using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Calrerix.Studio.Toolbox
{
	/// <summary>
	/// Represents a Listbox that starts a drag and drop operation
	/// with the data of the pressed element.
	/// </summary>
	class ToolboxListBox : ListBox
	{
		public ToolboxListBox()
		{
		}
		//--------------------------

		/// <summary>
		/// Retrieves an item part from the originally clicked item and returns the variable as
		/// a container (item).  If the item doesn't exist Null is returned.
		/// </summary>
		private FrameworkElement GetContainerFromItemPart(FrameworkElement element)
		{
			while (element != null)
			{
				if (element is ListBoxItem)
				{
					return element;
				}
				else if (element is ItemsControl)
				{
					return null;
				}

				element = VisualTreeHelper.GetParent(element) as FrameworkElement;
			}

			return element;
		}
		//--------------------------

		private object GetDataFromContainer(DependencyObject container)
		{
			return ItemContainerGenerator.ItemFromContainer(container);
		}
		//--------------------------

		protected override void OnPreviewMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
		{
			base.OnPreviewMouseLeftButtonDown(e);
			object data = (e.OriginalSource as FrameworkElement)?.DataContext;
			if (data != null)
				DragDrop.DoDragDrop(this, data, DragDropEffects.Copy | DragDropEffects.Scroll);
		}
    }
}
