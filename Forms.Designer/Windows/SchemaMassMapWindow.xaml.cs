/*
 * A dialog for mapping nodes of a schema tree to controls of the owning tab document, drawing a
 * connector line for each mapped pair. The constructor lists the owner's mappable controls, takes
 * or creates the schema map and subscribes to its events and to both lists' container generators.
 * Routed commands map or unmap the current selections, and each change, scroll or finished
 * container generation rebuilds every line through GenerateConnectionLinks, which is queued on the
 * dispatcher. A static cache keyed by owner document keeps the window's status when it closes with
 * OK and reapplies it on the next load.
 */
using Calrerix.Forms.Silverlight.Controls;
using Calrerix.Studio.Controls;
using Calrerix.Studio.Core;
using Calrerix.Studio.Core.Designers;
using Calrerix.Studio.Core.XmlSchema;
using Calrerix.Studio.Toolbox;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;


namespace Calrerix.Studio.Windows
{
	public partial class SchemaMassMapWindow : Window
	{
		#region Unmap commands

		/// <summary>
		/// Each command is served by a matching pair of _Executed and _CanExecute handlers further
		/// down.
		/// </summary>
		public static RoutedCommand CmdMap = new RoutedCommand("Map", typeof(SchemaMassMapWindow));
		public static RoutedCommand CmdUnmap = new RoutedCommand("Unmap", typeof(SchemaMassMapWindow));
		public static RoutedCommand CmdUnmapNode = new RoutedCommand("UnmapNode", typeof(SchemaMassMapWindow));
		public static RoutedCommand CmdUnmapCtrl = new RoutedCommand("UnmapCtrl", typeof(SchemaMassMapWindow));
		public static RoutedCommand CmdUnmapAll = new RoutedCommand("UnmapAll", typeof(SchemaMassMapWindow));

		#endregion

		/// <summary>
		/// Static, so it is shared by every instance; an entry is written only on an OK close with
		/// a non-null owner, and a later OK close for the same document overwrites it.
		/// </summary>
		private static Dictionary<ITabDocument, MassMapWindowStatus> _msWindowStatusCache
			= new Dictionary<ITabDocument, MassMapWindowStatus>();


		public SchemaMassMapWindow()
		{
			InitializeComponent();
		}


		/// <summary>
		/// OwnerTabDoc has to be set before FillElementsList, which reads it to query the controls;
		/// a null schemaMap is replaced by a new empty map.
		/// </summary>
		public SchemaMassMapWindow(XmlSchemaMap schemaMap, ITabDocument ownerTabDoc) : this()
		{
			OwnerTabDoc = ownerTabDoc;

			this.treeSchema.xmlTree.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
			lvControls.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;

			FillElementsList();

			this.SchemaMap = (schemaMap != null) ? schemaMap : new XmlSchemaMap();
			this.SchemaMap.Changed += SchemaMap_SchemaMapChanged;
			this.SchemaMap.PropertyChanged += SchemaMap_PropertyChanged;
		}

		/// <summary>
		/// Stored on the tree control itself, so the tree and this window always share one map.
		/// </summary>
		public XmlSchemaMap SchemaMap
		{
			get
			{
				return this.treeSchema.SchemaMap;
			}

			set
			{
				this.treeSchema.SchemaMap = value;
			}
		}

		public ITabDocument OwnerTabDoc
		{
			get
			{
				return (this.treeSchema.OwnerTabDocument);
			}

			set
			{
				this.treeSchema.SetOwnerTabDocOnly(value);
			}
		}

		public bool IsSchemaModified { get; set; }

		/// <summary>
		/// Returns null until the window is loaded.
		/// </summary>
		public SchemaNode SelectedNode
		{
			get
			{
				if (!this.IsLoaded)
					return (null);

				return (this.treeSchema.xmlTree.SelectedItem as SchemaNode);
			}
		}

		public string SelectedNodePath
		{
			get
			{
				if (!this.IsLoaded)
					return (null);

				return (this.treeSchema.GetSelectedNodePath());
			}

			set
			{
				this.treeSchema.SelectedNodePath(value);
			}
		}

		public System.Windows.FrameworkElement SelectedControl
		{
			get
			{
				if (this.IsLoaded)
					return (this.lvControls.SelectedValue as System.Windows.FrameworkElement);
				else
					return (null);
			}

			// Queued at Loaded priority so that a value set before the window is shown is applied
			// once the list can select and scroll to it.
			set
			{
				this.treeSchema.Dispatcher.BeginInvoke(new Action(() =>
				{
					this.lvControls.SelectedValue = value;
					this.lvControls.ScrollIntoView(this.lvControls.SelectedItem);
				}),
				System.Windows.Threading.DispatcherPriority.Loaded);
			}
		}

		private bool IsSelectionMappedToAll
		{
			get
			{
				// This returns true if all selected nodes src are mapped to the selected comp.

				if (!this.IsLoaded || this.treeSchema.SelectedItems.Count() == 0)
					return (false);

				FrameworkElement currentElement = this.SelectedControl;
				// For example, with two nodes selected where one is mapped to the selected control
				// and the other is unmapped, the loop returns false at the second node.
				foreach (SchemaNode node in this.treeSchema.SelectedItems)
				{
					if (node.Source == null || node.Source.Element != currentElement)
						return (false);
				}

				return (true);
			}
		}

		private bool IsAnyMapped
		{
			get
			{
				// This returns true if any selected nodes are mapped.

				if (this.IsLoaded)
				{
					// Null entries in the selection are skipped rather than counted as mapped.
					foreach (SchemaNode node in this.treeSchema.SelectedItems)
					{
						if (node != null && node.Source != null)
							return (true);
					}
				}

				return (false);
			}
		}


		/// <summary>
		/// Rebuilds all lines from scratch at Render priority, so the item containers and their
		/// layout exist when positions are read. For each listed control that has mapped nodes, the
		/// start point is at its item's right side and vertical middle. X is the smaller of its
		/// width minus 20 and the list width minus 5, so an item 200 wide in a list 180 wide gives
		/// min(180, 175) = 175. The end point sits at (5, 11) inside each node's tree item, and
		/// both points are translated into p2pLines coordinates.
		/// </summary>
		private void GenerateConnectionLinks()
		{
			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				// Clear current links
				this.p2pLines.Connections.Clear();

				// Iterate through controls list
				for (int i = 0; i < this.lvControls.Items.Count; i++)
				{
					SchemaNode[] nodes = this.SchemaMap.FindNodes(((ElementWrapper) this.lvControls.Items[i]).ElementName);
					if (nodes != null && nodes.Length > 0)
					{
						FrameworkElement controlsTreeItem = (FrameworkElement) this.lvControls.ItemContainerGenerator.ContainerFromIndex(i);
						if (controlsTreeItem != null)
						{
							Point point1 = new Point(
								Math.Min(controlsTreeItem.DesiredSize.Width - 20, this.lvControls.ActualWidth - 5), // -20 to exclude the styled border radius
								controlsTreeItem.DesiredSize.Height / 2);

							point1 = controlsTreeItem.TranslatePoint(point1, this.p2pLines);

							// Iterate through schema nodes
							foreach (SchemaNode node in nodes)
							{
								// The variable is reused here, which is harmless because point1
								// was already computed. Nodes whose tree item has no generated
								// container get no line.
								controlsTreeItem = FindTreeViewItem(this.treeSchema.xmlTree, node);
								if (controlsTreeItem != null)
								{
									// Validate that node is loaded. This could be required for visible
									// items that haven't been rendered yet or items that have been
									// dynamically added (when loaded from settings). 
									if (!controlsTreeItem.IsArrangeValid || !controlsTreeItem.IsMeasureValid)
									{
										controlsTreeItem.ApplyTemplate();
										controlsTreeItem.InvalidateVisual();
									}

									Point point2 = new Point(5, 11);
									point2 = controlsTreeItem.TranslatePoint(point2, this.p2pLines);

									// Finally add connection in the line canvas
									this.p2pLines.Connections.Add(new PointPair() {a = point1, b = point2});
								}
							}
						}
					}
				}

				this.p2pLines.InvalidateVisual();
			}),
			System.Windows.Threading.DispatcherPriority.Render);
		}

		/// <summary>
		/// Depth-first search comparing each item by reference. It returns the container of the
		/// first match, which can be null if it was never generated. Recursing into a null
		/// container simply yields null.
		/// </summary>
		private TreeViewItem FindTreeViewItem(ItemsControl root, SchemaNode nodeToFind)
		{
			if (root != null)
			{
				for (int i = 0; i < root.Items.Count; i++)
				{
					TreeViewItem tvItem = root.ItemContainerGenerator.ContainerFromIndex(i) as TreeViewItem;

					if (nodeToFind == root.Items[i])
						return (tvItem);

					tvItem = this.FindTreeViewItem(tvItem, nodeToFind);
					if (tvItem != null)
						return (tvItem);
				}
			}

			return (null);
		}


		/// <summary>
		/// Lists controls ordered by page index and then by name, keeping only those whose type has
		/// at least one source mapping. With no owner, the list is empty.
		/// </summary>
		private void FillElementsList()
		{
			List<ElementWrapper> listOfElements = new List<ElementWrapper>();

			if (this.OwnerTabDoc != null)
			{
				ElementWrapper elementItem;
				SourceMappingBase[] mappingArray;
				foreach (ControlInfo info in
					this.OwnerTabDoc
						.QueryAllControls(null)
						.OrderBy(e => e.PageIndex)
						.ThenBy(e => e.Element.Name))
				{
					mappingArray = ToolboxManager.GetSourceMapping(info.Element.GetType());
					if (mappingArray != null && mappingArray.Length > 0)
					{
						elementItem = new ElementWrapper(info.Element, mappingArray, info.PageIndex);
						listOfElements.Add(elementItem);
					}
				}
			}

			this.lvControls.ItemsSource = listOfElements;
		}

		/// <summary>
		/// Needs a selected control, which Map_CanExecute ensures, and always uses the first source
		/// mapping of that control's type.
		/// </summary>
		private void MapSelected()
		{
			if (this.treeSchema.SelectedItems.Count() > 0)
			{
				SourceMappingBase[] sourceBaseArray = ToolboxManager.GetSourceMapping(this.SelectedControl.GetType());

				//map all selected nodes
				foreach (var node in this.treeSchema.SelectedItems)
				{
					SourceMapping prevSource = node.Source;
					node.Source = new SourceMapping(sourceBaseArray[0], this.SelectedControl);

					if (node.Source.ValueType == ESchemaValueType.FixedValue || node.Source.ValueType == ESchemaValueType.DynamicValue)
					{
						// If the edit is cancelled, only this node gets its previous source back.
						// The method then returns, so nodes mapped earlier in the loop stay mapped
						// and GenerateConnectionLinks is not called here.
						if (!this.treeSchema.EditNode(node))
						{
							node.Source = prevSource;
							return;
						}
					}
				}

				this.GenerateConnectionLinks();
			}
		}

		/// <summary>
		/// Nodes mapped to some other control, or not mapped at all, are left untouched.
		/// </summary>
		private void UnmapSelected()
		{
			// Unmap all selected nodes
			foreach (var node in this.treeSchema.SelectedItems)
			{
				// Unmap only if its mapped to current selected element
				if (this.IsNodeMapped(node))
					node.Source = null;
			}

			this.GenerateConnectionLinks();
		}

		/// <summary>
		/// Clears every selected node, whichever control it was mapped to.
		/// </summary>
		private void UnmapSelectedNodes()
		{
			// Unmap all selected nodes
			foreach (var node in this.treeSchema.SelectedItems)
			{
				node.Source = null;
			}

			this.GenerateConnectionLinks();
		}

		private void UnmapSelectedControl()
		{
			// Unmap all nodes bind to selected control
			foreach (var node in this.SchemaMap.FindNodes(this.SelectedControl?.Name))
				node.Source = null;

			this.GenerateConnectionLinks();
		}

		private void UnmapAll()
		{
			this.SchemaMap.UnmapAll();
			this.GenerateConnectionLinks();
		}

		/// <summary>
		/// Passing false, or having no selected item, clears the highlight in the owner document.
		/// </summary>
		private void HilightSelectedSourceControl(bool hilight)
		{
			if (this.OwnerTabDoc != null)
			{
				ElementWrapper selectedElement = this.lvControls.SelectedItem as ElementWrapper;
				if (hilight == true && selectedElement != null)
				{
					this.OwnerTabDoc.HilightControl(
						new ControlInfo(selectedElement.Element, selectedElement.PageIndex));
				}
				else
					this.OwnerTabDoc.HilightControl(null);
			}
		}

		private bool IsNodeMapped(SchemaNode node)
		{
			return (this.SelectedControl != null && node.Source != null && this.SelectedControl == node.Source.Element);
		}


		/// <summary>
		/// Shared by both generators, so whichever of them finishes last triggers the rebuild,
		/// because both must report ContainersGenerated.
		/// </summary>
		void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
		{
			if (lvControls.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated &&
				this.treeSchema.xmlTree.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
			{
				this.GenerateConnectionLinks();
			}
		}

		private void SchemaMap_SchemaMapChanged(object sender, SchemaMapChangedEventArgs e)
		{
			// Updates the tree's layout first so the rebuilt lines read current container
			// positions.
			this.treeSchema.UpdateLayout();
			this.GenerateConnectionLinks();
			this.IsSchemaModified = true;
		}

		/// <summary>
		/// Of the map's property changes, only TargetSystem marks the schema as modified.
		/// </summary>
		private void SchemaMap_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(XmlSchemaMap.TargetSystem))
			{
				this.IsSchemaModified = true;
			}
		}

		private void Map_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			this.MapSelected();
		}

		private void Map_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = this.SelectedControl != null && this.IsLoaded && this.treeSchema.SelectedItems.Count() > 0;
			e.Handled = true;
		}

		private void Unmap_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			this.UnmapSelected();
		}

		private void Unmap_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = this.IsSelectionMappedToAll;
			e.Handled = true;
		}


		private void UnmapControl_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			this.UnmapSelectedControl();
		}

		private void UnmapControl_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			FrameworkElement selControl = this.SelectedControl;
			// Enabled only when a control is selected and at least one node maps to its name.
			e.CanExecute = selControl != null && this.SchemaMap.FindNodes(selControl.Name).Length > 0;
		}

		private void UnmapNodes_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			this.UnmapSelectedNodes();
		}

		private void UnmapNodes_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = this.IsAnyMapped;
			e.Handled = true;
		}

		private void UnmapAll_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			this.UnmapAll();
		}

		private void UnmapAll_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Counts drawn lines, so mapped nodes whose tree items have no container do not enable
			// this command.
			e.CanExecute = this.IsLoaded && this.p2pLines.Connections.Count > 0;
			e.Handled = true;
		}


		private void Find_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// When OriginalSource is not a Visual, the window itself is tested; it is not inside
			// the tree, so the command is forwarded.
			e.Handled = true;
			// what came from the tree (it couldn't run it) is not sent back to it
			if (!this.treeSchema.IsAncestorOf(e.OriginalSource as System.Windows.Media.Visual ?? this))
				(e.Command as RoutedCommand).Execute(e.Parameter, this.treeSchema);
		}


		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
			e.Handled = true;
		}


		private void ListTree_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			// Horizontal scrolling does not move items vertically, so only vertical changes
			// trigger a rebuild.
			if (e.VerticalChange != 0)
			{
				// Update line connection array when the tree is scrolled
				this.GenerateConnectionLinks();
			}
		}

		private void lvControls_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			this.HilightSelectedSourceControl(true);
			e.Handled = true;
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			// Detaches from the map so that a map passed in by the caller no longer calls into
			// this closed window.
			this.SchemaMap.Changed -= SchemaMap_SchemaMapChanged;
			this.SchemaMap.PropertyChanged -= SchemaMap_PropertyChanged;
			this.HilightSelectedSourceControl(false);

			// Cache window new position & size
			if (this.DialogResult == true && this.OwnerTabDoc != null)
			{
				var newStatus = new MassMapWindowStatus(this);
				_msWindowStatusCache[this.OwnerTabDoc] = newStatus;
			}
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Draws the lines present on load, then restores the size and position cached for this
			// owner document, if any.
			this.GenerateConnectionLinks();

			// Apply previous windows size & position from cache
			if (this.OwnerTabDoc != null && _msWindowStatusCache.TryGetValue(this.OwnerTabDoc, out MassMapWindowStatus status))
				status.Apply(this, true);
		}
	}

}
