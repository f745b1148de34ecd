/*
 * Keeps a list of ComponentItem buttons, one per designer element, and shows the element of the
 * focused item in a viewer, resizing the hosting Grid row or column to fit it. The focused item is
 * held in the FocusedItem dependency property and is kept in step with each item's IsFocusedItem
 * flag in both directions: a shared descriptor subscription, attached in InitChildComponent and
 * detached on removal, feeds flag changes into FocusedItem, and the FocusedItem change callback
 * calls ShowFocusedItemElement to update the flags and the viewer. Clicks on an item or on the
 * list raise ComponentItemClicked with the item or null. The panel must sit directly in a Grid.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.ComponentModel;

namespace Calrerix.XAML.Designer.Controls
{
public partial class ComponentPanel : UserControl
{
	#region Events
		
	public event ComponentClickedEventHandler ComponentItemClicked;
	#endregion

	#region Fields

	/// <summary>
	/// Shared descriptor for IsFocusedItem; every item added gets OnComponentIsFocusedChanged
	/// through it in InitChildComponent.
	/// </summary>
	private static DependencyPropertyDescriptor _dpd = DependencyPropertyDescriptor.FromProperty(ComponentItem.IsFocusedItemProperty, typeof(ComponentItem));

	private static DependencyProperty FocusedItemProperty = DependencyProperty.Register("FocusedItem",
		typeof(ComponentItem), typeof(ComponentPanel), new PropertyMetadata(new PropertyChangedCallback(OnFocusedItemChanged)));

	public static readonly DependencyProperty DefaultOpenSizeProperty = DependencyProperty.Register("DefaultOpenSize",
		typeof(double), typeof(ComponentPanel), new PropertyMetadata(240.0));

	private Grid _parentGrid;

	#endregion

	#region Methods

	/// <summary>
	/// Before the panel is loaded the new FocusedItem is only stored; nothing is flagged or shown
	/// until a later change.
	/// </summary>
	public static void OnFocusedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		var sender = d as ComponentPanel;
		if (sender.IsLoaded)
		{
			sender.ShowFocusedItemElement(e.OldValue as ComponentItem);
		}
	}

	#endregion

	#region Properties

	public double DefaultOpenSize
	{
		get { return (double)GetValue(DefaultOpenSizeProperty); }
		set { SetValue(DefaultOpenSizeProperty, value); }
	}

	public ComponentItem FocusedItem
	{
		get { return (ComponentItem)GetValue(FocusedItemProperty); }
		set { SetValue(FocusedItemProperty, value); }
	}

	/// <summary>
	/// Casts each child, so every child of componentList is expected to be a ComponentItem; the
	/// same holds for the other walks below.
	/// </summary>
	public IEnumerable<ComponentItem> Items
	{
		get
		{
			foreach (ComponentItem item in componentList.Children)
			{
				yield return item;
			}
		}
	}

	public int ItemsCount
	{
		get
		{
			return componentList.Children.Count;
		}
	}

	/// <summary>
	/// Items selected in panel.
	/// </summary>
	public IEnumerable<ComponentItem> SelectedItems
	{
		get
		{
			foreach (ComponentItem item in componentList.Children)
			{
				if (item.IsSelected)
				{
					yield return item;
				}
			}
		}
	}

	/// <summary>
	/// Number of items selected in panel.
	/// </summary>
	public int SelectedItemsCount
	{
		get
		{
			int count = 0;
			foreach (ComponentItem item in componentList.Children)
			{
				if (item.IsSelected)
					count++;
			}
			return count;
		}
	}

	/// <summary>
	/// Caches the logical parent as a Grid on first use; ComponentPanel_Loaded overwrites the cache
	/// with the visual parent.
	/// </summary>
	private Grid ParentGrid
	{
		get
		{
			if (_parentGrid == null)
			{
				_parentGrid = Parent as Grid;
			}
			return _parentGrid;
		}
	}

	#endregion

	#region Constructors

	public ComponentPanel()
	{
		InitializeComponent();
	}

	#endregion

	#region Methods

	/// <summary>
	/// Scans from the end and compares each item's Element with the component by reference; returns
	/// -1 when none matches.
	/// </summary>
	public int GetComponentIndex(Calrerix.Controls.Design.IDesignerComponent component)
	{
		for (int i = componentList.Children.Count - 1; i >= 0; i--)
		{
			if ((componentList.Children[i] as ComponentItem).Element == component)
			{
				return i;
			}
		}

		return -1;
	}

	public int GetComponentIndex(ComponentItem item)
	{
		return componentList.Children.IndexOf(item);
	}

	public ComponentItem GetFirstComponent()
	{
		if (componentList.Children.Count <= 0)
			return null; 
		return componentList.Children[0] as ComponentItem;
	}

	public ComponentItem GetLastComponent()
	{
		int count = componentList.Children.Count;
		if (count <= 0)
			return null; 
		return componentList.Children[count - 1] as ComponentItem;
	}

	/// <summary>
	/// The index must lie between 0 and ItemsCount minus 1; the Children collection does the range
	/// handling.
	/// </summary>
	public ComponentItem GetComponent(int index)
	{
		return componentList.Children[index] as ComponentItem;
	}

	/// <summary>
	/// With select, every item is deselected first and the new one becomes FocusedItem after it is
	/// in the list, so once the panel is loaded ShowFocusedItemElement flags, selects and shows it.
	/// </summary>
	public ComponentItem AddComponent(FrameworkElement element, bool select)
	{
		var item = new ComponentItem(element);

		// Hooks the focus subscription and click handler and resets the element's layout values
		// before the item goes into the list.
		InitChildComponent(item);

		if (select)
		{
			SelectAll(false);
		}

		componentList.Children.Add(item);

		if (select)
		{
			this.FocusedItem = item;
		}

		return item;
	}

	public void InsertComponent(int index, FrameworkElement element)
	{
		// A negative index appends without selecting; any other index must be between 0 and the
		// current count.
		if (index < 0)
		{
			AddComponent(element, false);
		}
		else
		{
			var item = new ComponentItem(element);
			InitChildComponent(item);

			componentList.Children.Insert(index, item);
		}

		// With exactly one item and no FocusedItem yet, ShowFocusedItemElement hides the viewer
		// and sizes the grid from that first item's Height and Width.
		if (componentList.Children.Count == 1)
		{
			// Make first component shown
			ShowFocusedItemElement(null);
		}
	}

	public int RemoveComponent(Calrerix.Controls.Design.IDesignerComponent component)
	{
		for (int i = componentList.Children.Count - 1; i >= 0; i--)
		{
			ComponentItem item = componentList.Children[i] as ComponentItem;
			if (item.Element == component)
			{
				// Detached before removal so the removed item no longer drives FocusedItem.
				_dpd.RemoveValueChanged(item, OnComponentIsFocusedChanged);
				componentList.Children.RemoveAt(i);

				// Clearing FocusedItem runs the change callback, which, when loaded, unflags the
				// removed item, empties the viewer and resizes the grid.
				if (componentList.Children.Count == 0 || item == FocusedItem)
				{
					FocusedItem = null;
				}

				// Returns the index the removed item had.
				return i;
			}
		}

		return -1;
	}

	/// <summary>
	/// Only the subscriptions and the children are dropped; FocusedItem and the viewer content are
	/// not changed here.
	/// </summary>
	public void Clear()
	{
		foreach (ComponentItem item in componentList.Children)
		{
			_dpd.RemoveValueChanged(item, OnComponentIsFocusedChanged);
		}
		componentList.Children.Clear();
	}

	public void SelectAll(bool select)
	{
		foreach (ComponentItem item in componentList.Children)
		{
			item.IsSelected = select;
		}
	}

	/// <summary>
	/// Adds the matching item to the selection without deselecting others or touching focus;
	/// returns null when no item wraps the component.
	/// </summary>
	public ComponentItem SelectItem(Calrerix.Controls.Design.IDesignerComponent component)
	{
		for (int i = componentList.Children.Count -1; i >= 0; i--)
		{
			ComponentItem item = componentList.Children[i] as ComponentItem;
			if (item.Element == component)
			{
				item.IsSelected = true;
				return item;
			}
		}
		return null;
	}

	/// <summary>
	/// Raising the flag reaches OnComponentIsFocusedChanged through the descriptor, which makes
	/// this item FocusedItem.
	/// </summary>
	public ComponentItem SetFocusItem(Calrerix.Controls.Design.IDesignerComponent component)
	{
		for (int i = componentList.Children.Count -1; i >= 0; i--)
		{
			ComponentItem item = componentList.Children[i] as ComponentItem;
			if (item.Element == component)
			{
				item.IsFocusedItem = true;
				return item;
			}
		}
		return null;
	}

	private void InitChildComponent(ComponentItem item)
	{
		_dpd.AddValueChanged(item, OnComponentIsFocusedChanged);

		// Drops any local FlowDirection and Height on the element and sets a minimum height of
		// 240.
		item.Element.ClearValue(FrameworkElement.FlowDirectionProperty);
		item.Element.ClearValue(FrameworkElement.HeightProperty);
		item.Element.SetValue(FrameworkElement.MinHeightProperty, 240d);

		item.Click += ComponentItem_Click;
	}

	/// <summary>
	/// A raised flag makes the item FocusedItem; a cleared flag on the current FocusedItem sets
	/// FocusedItem to null.
	/// </summary>
	private void OnComponentIsFocusedChanged(object sender, EventArgs e)
	{
		ComponentItem item = sender as ComponentItem;
		if (item.IsFocusedItem)
		{
			this.FocusedItem = item;
		}
		else if (item == this.FocusedItem)
		{
			this.FocusedItem.IsFocusedItem = false;
			this.FocusedItem = null;
		}
	}

	/// <summary>
	/// Unflags the previous item, then either flags, selects and shows the focused element, sizing
	/// the grid once it loads, or empties the viewer and sizes the grid at once.
	/// </summary>
	private void ShowFocusedItemElement(ComponentItem oldItem)
	{
		if (oldItem != null)
		{
			oldItem.IsFocusedItem = false;
		}
		if (this.FocusedItem != null)
		{
			this.FocusedItem.IsFocusedItem = true;
			this.FocusedItem.IsSelected = true;
			controlViewer.Padding = new Thickness(10, 8, 8, 8);
			controlViewer.Content = this.FocusedItem.Element;
			if (this.FocusedItem.Element != null)
			{
				// Sizing waits for Loaded because ActualWidth and ActualHeight are only known
				// after layout.
				this.FocusedItem.Element.Loaded += componentElement_Loaded;
			}
		}
		else
		{
			// Hide
			controlViewer.Padding = new Thickness(0);
			controlViewer.Content = null;
			ExpandPanelForItemControl();
		}
	}

	private void ExpandPanelForItemControl()
	{
		ComponentItem item = FocusedItem;

		// Reads this panel's attached Grid.Row and Grid.Column; a nonzero row in column 0 counts
		// as horizontal, so the row height is sized, otherwise the column width is sized and the
		// viewer height set.
		int r = (int)GetValue(Grid.RowProperty);
		int c = (int)GetValue(Grid.ColumnProperty);
		bool isHorizontal = r != 0 && c == 0; 

		double width, height;
		double actualSize = 0;
		bool noFocused = false;
		// A focused element gives its actual size plus 18, so 300 by 200 becomes 318 by 218;
		// otherwise the first item's Width and Height plus 8 are used, or 0 for an empty list.
		if (item != null && item.Element != null)
		{
			height = item.Element.ActualHeight + 18;
			width = item.Element.ActualWidth + 18;
		}
		else
		{
			noFocused = true;
			if (componentList.Children.Count == 0)
			{
				height = 0;
				width = 0;
			}
			else
			{
				height = ((ComponentItem)componentList.Children[0]).Height + 8;
				width = ((ComponentItem)componentList.Children[0]).Width + 8;
			}

		}
		if (isHorizontal)
		{
			RowDefinition rd = ParentGrid.RowDefinitions[r];
			actualSize = rd.Height.Value;
			// With a focused element the row only ever grows; with nothing focused it is set
			// outright, which can shrink it.
			if (noFocused || actualSize < height)
			{
				rd.Height = new GridLength(height);
			}
		}
		else
		{
			ColumnDefinition cd = ParentGrid.ColumnDefinitions[c];
			actualSize = cd.Width.Value;
			if (noFocused || actualSize < width)
			{
				cd.Width = new GridLength(width);
			}
			controlViewer.Height = height;
		}
	}


	private void OnComponentItemClicked(ComponentItem item)
	{
		if (ComponentItemClicked != null)
		{
			ComponentItemClicked(this, new ComponentClickedEventArgs(item, Keyboard.Modifiers));
		}
	}

	#endregion

	#region Event Handlers

	/// <summary>
	/// A parent that is not a Grid throws; a null visual parent is allowed and leaves ParentGrid to
	/// fall back to the logical parent.
	/// </summary>
	private void ComponentPanel_Loaded(object sender, RoutedEventArgs e)
	{
		DependencyObject parent = VisualTreeHelper.GetParent(this);
		_parentGrid = parent as Grid;
		if (parent != null && _parentGrid == null)
		{
			throw new Exception("ComponentPanel can only be a child of a Grid or Grid-based element!");
		}
		// the items were initialised when AddComponent / InsertComponent added them
	}

	private void componentElement_Loaded(object sender, RoutedEventArgs e)
	{
		ExpandPanelForItemControl();
	}

	private void ComponentItem_Click(object sender, RoutedEventArgs e)
	{
		OnComponentItemClicked(sender as ComponentItem);
	}

	private void componentList_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
	{
		// Reports a click with a null item.
		OnComponentItemClicked(null);
	}

	#endregion
}
}
