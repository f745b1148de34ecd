/*
 * Generic event data and handler that carry one item of any type to subscribers.
 */
using System;

namespace Calrerix.XAML.Designer.Controls
{
	public delegate void ItemEventHandler<T>(object sender, ItemEventArgs<T> e);

	public class ItemEventArgs<T> : EventArgs
	{
		public readonly T Item;

		public ItemEventArgs(T item)
		{
			Item = item;
		}
	}
}
