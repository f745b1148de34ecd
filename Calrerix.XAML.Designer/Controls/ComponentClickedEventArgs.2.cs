/*
 * Carries the clicked ComponentItem and the keyboard modifiers held at click time to
 * ComponentItemClicked handlers; ComponentPanel passes a null item for list clicks.
 */
using System;
using System.Windows.Input;

namespace Calrerix.XAML.Designer.Controls
{
	public delegate void ComponentClickedEventHandler(object sender, ComponentClickedEventArgs e);

	public class ComponentClickedEventArgs : EventArgs
	{
		public readonly ComponentItem Item;
		public readonly ModifierKeys ModifierKeys;

		public ComponentClickedEventArgs(ComponentItem item, ModifierKeys modifierKeys)
		{
			Item = item;
			ModifierKeys = modifierKeys;
		}
	}
}
