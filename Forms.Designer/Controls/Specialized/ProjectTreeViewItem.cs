using System.Windows;
using Calrerix.Studio.Core.Controls;

namespace Calrerix.Studio.Controls.Specialized
{
	/// <summary>
	/// Container of the project tree's items (ExtendedTreeView.ItemContainerType of ProjectTreeControl.theTree):
	/// carries the rename mode the item template switches on, and whether the tree's pane is active.
	/// </summary>
	public class ProjectTreeViewItem : ExtendedTreeViewItem
	{
		public static readonly DependencyProperty IsRenameModeProperty = DependencyProperty.Register(
				"IsRenameMode", typeof(bool), typeof(ProjectTreeViewItem), new PropertyMetadata(false));

		public static readonly DependencyProperty IsParentTreeViewFocusedProperty = DependencyProperty.Register(
				"IsParentTreeViewFocused", typeof(bool), typeof(ProjectTreeViewItem), new PropertyMetadata(false));

		/// <summary>
		/// Gets or sets whether the item shows its name in an edit box.
		/// </summary>
		public bool IsRenameMode
		{
			get { return (bool)GetValue(IsRenameModeProperty); }
			set { SetValue(IsRenameModeProperty, value); }
		}

		/// <summary>
		/// Gets or sets whether the pane holding the tree is the active one.
		/// </summary>
		public bool IsParentTreeViewFocused
		{
			get { return (bool)GetValue(IsParentTreeViewFocusedProperty); }
			set { SetValue(IsParentTreeViewFocusedProperty, value); }
		}

		/// <summary>
		/// Child items get the same kind of container.
		/// </summary>
		protected override DependencyObject GetContainerForItemOverride()
		{
			return new ProjectTreeViewItem() { DragItemElementName = this.DragItemElementName };
		}
	}
}
