/*
 * A WPF tree view over ISelectableTreeNode items that adds multi-selection and drag-and-drop copy
 * or move of nodes within the tree. Item containers are built from ItemContainerType. When
 * AllowDrag is on and a container is an ExtendedTreeViewItem, its named drag element gets mouse
 * and drag handlers once its template is applied. Moving the mouse far enough starts DoDragDrop
 * with the selected nodes. DragOver picks a drop place, shows it with a DragAdorner and asks
 * ValidateDragTarget. Drop then copies or moves the nodes through the branch API after
 * ValidateDrop agrees, while a DispatcherTimer scrolls when the pointer is near the top or bottom
 * edge.
 */
using Calrerix.Studio.Core.Designers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;

namespace Calrerix.Studio.Core.Controls
{
	public class ExtendedTreeView : TreeView
	{
		//Declare
		private static readonly double _DragInterval = 10;
		/// <summary>
		/// Auto-scroll tuning: the timer ticks every _DragInterval (10) ms and each tick scrolls
		/// velocity × 10 units. Velocity then grows by 0.0005 × 10 = 0.005, starting at 0.05 and
		/// capped at 2. The first tick moves 0.5 units and the fastest ticks move 20.
		/// </summary>
		private static readonly double _DragAcceleration = 0.0005;
		private static readonly double _DragMaxVelocity = 2;
		private static readonly double _DragStartVelocity = 0.05;
		/// <summary>
		/// A pointer within this distance of the top or bottom edge, in tree coordinates, starts
		/// auto-scrolling.
		/// </summary>
		private static double _DragMargin = 40;

		// For drag
		private static PropertyInfo _piSelectedContainer = typeof(TreeView).GetProperty("SelectedContainer", BindingFlags.Instance | BindingFlags.NonPublic);
		/// <summary>
		/// Toggling this attaches or detaches only the tree-level drag handlers. Item-level
		/// handlers are wired when a container is created, so containers created while this is
		/// false never get them.
		/// </summary>
		public static readonly DependencyProperty AllowDragProperty = DependencyProperty.Register("AllowDrag", typeof(bool), typeof(ExtendedTreeView), new PropertyMetadata(false, OnAllowDragChanged));
		public static DependencyProperty IsMultiselectEnabledProperty = DependencyProperty.Register("IsMultiselectEnabled", typeof(bool), typeof(ExtendedTreeView), new PropertyMetadata(false));
		/// <summary>
		/// Must be TreeViewItem or a subclass, because GetContainerForItemOverride casts the
		/// created instance to TreeViewItem.
		/// </summary>
		public static DependencyProperty ItemContainerTypeProperty = DependencyProperty.Register("ItemContainerType", typeof(Type), typeof(ExtendedTreeView), new PropertyMetadata(typeof(TreeViewItem), OnItemContainerTypePropertyChanged));

		// Delegates
		public event ValidateDragEventHandler ValidateDragTarget;
		public event ValidateDropEventHandler ValidateDrop;

		// Timer for scroll
		private DispatcherTimer _dragScrollTimer;
		/// <summary>
		/// Reset to _DragStartVelocity whenever a new scroll timer is created, and raised on every
		/// DragScroll call.
		/// </summary>
		private double _dragVelocity;
		/// <summary>
		/// The last pointer position seen by PreviewDragOver; the timer tick reads it instead of
		/// querying the mouse.
		/// </summary>
		private Point _dragMousePos;

		// Mouse pt at drag start
		private Point _ptDragStart;

		// Last selected items
		private ISelectableTreeNode _lastSelected;

		// Dragging element
		private FrameworkElement _dragElement;
		/// <summary>
		/// Created on an item's DragEnter. Its Place, set during DragOver, is what Drop later reads
		/// to choose where nodes go.
		/// </summary>
		private DragAdorner _dragAdorner;

		/// <summary>
		/// Holds the multi-selection, kept separately from the single TreeView selection.
		/// </summary>
		private SelectedTreeItemsCollection _selectedItems;

		public ExtendedTreeView()
		{
			_selectedItems = new SelectedTreeItemsCollection(this);
		}

		/// <summary>
		/// Subscribes or unsubscribes the tree-level drag events to match the new value.
		/// </summary>
		private static void OnAllowDragChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as ExtendedTreeView).SetupAllowDrag((bool) e.NewValue);
		}

		public bool AllowDrag
		{
			get { return (bool) GetValue(AllowDragProperty); }
			set { SetValue(AllowDragProperty, value); }
		}

		public bool IsMultiselectEnabled
		{
			get { return (bool) GetValue(IsMultiselectEnabledProperty); }
			set { SetValue(IsMultiselectEnabledProperty, value); }
		}

		/// <summary>
		/// Rejects null or non-TreeViewItem types with an ArgumentException.
		/// </summary>
		private static void OnItemContainerTypePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			Type type = e.NewValue as Type;
			if (type == null || !typeof(TreeViewItem).IsAssignableFrom(type))
			{
				throw new ArgumentException("ItemContainerType cannot be null and must be of type or a subclass of TreeViewItem!");
			}
		}

		public Type ItemContainerType
		{
			get { return (Type)GetValue(ItemContainerTypeProperty); }
			set { SetValue(ItemContainerTypeProperty, value); }
		}
		
		/// <summary>
		/// Reads TreeView's non-public SelectedContainer property by reflection and returns null
		/// when no container is selected.
		/// </summary>
		public TreeViewItem SelectedContainer
		{
			get { return _piSelectedContainer.GetValue(this, null) as TreeViewItem; }
		}

		/// <summary>
		/// Moves the adorner onto the entered element, removing any previous one. The effect is
		/// left at None here because DragOver decides it.
		/// </summary>
		private void TreeViewItem_DragEnter(object sender, DragEventArgs e)
		{
			FrameworkElement element = sender as FrameworkElement;
			if (element != null)
			{
				CreateDragAdorner(element);
			}
			e.Effects = DragDropEffects.None;
			e.Handled = true;
		}

		/// <summary>
		/// Hides the drop marker but keeps the adorner, which the next DragEnter replaces.
		/// </summary>
		private void TreeViewItem_DragLeave(object sender, DragEventArgs e)
		{
			_dragAdorner.Place = DragAdornerPlace.None;
			e.Effects = DragDropEffects.None;
			e.Handled = true;
		}
		
		/// <summary>
		/// Modifier mapping: Ctrl alone gives Copy, but only if Copy is allowed. Shift with any
		/// other keys gives Move, and no keys gives Move if Move is allowed. Anything else gives
		/// None.
		/// </summary>
		private void TreeViewItem_DragOver(object sender, DragEventArgs e)
		{
			bool isControlKey = e.KeyStates.HasFlag(DragDropKeyStates.ControlKey);
			bool isShiftKey = e.KeyStates.HasFlag(DragDropKeyStates.ShiftKey);
			bool isAltKey = e.KeyStates.HasFlag(DragDropKeyStates.AltKey);

			if (isControlKey && !isAltKey && !isShiftKey && e.AllowedEffects.HasFlag(DragDropEffects.Copy))
			{
				e.Effects = DragDropEffects.Copy;
			}
			else if (isShiftKey || ((!isControlKey && !isAltKey && !isShiftKey) && e.AllowedEffects.HasFlag(DragDropEffects.Move)))
			{
				e.Effects = DragDropEffects.Move;
			}
			else
			{
				e.Effects = DragDropEffects.None;
			}

			DragAdornerPlace place = DragAdornerPlace.None;
			if (e.Effects != DragDropEffects.None)
			{
				// Cheking drop place
				FrameworkElement element = sender as FrameworkElement;
				ISelectableTreeNode node = element.DataContext as ISelectableTreeNode;
				Point mousePos = e.GetPosition(element);
				// Branches get three zones so a node can be dropped inside them. With a height of
				// 20, the slice is 5: Y < 5 is Above, Y > 15 is Under, and the rest is Over.
				// Leaves are split in half into Above and Under only.
				if (node is ISelectableTreeBranch)
				{
					double sliceHeight = element.RenderSize.Height / 4;
					if (mousePos.Y < sliceHeight)
					{
						place = DragAdornerPlace.Above;
					}
					else if (mousePos.Y > 3 * sliceHeight)
					{
						place = DragAdornerPlace.Under;
					}
					else
					{
						place = DragAdornerPlace.Over;
					}
				}
				else
				{
					double sliceHeight = element.RenderSize.Height / 2;
					if (mousePos.Y < sliceHeight)
					{
						place = DragAdornerPlace.Above;
					}
					else
					{
						place = DragAdornerPlace.Under;
					}
				}

				// Raising event
				ValidateDragEventArgs vArgs = new ValidateDragEventArgs(element, place, e);
				if (ValidateDragTarget != null)
				{
					ValidateDragTarget(this, vArgs);
				}
				// The final effect is whatever the args hold after all ValidateDragTarget handlers
				// have run.
				e.Effects = vArgs.Effects;
			}

			// When the effect ends up None, the adorner keeps whatever place it showed before.
			if (e.Effects != DragDropEffects.None)
			{
				_dragAdorner.Place = place;
			}
			e.Handled = true;
		}

		/// <summary>
		/// Start point in tree coordinates, compared against in PreviewMouseMove.
		/// </summary>
		private void TreeViewItem_PreviewMouseLeftButtonDown(object sender, MouseEventArgs e)
		{
			_ptDragStart = e.GetPosition(this);
		}

		/// <summary>
		/// A drag starts only while the left button is down, AllowDrag is set, the item under the
		/// pointer is selected, and the pointer has moved past the system minimum drag distance
		/// from the press point. The data is the selected nodes as an ISelectableTreeNode[], the
		/// type Drop reads back. DoDragDrop blocks until the drag ends, so the adorner and scroll
		/// timer are cleaned up afterwards.
		/// </summary>
		private void TreeViewItem_PreviewMouseMove(object sender, MouseEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed && AllowDrag)
			{
				TreeViewItem item = FindTreeItemParent(sender as UIElement);
				ISelectableTreeNode node = item.DataContext as ISelectableTreeNode;
				if (item.IsSelected || (node != null && node.IsSelected))
				{
					Point mouse = e.GetPosition(this);
					if (Math.Abs(mouse.X - _ptDragStart.X) > SystemParameters.MinimumHorizontalDragDistance
						|| Math.Abs(mouse.Y - _ptDragStart.Y) > SystemParameters.MinimumVerticalDragDistance)
					{
						DragDrop.DoDragDrop(this, SelectedItems.ToArray(), DragDropEffects.Move | DragDropEffects.Copy);
						DestroyDragAdorner();
						StopDragScroll();
					}
				}
			}
		}

		public void DeselectAll()
		{
			SelectedItems.Clear();
			if (SelectedContainer != null)
			{
				SelectedContainer.IsSelected = false;
			}
		}
		
		/// <summary>
		/// Depth-first search over generated containers, expanding each visited item that is not
		/// the match before searching inside it, so visited branches stay expanded. It returns null
		/// as soon as a container at some index is not generated, which ends the scan of that
		/// level. The caller then moves on to its next sibling.
		/// </summary>
		public TreeViewItem FindItemContainer(ItemsControl parentItem, Designers.ISelectableTreeNode node)
		{
			for(int i = 0;i<parentItem.Items.Count;i++)
			{
				Designers.ISelectableTreeNode childNode = parentItem.Items[i] as Designers.ISelectableTreeNode;
				TreeViewItem item = parentItem.ItemContainerGenerator.ContainerFromIndex(i) as TreeViewItem;
				if(item == null)
				{
					return null;
				}
				if(childNode == node)
				{
					return item;
				}
				if(item != null)
				{
					item.IsExpanded = true;
				}
				item = FindItemContainer(item, node);
				if(item != null)
				{
					return item;
				}
			}
			return null;
		}

		/// <summary>
		/// Deferred at Background priority, so the lookup runs after work already queued on the
		/// dispatcher. It searches below the current selected container first and then the whole
		/// tree.
		/// </summary>
		public void SelectNode(Designers.ISelectableTreeNode node, bool focusNode)
		{
			Dispatcher.BeginInvoke(new Action(() =>
			{
				ItemsControl parent = SelectedContainer;
				if (parent == null)
				{
					parent = this;
				}
				TreeViewItem item = FindItemContainer(parent, node);
				if (item == null && parent != this)
				{
					item = FindItemContainer(this, node);
				}
				if (item != null)
				{
					node.IsSelected = true;
					item.IsSelected = true;
					item.BringIntoView();
					if (focusNode)
					{
						item.Focus();
					}
				}
			}),
			DispatcherPriority.Background);
		}

		/// <summary>
		/// Replaces the multi-selection with the given nodes, then selects and focuses focusNode
		/// through SelectNode.
		/// </summary>
		public void SelectNodes(IEnumerable<ISelectableTreeNode> nodes, ISelectableTreeNode focusNode)
		{
			this.SelectedItems.Clear();
			if (this.SelectedContainer != null)
			{
				this.SelectedContainer.IsSelected = false;
			}
			foreach(ISelectableTreeNode node in nodes)
			{
				this.SelectedItems.Add(node);
			}
			this.SelectNode(focusNode, true);
		}
		
		/// <summary>
		/// Creates the container through ItemContainerType's parameterless constructor. Drag wiring
		/// only happens for ExtendedTreeViewItem instances and only if AllowDrag is true at this
		/// moment.
		/// </summary>
		protected override DependencyObject GetContainerForItemOverride()
		{
			TreeViewItem item = (TreeViewItem)Activator.CreateInstance(ItemContainerType, null);

			// Setting for drag
			if (AllowDrag)
			{
				ExtendedTreeViewItem extItem = item as ExtendedTreeViewItem;
				if (extItem != null)
				{
					extItem.DragItemElementName = DragItemElementName;
					extItem.TemplateApplied += ItemContainer_TemplateApplied;
				}
			}
			return item;
		}

		/// <summary>
		/// Attaches the per-item drag and mouse handlers to the template element named
		/// DragItemElementName. It throws if the template has no FrameworkElement by that name.
		/// </summary>
		private void ItemContainer_TemplateApplied(object sender, RoutedEventArgs e)
		{
			ExtendedTreeViewItem item = sender as ExtendedTreeViewItem;
			if (item != null)
			{
				FrameworkElement element = item.Template.FindName(DragItemElementName, item) as FrameworkElement;
				if (element == null)
				{
					throw new Exception(string.Format("Could not find FrameworkElement named '{0}' in item template!", DragItemElementName));
				}
				element.DragEnter += TreeViewItem_DragEnter;
				element.DragOver += TreeViewItem_DragOver;
				element.DragLeave += TreeViewItem_DragLeave;
				element.PreviewMouseMove += TreeViewItem_PreviewMouseMove;
				element.PreviewMouseLeftButtonDown += TreeViewItem_PreviewMouseLeftButtonDown;
			}
		}

		public static readonly DependencyProperty DragItemElementNameProperty = DependencyProperty.Register("DragItemElementName", typeof(string), typeof(ExtendedTreeView), new PropertyMetadata(null));

		public string DragItemElementName
		{
			get { return (string) this.GetValue(DragItemElementNameProperty); }
			set { SetValue(DragItemElementNameProperty, value); }
		}

		/// <summary>
		/// With multi-select on, Shift selects the range from _lastSelected to the new node, adding
		/// to the existing selection when Ctrl is also held. Ctrl alone toggles the node. No
		/// modifier clears the selection unless the node is already selected, then adds it. Every
		/// case except Shift moves the range anchor.
		/// </summary>
		protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
		{
			base.OnSelectedItemChanged(e);

			// Multiselect
			ModifierKeys key = Keyboard.Modifiers;
			if (IsMultiselectEnabled)
			{
				bool isControl = key.HasFlag(ModifierKeys.Control);
				bool isShift = key.HasFlag(ModifierKeys.Shift);
				// Direct cast: a selected item that is not an ISelectableTreeNode throws here,
				// while null passes through.
				ISelectableTreeNode node = (ISelectableTreeNode)e.NewValue;

				if (isShift)
				{
					MultiselectItems(node, isControl);
				}
				else
				{
					_lastSelected = node;
					if (isControl)
					{
						if (node != null)
						{
							if (node.IsSelected)
							{
								_selectedItems.Remove(node);
							}
							else
							{
								_selectedItems.Add(node);
							}
						}
					}
					else
					{
						if (node != null && !node.IsSelected)
						{
							_selectedItems.Clear();
						}
						if (node != null)
						{
							_selectedItems.Add(node);
						}
					}
				}
				e.Handled = true;
			}
		}

		public SelectedTreeItemsCollection SelectedItems
		{
			get { return _selectedItems; }
		}

		/// <summary>
		/// For nodes A and B this gives "( A,B )"; with no selection it gives an empty string.
		/// </summary>
		public string SelectedItemsString
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				foreach (ISelectableTreeNode node in _selectedItems)
				{
					sb.AppendFormat("{0},", node);
				}
				if(sb.Length > 0)
				{
					sb.Remove(sb.Length - 1, 1);
					sb.Insert(0, "( ");
					sb.Append(" )");
				}
				return sb.ToString();
			}
		}

		
		/// <summary>
		/// Only one adorner exists at a time. _dragElement is updated even when element is null.
		/// </summary>
		private void CreateDragAdorner(FrameworkElement element)
		{
			if (_dragElement != null)
			{
				DestroyDragAdorner();
			}
			if (element != null)
			{
				AdornerLayer layer = AdornerLayer.GetAdornerLayer(element);
				_dragAdorner = new DragAdorner(element);
				layer.Add(_dragAdorner);
			}
			_dragElement = element;
		}

		/// <summary>
		/// Hides the marker before removing it from its adorner layer, if that layer can still be
		/// found.
		/// </summary>
		private void DestroyDragAdorner()
		{
			if (_dragAdorner != null)
			{
				_dragAdorner.Place = DragAdornerPlace.None;
				AdornerLayer layer = AdornerLayer.GetAdornerLayer(_dragAdorner.AdornedElement);
				if (layer != null)
				{
					layer.Remove(_dragAdorner);
				}
				_dragAdorner = null;
				_dragElement = null;
			}
		}

		private TreeViewItem FindTreeItemParent(UIElement child)
		{
			return UIHelper.FindParent<TreeViewItem>(child);
		}

		/// <summary>
		/// Pre-order walk, parent before children, including children of collapsed branches. This
		/// order is what Shift range selection treats as top-to-bottom.
		/// </summary>
		private void FlattenNodeList(IEnumerable nodes, List<ISelectableTreeNode> flatNodes)
		{
			if (nodes != null)
			{
				foreach (object node in nodes)
				{
					ISelectableTreeNode ISelectableTreeNode = node as ISelectableTreeNode;
					if (ISelectableTreeNode != null)
					{
						flatNodes.Add(ISelectableTreeNode);
						if (node is ISelectableTreeBranch)
						{
							IEnumerable<ISelectableTreeNode> children = (node as ISelectableTreeBranch).GetChildNodes();
							if (children != null)
							{
								FlattenNodeList(children, flatNodes);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Example: the flat list is [R, A, B, C], the anchor is A (index 1) and the clicked node
		/// is C (index 3), so A, B and C are added. An anchor not in the list counts as index 0. A
		/// clicked node not in the list adds nothing. _lastSelected is not changed, so repeated
		/// Shift clicks keep the same anchor.
		/// </summary>
		private void MultiselectItems(ISelectableTreeNode nodeFrom, bool addSelection)
		{
			if (!addSelection)
			{
				_selectedItems.Clear();
			}
			List<ISelectableTreeNode> listFlat = new List<ISelectableTreeNode>();
			// Only ItemsSource is walked. A tree filled through Items alone yields an empty list
			// here.
			this.FlattenNodeList(this.ItemsSource, listFlat);
			int indexFrom = listFlat.IndexOf(nodeFrom);
			if (indexFrom < 0)
			{
				return;
			}
			int indexTo = listFlat.IndexOf(_lastSelected);
			if (indexTo < 0)
			{
				indexTo = 0;
			}
			if (indexFrom > indexTo)
			{
				int tmp = indexFrom;
				indexFrom = indexTo;
				indexTo = tmp;
			}
			for (int i = indexFrom; i <= indexTo; i++)
			{
				_selectedItems.Add(listFlat[i]);
			}
		}


		// Allow drag
		private void SetupAllowDrag(bool allowDrag)
		{
			// The property callback only fires on a real change, so handlers are not subscribed
			// twice.
			if (allowDrag)
			{
				this.PreviewDragOver += ExtendedTreeView_PreviewDragOver;
				this.Drop += ExtendedTreeView_Drop;
				this.QueryContinueDrag += ExtendedTreeView_QueryContinueDrag;
			}
			else
			{
				this.PreviewDragOver -= ExtendedTreeView_PreviewDragOver;
				this.Drop -= ExtendedTreeView_Drop;
				this.QueryContinueDrag -= ExtendedTreeView_QueryContinueDrag;
			}
		}

		/// <summary>
		/// Moves by velocity × interval, never below offset 0, then accelerates. Example: at
		/// velocity 0.05 the offset moves 0.5, and the velocity becomes 0.055.
		/// </summary>
		private void DragScroll(bool up)
		{
			ScrollViewer scroller = UIHelper.FindType<ScrollViewer>(this);
			double newPos = Math.Max(0.0, scroller.VerticalOffset + (up ? -(_dragVelocity * _DragInterval) : (_dragVelocity * _DragInterval)));
			scroller.ScrollToVerticalOffset(newPos);
			_dragVelocity = Math.Min(_DragMaxVelocity, _dragVelocity + (_DragAcceleration * _DragInterval));
		}

		/// <summary>
		/// Unhooks and drops the timer, so the next PreviewDragOver near an edge creates a fresh
		/// one at starting velocity.
		/// </summary>
		private void StopDragScroll()
		{
			if (_dragScrollTimer != null)
			{
				_dragScrollTimer.Stop();
				_dragScrollTimer.Tick -= ExtendedTreeView_TickDragScroll;
				_dragScrollTimer = null;
			}
		}

		/// <summary>
		/// Returns IsValid as left by the ValidateDrop handlers.
		/// </summary>
		private bool ValidateAddedNodes(ISelectableTreeBranch parentNode, IEnumerable<ISelectableTreeNode> nodes)
		{
			ValidateDropEventArgs vArgs = new ValidateDropEventArgs(parentNode, nodes);
			ValidateDrop?.Invoke(this, vArgs);
			return vArgs.IsValid;
		}

		/// <summary>
		/// Clones first, so ValidateDrop sees the copies. Above and Under insert the copies into
		/// the target's parent next to the target, while Over appends them as children of the
		/// target branch. The copies become the new selection, and the first one is focused.
		/// </summary>
		private void DropCopyNodes(ISelectableTreeNode targetNode, IEnumerable<ISelectableTreeNode> nodes, DragAdornerPlace place)
		{
			ISelectableTreeBranch parentNode = null;
			ISelectableTreeNode[] copyNodes = nodes.Select(node => node.Clone()).ToArray();

			switch(place)
			{
				case DragAdornerPlace.Above:
				case DragAdornerPlace.Under:
					parentNode = targetNode.ParentNode;
					break;
				case DragAdornerPlace.Over:
					parentNode = targetNode as ISelectableTreeBranch;
					break;
				case DragAdornerPlace.None:
					return;
			}
			if(!ValidateAddedNodes(parentNode, copyNodes))
			{
				return;
			}

			switch(place)
			{
				case DragAdornerPlace.Above:
					parentNode.InsertChildrenAbove(targetNode, copyNodes);
					break;
				case DragAdornerPlace.Over:
					parentNode.AddChildren(copyNodes);
					break;
				case DragAdornerPlace.Under:
					parentNode.InsertChildrenUnder(targetNode, copyNodes);
					break;
			}
			SelectNodes(copyNodes, copyNodes.First());
		}

		/// <summary>
		/// Dropping a single node Above or Under itself does nothing. After validation, nodes are
		/// removed from their current parents last-first and then inserted at the target. The
		/// previously selected item is captured before removal so it can be refocused afterwards.
		/// </summary>
		private void DropMoveNodes(ISelectableTreeNode targetNode, IEnumerable<ISelectableTreeNode> nodes, DragAdornerPlace place)
		{
			ISelectableTreeBranch parentNode = null;

			switch (place)
			{
				case DragAdornerPlace.Above:
				case DragAdornerPlace.Under:
					if(nodes.Count()==1 && targetNode == nodes.First())
					{
						return;
					}
					parentNode = targetNode.ParentNode;
					break;
				case DragAdornerPlace.Over:
					parentNode = targetNode as ISelectableTreeBranch;
					break;
				case DragAdornerPlace.None:
					return;
			}
			if(!ValidateAddedNodes(parentNode, nodes))
			{
				return;
			}

			ISelectableTreeNode nodeSelected = SelectedItem as ISelectableTreeNode;

			// Remove nodes from branch
			foreach (ISelectableTreeNode node in nodes.Reverse())
			{
				node.ParentNode.RemoveChild(node);
			}

			switch (place)
			{
				case DragAdornerPlace.Above:
					parentNode.InsertChildrenAbove(targetNode, nodes);
					break;
				case DragAdornerPlace.Over:
					parentNode.AddChildren(nodes);
					break;
				case DragAdornerPlace.Under:
					parentNode.InsertChildrenUnder(targetNode, nodes);
					break;
			}
			SelectNodes(nodes, nodeSelected);
		}
		
		#region Drag events
		// Drag accepted
		private void ExtendedTreeView_Drop(object sender, DragEventArgs e)
		{
			// Marked handled before any check, so even ignored drops stop here. The target node is
			// the DataContext of the element under the pointer. Copy needs KeyStates to be exactly
			// Control, and Move needs Shift or no keys. Any other combination, such as Alt, drops
			// nothing.
			e.Handled = true;
			ISelectableTreeNode targetNode = (e.OriginalSource as FrameworkElement)?.DataContext as ISelectableTreeNode;
			ISelectableTreeNode[] nodes = (e.Data.GetData(typeof(ISelectableTreeNode[]))) as ISelectableTreeNode[];
			if (targetNode == null || nodes == null || _dragAdorner == null)
			{
				return;
			}
			if (e.KeyStates == DragDropKeyStates.ControlKey)
			{
				DropCopyNodes(targetNode, nodes, _dragAdorner.Place);
			}
			else if(e.KeyStates.HasFlag(DragDropKeyStates.ShiftKey) || e.KeyStates == DragDropKeyStates.None)
			{
				DropMoveNodes(targetNode, nodes, _dragAdorner.Place);
			}
		}

		/// <summary>
		/// Starts one timer when the pointer enters an edge band. With a height of 300, that means
		/// Y &lt; 40 or Y &gt; 260. Later events only update the stored position.
		/// </summary>
		private void ExtendedTreeView_PreviewDragOver(object sender, DragEventArgs e)
		{
			if (AllowDrag)
			{
				_dragMousePos = e.GetPosition(this);
				if (_dragMousePos.Y < _DragMargin || _dragMousePos.Y > RenderSize.Height - _DragMargin)
				{
					if (_dragScrollTimer == null)
					{
						_dragVelocity = _DragStartVelocity;
						_dragScrollTimer = new DispatcherTimer();
						_dragScrollTimer.Tick += ExtendedTreeView_TickDragScroll;
						_dragScrollTimer.Interval = new TimeSpan(0, 0, 0, 0, (int)_DragInterval);
						_dragScrollTimer.Start();
					}
				}
			}
		}

		/// <summary>
		/// Escape cancels the whole drag operation.
		/// </summary>
		private void ExtendedTreeView_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
		{
			if (e.EscapePressed)
			{
				e.Action = DragAction.Cancel;
				e.Handled = true;
			}
		}
		#endregion

		/// <summary>
		/// On each tick the stored position is checked again. Scrolling stops once the control is
		/// unloaded or that position is outside the control or outside both edge bands.
		/// </summary>
		private void ExtendedTreeView_TickDragScroll(object sender, EventArgs e)
		{
			bool stopDrag = true;
			if (IsLoaded)
			{
				Rect visibleRect = new Rect(RenderSize);
				if (visibleRect.Contains(_dragMousePos))
				{
					if (_dragMousePos.Y < _DragMargin)
					{
						DragScroll(true);
						stopDrag = false;
					}
					else if (_dragMousePos.Y > RenderSize.Height - _DragMargin)
					{
						DragScroll(false);
						stopDrag = false;
					}
				}
			}
			if (stopDrag)
			{
				StopDragScroll();
			}
		}
	}
}
