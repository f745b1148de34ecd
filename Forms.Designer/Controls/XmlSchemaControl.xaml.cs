/*
 * Hosts a tree editor for an XML schema map: the map's top-level nodes are bound to a multiselect
 * tree, and routed commands from context menus, buttons and keys open dialogs that add, edit,
 * delete, move, import and export nodes. Text search walks the tree in document order, with
 * attributes before child elements, one step at a time through FindNodeOne. Search keeps its start
 * node and last hit in fields so repeated Next or Previous presses carry on from the last match
 * and wrap around. Edits change the shared XmlSchemaMap in place and then flag the owning tab
 * document as modified. Setting SchemaMap or OwnerTabDocument rebinds the tree, and the map's
 * Loaded event rebinds it again.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using Calrerix.Studio.Core.Controls;
using Microsoft.Win32;
using System.Xml;
using System.IO;
using System.Linq;
using Calrerix.Studio.Windows;
using Calrerix.Studio.Core;
using Calrerix.Studio.Core.XmlSchema;
using Calrerix.Studio.Properties;
using Calrerix.Studio.Core.Designers;
using System.Collections;
using Calrerix.XAML.Designer.Windows;

namespace Calrerix.Studio.Controls
{
	/// <summary>
	/// Interaction logic for XmlSchemaControl
	/// </summary>
	public partial class XmlSchemaControl : UserControl
	{
        /// <summary>
        /// Defaults to true; the change callback shows or collapses the mass-mapping button to
        /// match.
        /// </summary>
        public static DependencyProperty IsMassMappingEnabledProperty =
            DependencyProperty.Register("IsMassMappingEnabled",
                typeof(bool), typeof(XmlSchemaControl),
                new PropertyMetadata(true,
                    new PropertyChangedCallback(OnIsMassMappingEnabledChanged)));

        /// <summary>
        /// Defaults to true; the change callback swaps the tree's item container style between a
        /// collapsible and a non-collapsible style resource.
        /// </summary>
        public static DependencyProperty IsItemsCollapseEnabledProperty =
            DependencyProperty.Register("IsItemsCollapseEnabled",
                typeof(bool), typeof(XmlSchemaControl),
                new PropertyMetadata(true,
                    new PropertyChangedCallback(OnIsItemsCollapseEnabledChanged)));

        /// <summary>
        /// Defaults to false; the change callback passes the value on to the tree's own multiselect
        /// switch.
        /// </summary>
        public static DependencyProperty IsMultiselectEnabledProperty =
            DependencyProperty.Register("IsMultiselectEnabled",
                typeof(bool), typeof(XmlSchemaControl),
                new PropertyMetadata(false,
                    new PropertyChangedCallback(OnIsMultiselectEnabledChanged)));

        /// <summary>
        /// Mass mapping can also be started with Ctrl+M.
        /// </summary>
        public static RoutedCommand CmdMassMapping = new RoutedCommand("MassMapping", typeof(XmlSchemaControl),
                                                new InputGestureCollection()
                                                { new KeyGesture(Key.M, ModifierKeys.Control) });
        public static RoutedCommand CmdImportXML = new RoutedCommand("ImportXML", typeof(XmlSchemaControl));
        /// <summary>
        /// Creating a new root element can also be started with Ctrl+R.
        /// </summary>
        public static RoutedCommand CmdNewRoot = new RoutedCommand("NewRoot", typeof(XmlSchemaControl),
                                                new InputGestureCollection()
                                                { new KeyGesture(Key.R, ModifierKeys.Control) });
        public static RoutedCommand CmdAddAttr = new RoutedCommand("AddAttr", typeof(XmlSchemaControl));
        public static RoutedCommand CmdAddElement = new RoutedCommand("AddElement", typeof(XmlSchemaControl));
        public static RoutedCommand CmdNodeProps = new RoutedCommand("NodeProps", typeof(XmlSchemaControl));
        public static RoutedCommand CmdMoveUp = new RoutedCommand("MoveUp", typeof(XmlSchemaControl));
        public static RoutedCommand CmdMoveDown = new RoutedCommand("MoveDown", typeof(XmlSchemaControl));
        public static RoutedCommand CmdSetTarget = new RoutedCommand("SetTargetSystem", typeof(XmlSchemaControl));
        public static RoutedCommand CmdImport = new RoutedCommand("Import", typeof(XmlSchemaControl));
        public static RoutedCommand CmdExport = new RoutedCommand("Export", typeof(XmlSchemaControl));

        /// <summary>
        /// Map shown in the tree; null after Clear, and most commands check it before acting.
        /// </summary>
        private XmlSchemaMap _schemaMap;
        /// <summary>
        /// Receives the modified flag after edits, supplies the control list used by schema import,
        /// and names the default export file.
        /// </summary>
        private ITabDocument _ownerTabDoc;
        /// <summary>
        /// File name without extension from the last export, offered again as the suggested name in
        /// the next export dialog.
        /// </summary>
        private string _lastExportFileName;
        /// <summary>
        /// Node selected by the last successful search; a search that starts on it first steps one
        /// node on so the same hit is not reported again.
        /// </summary>
        private SchemaNode _lastFoundNode;
        /// <summary>
        /// Node where the current search began; the search loops stop when traversal comes back to
        /// it.
        /// </summary>
        private SchemaNode _searchStartNode;
        /// <summary>
        /// Last node in document order, recomputed at every backward search and used as the
        /// wrap-around point when the walk runs past the top.
        /// </summary>
        private SchemaNode _currentLastNode;

        public XmlSchemaControl()
        {
            InitializeComponent();

			// Only the move commands are bound here; each gets a CanExecute handler so the
			// commands are disabled when the selected node has nowhere to go.
			CommandBindings.Add(new CommandBinding(CmdMoveUp, MoveNodeUp_Executed, MoveNodeUp_CanExecute));
			CommandBindings.Add(new CommandBinding(CmdMoveDown, MoveNodeDown_Executed, MoveNodeDown_CanExecute));
			// Previous and Next in the search box run the same searches as the public find
			// methods, and closing the box hands focus back to the tree.
			searchBox.Previous += SearchBox_Previous;
			searchBox.Next += SearchBox_Next;
			searchBox.Closed += SearchBox_Closed;
		}

        public bool IsMassMappingEnabled
        {
            get { return (bool)GetValue(IsMassMappingEnabledProperty); }
            set { SetValue(IsMassMappingEnabledProperty, value); }
        }

        public bool IsItemsCollapseEnabled
        {
            get { return (bool)GetValue(IsItemsCollapseEnabledProperty); }
            set { SetValue(IsItemsCollapseEnabledProperty, value); }
        }

        public bool IsMultiselectEnabled
        {
            get { return (bool)GetValue(IsMultiselectEnabledProperty); }
            set { SetValue(IsMultiselectEnabledProperty, value); }
        }

        public XmlSchemaMap SchemaMap
        {
            get { return _schemaMap; }
            set
            {
                // Unsubscribe from the old map first so a reload of a map that is no longer shown
                // cannot rebind this tree.
                if (_schemaMap != null)
                {
                    _schemaMap.Loaded -= schemaMap_Loaded;
                }

                // Assigning null empties the whole control, including selection and search state,
                // rather than just the field.
                if (value == null)
                {
                    Clear();
                    return;
                }

                // The tree is bound before subscribing, so later Loaded events rebind the tree to
                // the new map's nodes.
                _schemaMap = value;
                BindItemsSource();
                _schemaMap.Loaded += schemaMap_Loaded;
            }
        }

        public SchemaNode SelectedItem
        {
            get
            {
                return xmlTree.SelectedItem as SchemaNode;
            }
            set
            {
                // Clearing first leaves the assigned node as the only selection even when
                // multiselect is on.
                xmlTree.SelectedItems.Clear();
                xmlTree.SelectNode(value, true);
            }
        }

        /// <summary>
        /// Lazily yields the tree's current selection; any selected item that is not a SchemaNode
        /// comes out as null.
        /// </summary>
        public IEnumerable<SchemaNode> SelectedItems
        {
            get
            {
                if (xmlTree != null)
                {
                    foreach (var item in xmlTree.SelectedItems)
                    {
                        yield return item as SchemaNode;
                    }
                }
            }
        }

        public ITabDocument OwnerTabDocument
        {
            get
            {
                return _ownerTabDoc;
            }
            // A non-null owner also replaces the shown map with the owner's map; assigning null
            // keeps whatever map is currently shown.
            set
            {
                _ownerTabDoc = value;
                if (_ownerTabDoc != null)
                {
                    SchemaMap = _ownerTabDoc.SchemaMap;
                }
            }
        }

        /// <summary>
        /// Stores the owner without touching SchemaMap, so the tree is not rebound.
        /// </summary>
        internal void SetOwnerTabDocOnly(ITabDocument owneTabDoc)
        {
            _ownerTabDoc = owneTabDoc;
        }

        /// <summary>
        /// Closes the search box, unbinds the tree and forgets search positions so nothing points
        /// into the discarded map.
        /// </summary>
        public void Clear()
        {
            searchBox.Close();
            xmlTree.ItemsSource = null;
            xmlTree.SelectedItems.Clear();
            _schemaMap = null;
            _lastFoundNode = null;
            _searchStartNode = null;
        }

        /// <summary>
        /// Opens the search box only when there is a root element to search.
        /// </summary>
        public void FindText()
        {
			if (_schemaMap != null && _schemaMap.RootElement != null)
			{
				searchBox.Open();
			}
		}

        /// <summary>
        /// Backward search, case-insensitive because both the pattern and node names are lowered.
        /// The last node is recomputed on every call because the tree may have been edited since
        /// the previous search. With nothing selected the search starts at that last node, and the
        /// result turns the search box's invalid state on when nothing matched.
        /// </summary>
        public void FindPrevText()
        {
			if (_schemaMap != null && _schemaMap.RootElement != null && searchBox.HasText)
			{
                SchemaNode curNode = xmlTree.SelectedItem as SchemaNode;
                _currentLastNode = GetLastNode();
				if (curNode == null)
				{
					curNode = _currentLastNode;
				}
				_searchStartNode = curNode;
				if (curNode != null)
				{
					// Starting on the previous hit means the user pressed Previous again, so step
					// back once to avoid finding the same node.
					if (curNode == _lastFoundNode)
					{
						curNode = FindNodeOne(curNode, false);
					}
					searchBox.IsInvalid = !FindPrevText(curNode, searchBox.Text.ToLower());
				}
			}
		}

		/// <summary>
		/// Forward search from the selection, or from the root when nothing is selected. The start
		/// marker is taken before the root default, so with no selection it stays null and the loop
		/// ends when traversal runs off the end: the tree is scanned once, root to last node,
		/// without wrapping.
		/// </summary>
		public void FindNextText()
        {
			if (_schemaMap != null && _schemaMap.RootElement != null && searchBox.HasText)
			{
				SchemaNode curNode = xmlTree.SelectedItem as SchemaNode;
				_searchStartNode = curNode;
				if (curNode == null)
				{
					curNode = _schemaMap.RootElement;
				}
				if (curNode != null)
				{
					// Same repeat guard as the backward search, stepping forward one node past the
					// previous hit.
					if (curNode == _lastFoundNode)
					{
						curNode = FindNodeOne(curNode, true);
					}
					searchBox.IsInvalid = !FindNextText(curNode, searchBox.Text.ToLower());
				}
			}
		}

        /// <summary>
        /// Builds a path string for the selected node so it can later be passed back to
        /// SelectedNodePath.
        /// </summary>
        public string GetSelectedNodePath()
        {
            return NodePath.Create(SelectedItem);
        }

        /// <summary>
        /// Selects the node a path string names, walking its parsed parts down from the map. An
        /// empty path clears the selection. If a part cannot be resolved, the deepest element
        /// reached so far is selected; for parts a, b, c where b is missing under a, element a ends
        /// up selected. An attribute part ends the walk at once, since attributes have no children.
        /// </summary>
        public void SelectedNodePath(string path)
        {
            if(String.IsNullOrEmpty(path))
            {
                xmlTree.SelectedItems.Clear();
                return;
            }

            IList<NodePathPart> parts = NodePath.Parse(path);
            SchemaNode node = null;

            if (parts != null)
            {
                // The map itself acts as the top element, so the first part is looked up among its
                // top-level nodes.
                SchemaElement schemaElement = _schemaMap;

                foreach(NodePathPart part in parts)
                {
                    node = FindNodeByName(schemaElement, part);

                    if(node == null)
                    {
                        SelectedItem = schemaElement;
                        return;
                    }

                    if(node.NodeType == ESchemaNodeType.Attribute)
                    {
                        SelectedItem = node;
                        return;
                    }

                    schemaElement = node as SchemaElement;
                }
            }

            // Reached when every part resolved, or when parsing gave no parts, in which case null
            // is assigned and the selection ends up empty.
            SelectedItem = node;
        }

		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			base.OnPreviewKeyDown(e);
			// Escape closes a visible search box and is consumed in the preview phase so the tree
			// never sees it.
			if (e.Key == Key.Escape && searchBox.Visibility == Visibility.Visible)
			{
				searchBox.Close();
				e.Handled = true;
			}
		}

		public string Caption
        {
            get
            {
                // Panel title comes from the application's resource dictionary under the key
                // schemaPanelTitle.
                return (string)Application.Current.Resources["schemaPanelTitle"];
            }
        }

        #region Private methods

        /// <summary>
        /// Walks backwards one node at a time from rootNode, which is itself tested first, so a
        /// selected node that matches is found at once. Running past the top wraps to the last
        /// node. The loop ends when it arrives back at the start node. A hit becomes the sole
        /// selection and is stored as the last found node.
        /// </summary>
        private bool FindPrevText(SchemaNode rootNode, string textToFind)
        {
            do
            {
                if (rootNode == null)
                {
                    // If the search began at the last node, wrapping there would rescan nodes
                    // already visited, so the search ends without a match.
                    if (_searchStartNode == _currentLastNode)
                    {
                        return false;
                    }
                    rootNode = _currentLastNode;
                }

                if (rootNode.NodeName.ToLower().Contains(textToFind))
                {
                    _lastFoundNode = rootNode;
                    xmlTree.DeselectAll();
                    xmlTree.SelectNode(rootNode, false);
                    return true;
                }
                rootNode = FindNodeOne(rootNode, false);
            } while (rootNode != _searchStartNode);
            return false;
        }

        /// <summary>
        /// Forward counterpart of the backward search: tests rootNode first, steps with
        /// FindNodeOne, wraps from the end to the root element and stops on reaching the start node
        /// again.
        /// </summary>
        private bool FindNextText(SchemaNode rootNode, string textToFind)
        {
			do
			{
				if (rootNode == null)
				{
                    // A search that began at the root has covered everything by the time it runs
                    // off the end, so wrapping is skipped.
                    if (_searchStartNode == _schemaMap.RootElement)
                    {
                        return false;
                    }
                    rootNode = _schemaMap.RootElement;
                }

				if (rootNode.NodeName.ToLower().Contains(textToFind))
				{
					_lastFoundNode = rootNode;
					xmlTree.DeselectAll();
					xmlTree.SelectNode(rootNode, false);
					return true;
				}
				rootNode = FindNodeOne(rootNode, true);
			} while (rootNode != _searchStartNode);
			return false;
		}

		/// <summary>
		/// Resolves one path part among the direct children of parent. On the document node a
		/// missing or unnamed part yields null. Attributes are matched by name and namespace and
		/// the first hit is returned. Elements use the part's zero-based index among same-named
		/// siblings: with three matching item elements, index 1 returns the second and index 3
		/// returns null.
		/// </summary>
		private SchemaNode FindNodeByName(SchemaElement parent, NodePathPart part)
        {
            if (parent.NodeType == ESchemaNodeType.Document)
            {
                if (part == null || String.IsNullOrEmpty(part.Name))
                {
                    return null;
                }
            }

            IEnumerable<SchemaNode> nodes = part.IsAttribute?
                parent.Nodes.Where(n => n.NodeType == ESchemaNodeType.Attribute) :
                parent.Nodes.Where(n => n.NodeType == ESchemaNodeType.Element);

            if(part.IsAttribute)
            {
                return nodes.Where(n => n.NodeName == part.Name && NamespacesEqual(n.Namespace, part.Namespace))
                    .FirstOrDefault();
            }

            nodes = nodes.Where(n => n.NodeName == part.Name && NamespacesEqual(n.Namespace, part.Namespace));
            // Count and ElementAt re-run the filter, but the index check keeps ElementAt within
            // range.
            if(part.Index < nodes.Count())
            {
                return nodes.ElementAt(part.Index);
            }
            return null;
        }
        
        /// <summary>
        /// A null namespace and an empty one count as the same, so unqualified nodes match
        /// whichever form the path or node uses.
        /// </summary>
        private bool NamespacesEqual(string ns1, string ns2)
        {
            return ns1 == ns2 || (String.IsNullOrEmpty(ns1) && String.IsNullOrEmpty(ns2));
        }

        /// <summary>
        /// Finds the last node in document order under root, or under the map's root element when
        /// none is given, by following last child elements down. The element reached has no child
        /// elements, so its last attribute, if any, is the final node. Example: root has child
        /// elements e1 and e2, and e2 has attribute y but no child elements; the walk goes root, e2
        /// and returns y. Returns null when the map or its root is missing, even if root is given.
        /// </summary>
        private SchemaNode GetLastNode(SchemaElement root = null)
        {
            if (_schemaMap != null && _schemaMap.RootElement != null)
            {
                SchemaElement curElem = root == null ? _schemaMap.RootElement : root;

                while (curElem != null)
                {
                    if (curElem.LastChildElement == null)
                    {
                        return curElem.LastAttribute != null ? curElem.LastAttribute : curElem;
                    }

                    curElem = curElem.LastChildElement;
                }
            }
            return null;
        }

        /// <summary>
        /// Marks the owner tab document as modified; without an owner nothing is recorded.
        /// </summary>
        private void SetOwnerTabDocModified(bool isModified)
        {
            if (_ownerTabDoc != null)
            {
                _ownerTabDoc.IsModified = true;
            }
        }

        private static void OnIsMassMappingEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = d as XmlSchemaControl;
            if (ctrl != null)
            {
                ctrl.btnMapping.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private static void OnIsItemsCollapseEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = d as XmlSchemaControl;
            if (ctrl != null)
            {
                // Both style keys must exist in the control's resources; a missing one yields a
                // null style and the tree falls back to default item containers.
                var style = ctrl.Resources[(bool)e.NewValue ? "SchemaTreeViewItemStyle" :
                    "SchemaTreeViewNoCollapseItemStyle"] as Style;
                ctrl.xmlTree.ItemContainerStyle = style;
                ctrl.xmlTree.InvalidateVisual();
            }
        }

        private static void OnIsMultiselectEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = d as XmlSchemaControl;
            if (ctrl != null)
            {
                ctrl.xmlTree.IsMultiselectEnabled = (bool)e.NewValue;
                ctrl.xmlTree.InvalidateVisual();
            }
        }

        /// <summary>
        /// Rebinding drops the search positions because they may refer to nodes no longer in the
        /// tree.
        /// </summary>
        private void BindItemsSource()
        {
            xmlTree.ItemsSource = _schemaMap.Nodes;
            _lastFoundNode = null;
            _searchStartNode = null;
        }

        /// <summary>
        /// Asks for the new root's name, namespace, source and default value first, and only then
        /// confirms replacing an existing root, so cancelling either dialog leaves the map
        /// untouched. The map is cleared before the new element is added at top level, the tree is
        /// rebound and the new root selected.
        /// </summary>
        internal void NewRoot()
        {
            if (_schemaMap != null)
            {
                Window owner = Window.GetWindow(this);
                SchemaNodeWindow wnd = new SchemaNodeWindow(null, ESchemaNodeType.Element, _ownerTabDoc);

                wnd.Owner = owner;

                if (wnd.ShowDialog() == true)
                {
                    if (_schemaMap.RootElement != null)
                    {
                        if (MessageBox.Show(owner, Properties.Resources.StrSchemaNewRoot, Properties.Resources.CaptionSchemaNewRoot,
                                            MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                        {
                            return;
                        }
                    }
                    _schemaMap.Clear();
                    SchemaElement newRoot = _schemaMap.CreateAddElement(wnd.NodeName, wnd.NodeNamespace);
                    SetNewNodeProperties(newRoot, wnd);
                    BindItemsSource();
                    xmlTree.SelectNode(newRoot, true);
                    SetOwnerTabDocModified(true);
                }
			}
		}

        private void ExportSchema()
        {
            // Start the dialog in the folder of the last schema import or export, a path shared
            // with ImportSchema.
            string lastPath = Settings.Default.LastSerializeSchemaPath;
            SaveFileDialog fileDialog = new SaveFileDialog();

            fileDialog.Filter = Properties.Resources.FilterSerializeSchema;
            
            if(!String.IsNullOrWhiteSpace(lastPath))
            {
                // A remembered folder that no longer exists is replaced by an empty string so the
                // dialog falls back to its own default folder.
                fileDialog.InitialDirectory = (Directory.Exists(lastPath)) ? lastPath : String.Empty;
            }
            
            fileDialog.OverwritePrompt = true;
            fileDialog.Title = Properties.Resources.CaptionExportSchema;

            if (_ownerTabDoc != null)
            {
                // The first export suggests the project item's base name; later ones reuse the
                // last exported name.
                if (String.IsNullOrEmpty(_lastExportFileName))
                {
                    FileParts fileParts = new FileParts(_ownerTabDoc.ProjectTreeItem.Name);
                    fileDialog.FileName = fileParts.BaseName;
                }
                else
                {
                    fileDialog.FileName = _lastExportFileName;
                }
            }

            if (fileDialog.ShowDialog() == true)
            {
                // Serializes the whole map to the chosen file, then remembers its folder and name
                // for the next export.
                _schemaMap.GetXml().Save(fileDialog.FileName);
                Settings.Default.LastSerializeSchemaPath = Path.GetDirectoryName(fileDialog.FileName);
                Settings.Default.Save();
                _lastExportFileName = Path.GetFileNameWithoutExtension(fileDialog.FileName);
            }
		}

        /// <summary>
        /// Replaces the map's content with a previously exported schema file. An existing root must
        /// be confirmed with OK before loading.
        /// </summary>
        private void ImportSchema()
        {
            string lastPath = Settings.Default.LastSerializeSchemaPath;
            OpenFileDialog fileDialog = new OpenFileDialog();

            fileDialog.Filter = Properties.Resources.FilterSerializeSchema;
            
            if(!String.IsNullOrWhiteSpace(lastPath))
            {
                fileDialog.InitialDirectory = (Directory.Exists(lastPath)) ? lastPath : String.Empty;
            }
            
            fileDialog.CheckFileExists = true;
            fileDialog.CheckPathExists = true;
            fileDialog.Title = Properties.Resources.CaptionImportSchema;

            if (fileDialog.ShowDialog() == true)
            {
                if (_schemaMap != null && _schemaMap.RootElement != null)
                {
                    if (MessageBox.Show(Window.GetWindow(this), Properties.Resources.MsgImportSchema, Properties.Resources.CaptionImportSchema,
                        MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) == MessageBoxResult.Cancel)
                    {
                        return;
                    }
                }
                XmlDocument schemaDoc = new XmlDocument();
                // With no resolver, no external resources referenced by the file are fetched while
                // it loads.
                schemaDoc.XmlResolver = null;
                try
                {
                    schemaDoc.Load(fileDialog.FileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(Window.GetWindow(this), ex.Message, Properties.Resources.CaptionImportSchema,
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                // The owner's controls are passed along with the document when loading it into the
                // map.
                _schemaMap.Load(schemaDoc, _ownerTabDoc.QueryAllControls());
                SetOwnerTabDocModified(true);
                Settings.Default.LastSerializeSchemaPath = Path.GetDirectoryName(fileDialog.FileName);
                Settings.Default.Save();
            }
		}

        /// <summary>
        /// Adds an attribute to parentElement through the node dialog, which gets the parent as
        /// context. A null parent, as when the selection is not an element, does nothing. The new
        /// attribute gets the dialog's source and default value and becomes the only selection.
        /// </summary>
        private void NewAttribute(SchemaElement parentElement)
        {
            if (parentElement != null)
            {
                SchemaNodeWindow wnd = new SchemaNodeWindow(parentElement, ESchemaNodeType.Attribute, _ownerTabDoc);

                wnd.Owner = Window.GetWindow(this);
                if (wnd.ShowDialog() == true)
                {
                    SchemaAttribute newAttr = _schemaMap.CreateAddAttribute(wnd.NodeName, wnd.NodeNamespace, parentElement);
                    SetNewNodeProperties(newAttr, wnd);
                    xmlTree.DeselectAll();
                    xmlTree.SelectNode(newAttr, true);
                    SetOwnerTabDocModified(true);
                }
            }
        }

        /// <summary>
        /// Element counterpart of NewAttribute; here the dialog is owned by the main application
        /// window rather than this control's window.
        /// </summary>
        private void NewElement(SchemaElement parentElem)
        {
            if (parentElem != null)
            {
                SchemaNodeWindow wnd = new SchemaNodeWindow(parentElem, ESchemaNodeType.Element, _ownerTabDoc);

                wnd.Owner = App.CurrentMainWindow;
                if (wnd.ShowDialog() == true)
                {
                    SchemaElement newElem = _schemaMap.CreateAddElement(wnd.NodeName, wnd.NodeNamespace, parentElem);
                    SetNewNodeProperties(newElem, wnd);
                    xmlTree.DeselectAll();
                    xmlTree.SelectNode(newElem, true);
                    SetOwnerTabDocModified(true);
                }
            }
        }

        /// <summary>
        /// Copies the source mapping and default value chosen in the creation dialog onto a freshly
        /// created node.
        /// </summary>
        private void SetNewNodeProperties(SchemaNode node, SchemaNodeWindow wnd)
        {
            node.Source = wnd.SourceMapping;
            node.DefaultValue = wnd.DefaultValue;
        }

        /// <summary>
        /// Opens the node dialog on an existing node and, when it is confirmed, writes back name,
        /// namespace and source. The namespace change takes the dialog's flags for child elements
        /// and attributes. Returns true only when the dialog was confirmed.
        /// </summary>
        public bool EditNode(SchemaNode node)
        {
            if (node != null)
            {
                SchemaNodeWindow wnd = new SchemaNodeWindow(node, _ownerTabDoc);

                wnd.Owner = App.CurrentMainWindow;
                if (wnd.ShowDialog() == true)
                {
                    node.NodeName = wnd.NodeName;
                    node.SetNamespace(wnd.NodeNamespace, wnd.IsForChildElements, wnd.IsForAttributes);
                    node.Source = wnd.SourceMapping;
                    SetOwnerTabDocModified(true);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Deletes the selection after a Yes/No confirmation. The container's node supplies type
        /// and name for the single-item message; with more than one selected item the plural
        /// message shows the count instead.
        /// </summary>
        private void DeleteItem(TreeViewItem tvi)
        {
            var node = tvi?.DataContext as SchemaNode;
            if (node != null)
            {
                string question = xmlTree.SelectedItems.Count > 1 ? 
                    String.Format(Properties.Resources.StrDelSchemaItems, xmlTree.SelectedItems.Count) :
                    String.Format(Properties.Resources.StrDelSchemaItem, node.NodeType, node.NodeName);

                if (MessageBox.Show(Window.GetWindow(this), question, Properties.Resources.CaptionDelSchemaItem,
                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // If the root is among the selected nodes, the whole map is cleared instead of
                    // removing nodes one by one.
                    if(xmlTree.SelectedItems.Any(n => n == _schemaMap.RootElement))
                    {
                        _schemaMap.Clear();
                    }
                    else
                    {
                        // Removals work on an array copy, so detaching nodes does not disturb the
                        // live selection collection being read. Nodes without a parent element are
                        // skipped.
                        var selList = xmlTree.SelectedItems.ToArray();
                        for (int i = selList.Length - 1; i >= 0; i--)
                        {
                            var curNode = selList[i] as SchemaNode;
                            if (curNode.ParentElement != null)
                            {
                                curNode.ParentElement.Nodes.Remove(curNode);
                                curNode.Dispose();
                            }
                        }
                    }
                    SetOwnerTabDocModified(true);
                }
            }
		}

        /// <summary>
        /// Opens the mass-mapping window on a clone of the map, or on a new empty map when none is
        /// shown, so cancelling leaves the current map untouched.
        /// </summary>
        internal void MassMap()
        {
            SchemaMassMapWindow wnd = new SchemaMassMapWindow(SchemaMap != null ? SchemaMap.CloneMap() : new XmlSchemaMap(), _ownerTabDoc);

            if(App.CurrentMainWindow.ShowWindow(wnd) == true)
            {
                // Only a confirmed window that reports changes replaces the map; assigning
                // SchemaMap rebinds the tree and moves the Loaded subscription to the new map.
                if(wnd.IsSchemaModified)
                {
                    SchemaMap = wnd.SchemaMap;
                    if (_ownerTabDoc != null)
                    {
                        _ownerTabDoc.SchemaMap = SchemaMap;
                    }
                    SetOwnerTabDocModified(true);
                }
            }
		}

		/// <summary>
		/// Builds the schema from a sample XML document. Replacing an existing root needs a Yes.
		/// The sample's folder is remembered before loading, so it is stored even when the file
		/// later fails to parse.
		/// </summary>
		private void ImportXML()
		{
			Window owner = Window.GetWindow(this);
			string lastPath = Settings.Default.LastOpenXmlSchemaPath;
			OpenFileDialog fileDialog = new OpenFileDialog();

			fileDialog.Filter = "Xml files (*.xml)|*.xml|All fFiles (*.*)|*.*";

			if (!String.IsNullOrWhiteSpace(lastPath))
			{
				fileDialog.InitialDirectory = (Directory.Exists(lastPath)) ? lastPath : String.Empty;
			}

			fileDialog.Title = "Select XML sample file";

			if (fileDialog.ShowDialog(owner) == true)
			{
				if (_schemaMap != null && _schemaMap.RootElement != null)
				{
					if (MessageBox.Show(owner, Properties.Resources.StrImportSchema, Properties.Resources.CaptionImportXml,
						MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
					{
						return;
					}
				}

				Settings.Default.LastOpenXmlSchemaPath = Path.GetDirectoryName(fileDialog.FileName);
				Settings.Default.Save();

				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.XmlResolver = null;
				try
				{
					xmlDoc.Load(fileDialog.FileName);
				}
				catch (Exception ex)
				{
					MessageBox.Show(owner, ex.Message, Properties.Resources.CaptionImportXml,
						MessageBoxButton.OK, MessageBoxImage.Error);
					return;
				}
				// The sample is turned into a temporary map and serialized, and that XML is loaded
				// into the existing map object, so the instance bound to the owner keeps its
				// identity.
				XmlSchemaMap map = new XmlSchemaMap();
				map.FromXML(xmlDoc);
				_schemaMap.Load(map.GetXml(), null);
				BindItemsSource();
				SetOwnerTabDocModified(true);
			}
		}

		/// <summary>
		/// Shows the current target system preselected and stores the chosen one on confirmation;
		/// without a map the window is never shown.
		/// </summary>
		private void SetTargetSystem()
		{
			SchemaTargetWindow wnd = new SchemaTargetWindow();

			wnd.Owner = App.CurrentMainWindow;
			if (_schemaMap != null)
			{
				wnd.SelectedSystemTarget = _schemaMap.TargetSystem;
				if (wnd.ShowDialog() == true)
				{
					_schemaMap.TargetSystem = wnd.SelectedSystemTarget;
					SetOwnerTabDocModified(true);
				}
			}
		}

		#region Context menu event handling

        /// <summary>
        /// Finds the CtxMenuButton toggle inside the item's template and sets its checked state,
        /// keeping the button in step with whether the item's menu is open.
        /// </summary>
        private void CheckTreeViewItemToggleButon(TreeViewItem tvi, bool check)
        {
            if (tvi != null && tvi.Template != null)
            {
                var tb = tvi.Template.FindName("CtxMenuButton", tvi) as System.Windows.Controls.Primitives.ToggleButton;
                if (tb != null)
                {
                    tb.IsChecked = check;
                }
            }
        }

        /// <summary>
        /// Selects the item and gives it the context menu resource that matches its node kind, with
        /// the item as placement target.
        /// </summary>
        private void SelectContextMenu(TreeViewItem tvi)
        {
            if (tvi != null)
            {
                tvi.IsSelected = true;
                var node = tvi.DataContext as SchemaNode;
                if (node != null)
                {
                    ContextMenu cm = null;
                    switch (node.NodeType)
                    {
                        case ESchemaNodeType.Element:
                            cm = FindResource("CtxMenuElem") as ContextMenu;
                            break;
                        case ESchemaNodeType.Attribute:
                            cm = FindResource("CtxMenuAttr") as ContextMenu;
                            break;
                    }
                    cm.PlacementTarget = tvi;
                    tvi.ContextMenu = cm;
                }
            }
        }

        #endregion

        #region Command handlers

        /// <summary>
        /// Returns the neighbour of node one step forward or backward in document order, where an
        /// element's attributes come before its child elements, depth first. For root r with
        /// attribute a and children e1, which has attribute b, and e2, forward steps give r, a, e1,
        /// b, e2. Null means there is no further node in that direction.
        /// </summary>
        private SchemaNode FindNodeOne(SchemaNode node, bool findDown)
		{
			if (findDown)
			{
				switch (node.NodeType)
				{
					case ESchemaNodeType.Element:
						{
							var asElement = node as SchemaElement;
							// An element's first child node comes first going forward, whether
							// attribute or element.
							if (asElement.FirstChildNode != null)
							{
								return asElement.FirstChildNode;
							}
							else if (IsNodeElement(node.NextNode))
							{
								return node.NextNode;
							}
							// No children and no following sibling element: continue with the next
							// element after the nearest ancestor that has one.
							var nextElem = FindNextElementDown(node);
							if (nextElem != null)
							{
								return nextElem;
							}
							break;
						}
					case ESchemaNodeType.Attribute:
						{
							// After an attribute comes the next sibling node, then the parent's
							// first child element, then the next element higher up.
							if (node.NextNode != null)
							{
								return node.NextNode;
							}
							else if (node.ParentElement.FirstChildElement != null)
							{
								return node.ParentElement.FirstChildElement;
							}
							var nextElem = FindNextElementDown(node);
							if (nextElem != null)
							{
								return nextElem;
							}
							break;
						}
				}
			}
			else
			{
                switch (node.NodeType)
                {
                    case ESchemaNodeType.Element:
                        {
                            // Going backwards, an element preceded by an attribute steps to that
                            // attribute.
                            if (IsNodeAttribute(node.PreviousNode))
                            {
                                return node.PreviousNode;
                            }
                            else if (IsNodeElement(node.PreviousNodeType))
                            {
                                // A preceding sibling element is entered from its end: the last
                                // node of its subtree comes just before this element.
                                return GetLastNode(node.PreviousNode as SchemaElement);
                            }
                            else if (node.ParentElement != null && node.ParentElement.NodeType != ESchemaNodeType.Document)
                            {
                                // A first child steps up to its parent, but never to the document
                                // node, so backward traversal stops at the root element.
                                return node.ParentElement;
                            }
                            break;
                        }
                    case ESchemaNodeType.Attribute:
                        {
                            if (node.PreviousNode != null)
                            {
                                return node.PreviousNode;
                            }
                            // A first attribute steps back to its own element.
                            return node.ParentElement;
                        }
                }
			}
			return null;
		}

		/// <summary>
		/// Moves node one step up or down, possibly into a neighbouring element or out to its
		/// grandparent. The target index starts at -10, which means no move; -1 means append at the
		/// end of the target's nodes, and any other value is an insert position. Attributes are
		/// moved by index within their element; for attributes x, y, moving x down takes y's index
		/// 1, removes x and inserts at 1, giving y, x.
		/// </summary>
		private void MoveNodeOne(SchemaNode node, bool moveDown)
        {
            int selIndex = -10;
            SchemaElement parentElem = node.ParentElement;
            if (moveDown)
            {
                switch (node.NodeType)
                {
                    case ESchemaNodeType.Element:
                        {
                            // A following sibling element receives the node as its first child
                            // element, after its attributes; if it has no child element, IndexOf
                            // yields -1 and the node is appended.
                            if (IsNodeElement(node.NextNodeType))
                            {
                                parentElem = (SchemaElement)node.NextNodeType;
                                selIndex = parentElem.Nodes.IndexOf(parentElem.FirstChildElement);
                            }
                            else 
                            {
                                // The last child moves out, to just after its parent in the
                                // grandparent's nodes.
                                parentElem = parentElem.ParentElement;
                                selIndex = parentElem.Nodes.IndexOf(node.ParentElement) + 1;
                            }
                            break;
                        }
                    case ESchemaNodeType.Attribute:
                        {
                            if (node.NextNodeType != null)
                            {
                                selIndex = parentElem.Nodes.IndexOf(node.NextNodeType);
                            }
                            else if (node.ParentElement.FirstChildElement != null)
                            {
                                // The last attribute of an element with child elements becomes the
                                // first node of its first child element.
                                parentElem = node.ParentElement.FirstChildElement;
                                selIndex = 0;
                            }
                            else
                            {
                                // Otherwise it moves into the next element found further down,
                                // which is left unchanged when none exists; selIndex then stays at
                                // -10 and nothing moves.
                                if ((parentElem = FindNextElementDown(node)) != null)
                                {
                                    selIndex = 0;
                                }
                            }
                            break;
                        }
                }
            }
            else
            {
                switch (node.NodeType)
                {
                    case ESchemaNodeType.Element:
                        {
                            // An element with a preceding sibling element becomes that sibling's
                            // last child.
                            if (IsNodeElement(node.PreviousNodeType))
                            {
                                parentElem = (SchemaElement)node.PreviousNodeType;
                                selIndex = -1;
                            }
                            else if (IsNodeElement(node.ParentElement.ParentElement))
                            {
                                // A first child element moves out to just before its parent in the
                                // grandparent, provided that grandparent is an element.
                                parentElem = node.ParentElement.ParentElement;
                                selIndex = parentElem.Nodes.IndexOf(node.ParentElement);
                            }
                            break;
                        }
                    case ESchemaNodeType.Attribute:
                        {
                            if (node.PreviousNodeType != null)
                            {
                                // An attribute with a preceding sibling swaps with it: for y in x,
                                // y the index of x is 0, y is removed and inserted at 0, giving y,
                                // x.
                                selIndex = parentElem.Nodes.IndexOf(node.PreviousNodeType);
                            }
                            else if (IsNodeElement(node.ParentElement.PreviousNodeType))
                            {
                                // A first attribute moves up to the end of the parent's preceding
                                // sibling element, or else to the end of the grandparent when the
                                // parent is not the root.
                                parentElem = (SchemaElement)node.ParentElement.PreviousNodeType;
                                selIndex = -1;
                            }
                            else if (!IsNodeRoot(node.ParentElement))
                            {
                                parentElem = node.ParentElement.ParentElement;
                                selIndex = -1;
                            }
                            break;
                        }
                }
            }

            if (selIndex > -10)
            {
                // An attribute landing in a different element that already has one with the same
                // name and namespace is refused with a message and not moved.
                if (IsNodeAttribute(node) && parentElem != node.ParentNode && parentElem.HasAttribute(node.NodeName, node.Namespace))
                {
                    DenyAttrDrop(node, parentElem);
                    return;
                }
                
                // The old container is deselected before the node is detached, and the moved node
                // is selected again at its new place.
                xmlTree.SelectedContainer.IsSelected = false;
                node.ParentElement.Nodes.Remove(node);
                if (selIndex >= 0)
                {
                    parentElem.Nodes.Insert(selIndex, node);
                }
                else
                {
                    parentElem.Nodes.Add(node);
                }
                xmlTree.SelectNode(node, true);
                xmlTree.InvalidateVisual();
            }
        }

        private SchemaElement FindPrevElementUp(SchemaNode node)
        {
            while (node.ParentNode != null)
            {
                if (IsNodeElement(node.ParentElement.PreviousNodeType))
                {
                    return node.ParentElement.PreviousNodeType as SchemaElement;
                }
                node = node.ParentElement;
            }
            return null;
        }

        /// <summary>
        /// Climbs from node through its ancestors and returns the first ancestor's following
        /// sibling that is an element, or null at the top.
        /// </summary>
        private static SchemaElement FindNextElementDown(SchemaNode node)
        {
            while (node.ParentNode != null)
            {
                if (IsNodeElement(node.ParentElement.NextNodeType))
                {
                    return node.ParentElement.NextNodeType as SchemaElement;
                }
                node = node.ParentElement;
            }
            return null;
        }

        /// <summary>
        /// Shows an error naming the attribute and the element that already has an attribute of
        /// that name.
        /// </summary>
        private void DenyAttrDrop(SchemaNode node, SchemaElement parentElement)
        {
            Window owner = Window.GetWindow(this);
            string strMsg = String.Format(Properties.Resources.MsgSchemaAttrExists,
                                     node.FormatName(), parentElement.FormatName());
            MessageBox.Show(owner, strMsg, Properties.Resources.CaptionSchemaNodeMove, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// An up move needs a preceding neighbour or a parent below the root level; document nodes
        /// never move.
        /// </summary>
        private static bool CanMoveNodeUpOne(SchemaNode node)
        {
            return node != null && node.NodeType != ESchemaNodeType.Document &&
                (node.PreviousNodeType != null || !IsNodeRoot(node.ParentElement));
        }

		/// <summary>
		/// Mirrors the branches of MoveNodeOne's downward case, so the command is enabled where a
		/// downward move has a target; node kinds other than element and attribute cannot move.
		/// </summary>
		public static bool CanMoveNodeDownOne(SchemaNode node)
		{
			if (node != null)
			{
				switch (node.NodeType)
				{
					case ESchemaNodeType.Element:
						return node.NextNodeType != null || !IsNodeRoot(node.ParentElement);
					case ESchemaNodeType.Attribute:
						return node.NextNodeType != null || node.ParentElement.FirstChildElement != null ||
							FindNextElementDown(node) != null;
				}
			}
			return false;
		}

		private static bool IsNodeElement(SchemaNode node)
        {
            return node != null && node.NodeType == ESchemaNodeType.Element;
        }

        private static bool IsNodeAttribute(SchemaNode node)
        {
            return node != null && node.NodeType == ESchemaNodeType.Attribute;
        }

		/// <summary>
		/// True for the last attribute of its element, the one after which elements may be dropped.
		/// </summary>
		private static bool IsNodeLastAttr(SchemaNode node)
        {
            return node != null && node.NodeType == ESchemaNodeType.Attribute && node.ParentElement.LastAttribute == node;
        }

		/// <summary>
		/// True for the first child element of its parent, the one before which attributes may be
		/// dropped.
		/// </summary>
		private static bool IsNodeFirstElem(SchemaNode node)
        {
            return node != null && node.NodeType == ESchemaNodeType.Element && node.ParentElement.FirstChildElement == node;
        }

		/// <summary>
		/// A root is a node without a parent or one directly under the document node.
		/// </summary>
		private static bool IsNodeRoot(SchemaNode node)
        {
            return node != null && (node.ParentNode == null || node.ParentElement.NodeType == ESchemaNodeType.Document);
        }

        #endregion

        #region Clicks on context menu items

        /// <summary>
        /// The context-menu handlers below delegate to the matching action and mark the routed
        /// command handled.
        /// </summary>
        private void MassMapping_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            MassMap();
            e.Handled = true;
        }

		private void ImportXML_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			ImportXML();
			e.Handled = true;
		}

		private void NewRoot_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            NewRoot();
            e.Handled = true;
        }

        private void ExportSchema_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ExportSchema();
            e.Handled = true;
        }

        private void ImportSchema_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ImportSchema();
            e.Handled = true;
        }

        private void AddAttribute_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            NewAttribute(xmlTree.SelectedItem as SchemaElement);
            e.Handled = true;
        }

        private void AddElement_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            NewElement(xmlTree.SelectedItem as SchemaElement);
            e.Handled = true;
        }

        /// <summary>
        /// Deletion acts on the selected container, whose node provides the text of the
        /// confirmation message.
        /// </summary>
        private void DeleteItem_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DeleteItem(xmlTree.SelectedContainer);
            e.Handled = true;
        }

		private void DeleteItem_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = xmlTree.SelectedContainer != null;
			e.Handled = true;
		}

		private void Properties_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            EditNode(xmlTree.SelectedItem as SchemaNode);
            e.Handled = true;
        }

        /// <summary>
        /// Right-clicking selects the enclosing tree item and attaches the menu for its node kind
        /// before the menu opens.
        /// </summary>
        private void treeItem_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem tvi = Calrerix.Studio.Core.UIHelper.FindParent<TreeViewItem>(e.Source as DependencyObject);
            SelectContextMenu(tvi);
            e.Handled = true;
        }

        /// <summary>
        /// Double-clicking opens the properties dialog for the selected node.
        /// </summary>
        private void treeItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount >= 2)
            {
                SchemaNode node = xmlTree.SelectedItem as SchemaNode;
                if (node != null)
                {
                    EditNode(node);
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// The toggle button next to an item opens or closes that item's context menu in line with
        /// its own checked state.
        /// </summary>
        private void CtxMenuButton_Click(object sender, RoutedEventArgs e)
        {
            TreeViewItem tvi = Calrerix.Studio.Core.UIHelper.FindParent<TreeViewItem>(e.Source as DependencyObject);
            SelectContextMenu(tvi);
            var tb = sender as System.Windows.Controls.Primitives.ToggleButton;
            tvi.ContextMenu.IsOpen = tb.IsChecked.Value;
            e.Handled = true;
        }

        /// <summary>
        /// Closing or opening the menu resets or sets the toggle, so the button stays in step with
        /// menu state however the menu was dismissed.
        /// </summary>
        private void ContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            TreeViewItem tvi = (sender as ContextMenu).PlacementTarget as TreeViewItem;
            CheckTreeViewItemToggleButon(tvi, false);
            e.Handled = true;
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            TreeViewItem tvi = (sender as ContextMenu).PlacementTarget as TreeViewItem;
            CheckTreeViewItemToggleButon(tvi, true);
            e.Handled = true;
        }

        /// <summary>
        /// The move handlers leave the event unhandled; availability comes from the CanExecute
        /// handlers bound in the constructor.
        /// </summary>
        private void MoveNodeUp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SchemaNode node = xmlTree.SelectedItem as SchemaNode;
            MoveNodeOne(node, false);
        }

        private void MoveNodeUp_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            SchemaNode node = xmlTree.SelectedItem as SchemaNode;
            e.CanExecute = CanMoveNodeUpOne(node);
        }

        private void MoveNodeDown_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SchemaNode node = xmlTree.SelectedItem as SchemaNode;
            MoveNodeOne(node, true);
        }

        private void MoveNodeDown_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            SchemaNode node = xmlTree.SelectedItem as SchemaNode;
            e.CanExecute = CanMoveNodeDownOne(node);
        }

        /// <summary>
        /// Raised by the shown map; rebinding picks up the reloaded nodes and resets search state.
        /// </summary>
        private void schemaMap_Loaded(object sender, EventArgs e)
        {
            BindItemsSource();
        }

        /// <summary>
        /// Decides whether dragged nodes may land on the target, and with which effect. Effects
        /// start at None, so every early return rejects the drop. Above or Under means placing
        /// among siblings, anything else means dropping into the target. A move also requires the
        /// same owner schema and no element dropped into itself or its own subtree; a copy is
        /// accepted once the placement checks pass.
        /// </summary>
        private void xmlTree_ValidateDragTarget(object sender, ValidateDragEventArgs e)
        {
            FrameworkElement feTarget = e.Target as FrameworkElement;
            DragDropEffects effects = e.Effects;
            e.Effects = DragDropEffects.None;

            if(feTarget == null)
            {
                return;
            }

            ISelectableTreeNode[] draggedNodes = e.Data.GetData(typeof(ISelectableTreeNode[])) as ISelectableTreeNode[];
            if (draggedNodes == null || draggedNodes.Length == 0)
            {
                return;
            }

            SchemaNode targetNode = feTarget.DataContext as SchemaNode;
            if(targetNode == null)
            {
                return;
            }

            // The scan stops as soon as both attributes and elements are seen; a mixed drag cannot
            // be placed among siblings.
            if(e.Place == DragAdornerPlace.Above || e.Place == DragAdornerPlace.Under)
            {
                bool hasAttr = false;
                bool hasElem = false;
                foreach (SchemaNode node in draggedNodes)
                {
                    if (node.NodeType == ESchemaNodeType.Attribute)
                    {
                        hasAttr = true;
                        if (hasElem)
                        {
                            break;
                        }
                    }
                    else if (node.NodeType == ESchemaNodeType.Element)
                    {
                        hasElem = true;
                        if (hasAttr)
                        {
                            break;
                        }
                    }
                }

                if(hasAttr && hasElem)
                {
                    return;
                }

                // Nodes cannot be placed next to a selected node, which is part of what is being
                // dragged, nor next to a root.
                if(targetNode.IsSelected || IsNodeRoot(targetNode))
                {
                    return;
                }

                // Elements may sit beside an attribute only directly under the last attribute,
                // keeping every attribute ahead of the elements.
                if(hasElem && IsNodeAttribute(targetNode))
                {
                    if(e.Place != DragAdornerPlace.Under || !IsNodeLastAttr(targetNode))
                    {
                        return;
                    }
                }

                // Attributes may sit beside an element only directly above the first element.
                if(hasAttr && IsNodeElement(targetNode))
                {
                    if(e.Place != DragAdornerPlace.Above || !IsNodeFirstElem(targetNode))
                    {
                        return;
                    }
                }
            }
            else
            {
                // Dropping into an attribute is refused because attributes cannot hold children.
                if(targetNode.NodeType == ESchemaNodeType.Attribute)
                {
                    return;
                }
            }

            if(effects == DragDropEffects.Move)
            {
                foreach (SchemaNode node in draggedNodes)
                {
                    if (node.OwnerSchema != targetNode.OwnerSchema)
                    {
                        return;
                    }

                    // An element dropped into itself or one of its descendants would cut its
                    // subtree out of the tree.
                    if (IsNodeElement(node) && targetNode.IsSelfOrDescendantOf(node))
                    {
                        return;
                    }
                }
                e.Effects = DragDropEffects.Move;
            }
            else if(effects == DragDropEffects.Copy)
            {
                e.Effects = DragDropEffects.Copy;
            }
            // Handled is set only on the accepted paths; rejected paths return before it with
            // Effects left at None.
            e.Handled = true;
        }

        /// <summary>
        /// Final check when nodes are dropped: an attribute is refused if the receiving element
        /// already has another attribute with the same name and namespace. Finding the dragged
        /// attribute itself is allowed, so reordering within one element passes.
        /// </summary>
        private void xmlTree_ValidateDrop(object sender, ValidateDropEventArgs e)
        {
            SchemaElement curElem = e.ParentNode as SchemaElement;

            foreach (SchemaNode node in e.Nodes)
            {
                if(IsNodeAttribute(node))
                {
                    SchemaAttribute attr = curElem.GetAttribute(node.NodeName, node.Namespace);
                    if (attr != null && attr != node)
                    {
                        DenyAttrDrop(node, curElem);
                        e.IsValid = false;
                        return;
                    }
                }
            }

        }
        #endregion

        #endregion

        private void SetTarget_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SetTargetSystem();
            e.Handled = true;
        }

		/// <summary>
		/// Opens the search box directly, without the root check that FindText makes.
		/// </summary>
		private void Find_Executed(object sender, ExecutedRoutedEventArgs e)
		{
            searchBox.Open();
            e.Handled = true;
        }

		private void FindNext_Executed(object sender, ExecutedRoutedEventArgs e)
		{
            FindNextText();
            e.Handled = true;
        }

		/// <summary>
		/// Enables map-level commands whenever a map is shown, even an empty one.
		/// </summary>
		internal void SchemaAction_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = _schemaMap != null;
			e.Handled = true;
		}

        /// <summary>
        /// Enables commands that need a root element to act on.
        /// </summary>
        private void SchemaRootAction_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _schemaMap != null && _schemaMap.RootElement != null;
            e.Handled = true;
        }

        /// <summary>
        /// Marks double-clicks on the non-header part of an item handled, so they go no further
        /// along the event route.
        /// </summary>
        private void nonHeaderTreeItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (e.ClickCount == 2)
				e.Handled = true;
		}

		private void SearchBox_Previous(object sender, RoutedEventArgs e)
		{
            FindPrevText();
        }

		private void SearchBox_Next(object sender, RoutedEventArgs e)
		{
            FindNextText();
        }

		/// <summary>
		/// Returns keyboard focus to the tree after the search box closes, so arrow keys move
		/// through the schema again.
		/// </summary>
		private void SearchBox_Closed(object sender, RoutedEventArgs e)
		{
            xmlTree.Focus();
        }
	}
}
