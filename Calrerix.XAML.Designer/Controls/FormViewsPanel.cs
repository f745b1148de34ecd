/*
 * A list box of form views, one FormViewItem per page container or project item. It raises
 * ItemActivated when selection lands on a single item, selects a neighbour when an item is
 * removed, and forwards the CustomCommand routed command, with the name held in CustomCommand, to
 * a designer control.
 */
using System.Linq;
using Calrerix.XAML.Designer.Data;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using Calrerix.Forms.Silverlight.Controls;
using Calrerix.Studio.Core.Designers;
using Calrerix.XAML.Designer.Editors;
using Calrerix.Studio.Core.Project;

namespace Calrerix.XAML.Designer.Controls
{
public class FormViewsPanel : ListBox
{
	static FormViewsPanel()
	{
		// Points the default style key at this type so a theme style for FormViewsPanel applies
		// instead of the ListBox one.
		DefaultStyleKeyProperty.OverrideMetadata(typeof(FormViewsPanel),
			new FrameworkPropertyMetadata(typeof(FormViewsPanel)));
	}

	public event ItemEventHandler<FormViewItem> ItemActivated;

	public MultiCanvasDesignerControl CustomCommandTarget { get; set; }
	public string CustomCommand{ get; set;}

	public FormViewItem AddItem(string itemName, FormViewItemData data, bool allowClose, bool select = false)
	{
		var item = new FormViewItem(itemName, data, allowClose);
		Items.Add(item);

		if (select)
		{
			SelectedItem = item;
		}

		return item;
	}

	public void ClearItems()
	{
		Items.Clear();
	}

	public FormViewItem FindItem(string viewName)
	{
		// Also accepts the name without a leading "view": "viewMain" matches an item named
		// "viewMain" or "Main".
		string altName = viewName.StartsWith("view") ? viewName.Substring(4) : viewName;
		return Items.OfType<FormViewItem>().FirstOrDefault(o => o.Name == viewName || o.Name == altName);
	}

	public FormViewItem FindItem(NDFormPagesContainer pagesContainer)
	{
		return Items.OfType<FormViewItem>().FirstOrDefault(o => o.Data.Container == pagesContainer);
	}

	public FormViewItem FindItem(ProjectItemBase projectItem)
	{
		return Items.OfType<FormViewItem>().FirstOrDefault(o => o.Data.ProjectItem == projectItem);
	}

	/// <summary>
	/// Find item connected to given container and remove it.
	/// </summary>
	/// <param name="pageContainer">Target page container.</param>
	public void RemoveItem(NDFormPagesContainer pageContainer)
	{
		FormViewItem item = Items.OfType<FormViewItem>().FirstOrDefault(vi => vi.Data.Container == pageContainer);
		if (item != null)
		{
			RemoveItem(item);
		}
	}

	public void RemoveItem(FormViewItem item)
	{
		// The old index is kept so the item that slides into it gets selected: removing index 2 of
		// 3 leaves 2 items and selects index 1, and removing the only item or an item not in the
		// list sets -1, clearing the selection.
		int itemIndex = Items.IndexOf(item);
		Items.Remove(item);
		// Select next item, or previous one if item was last
		if (itemIndex >= Items.Count)
		{
			itemIndex--; // Item was last. Set to previous.
		}

		SelectedIndex = itemIndex;
	}

	public FormViewsPanel() : base()
	{
		CommandBindings.Add(new CommandBinding(DesignCommands.CustomCommand, OnCustomCommandExecuted));
	}

	private void OnCustomCommandExecuted(object sender, ExecutedRoutedEventArgs e)
	{
		// The command parameter is cast to string and passed as the second argument; without a
		// target nothing happens.
		if (CustomCommandTarget != null)
			CustomCommandTarget.OnCustomCommand(CustomCommand, (string)e.Parameter, null);	
	}

	protected virtual void OnItemActivated(FormViewItem item)
	{
		if (ItemActivated != null)
		{
			ItemActivated(this, new ItemEventArgs<FormViewItem>(item));
		}
	}

	protected override void OnSelectionChanged(SelectionChangedEventArgs e)
	{
		base.OnSelectionChanged(e);
		// Only a single added item counts as activation; a selection cleared to nothing raises no
		// event.
		if (e.AddedItems.Count == 1)
		{
			OnItemActivated(e.AddedItems[0] as FormViewItem);
		}
	}

	protected override DependencyObject GetContainerForItemOverride()
	{
		// Every generated container gets a black foreground whatever the theme.
		return new ListBoxItem()
		{
			Foreground = Brushes.Black
		};
	}

	protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
	{
		base.OnPropertyChanged(e);
	}
}
}
