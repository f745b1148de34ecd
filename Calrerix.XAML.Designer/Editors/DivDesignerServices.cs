/*
 * Tracks which elements of a DivDesignerControl page are registered, selected and focused, and
 * drives moving, resizing, aligning, copying, pasting and deleting them. Registration fills
 * _itemsAll with a SelectAdornerDiv per element, or null for IDesignerComponent elements, which
 * the component panel shows instead. Selection is the subset held in _itemsSelected, and one focus
 * item swaps its select adorner for a ResizingAdornerDiv. The mouse handlers attached in the
 * constructor share a DragInfo: a press records a start point, and movement past the system drag
 * distance starts either an element drag or a rectangle selection, which the release ends through
 * DragFinish or DragSelectFinish. Key presses map to moves, resizes, focus cycling and property
 * edits, and most edits go through the client's undo registration methods, while clipboard copy
 * stores elements as XAML strings and paste parses them back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml;
using Calrerix.Controls.Design;
using Calrerix.Forms.Silverlight.Controls;
using Calrerix.Studio.Core;
using Calrerix.Studio.Core.Debugging;
using Calrerix.Studio.Core.Designers;
using Calrerix.Studio.Core.UndoRedo;
using Calrerix.Studio.Core.XAML;
using Calrerix.Studio.Core.XmlSchema;
using Calrerix.XAML.Designer.Controls;
using Calrerix.XAML.Designer.Editors.Adorners;
using Calrerix.XAML.Designer.Properties;
using Cursors = Calrerix.Studio.Core.Designers.Cursors;

namespace Calrerix.XAML.Designer.Editors
{
    //******************************************************************************************
    // class DivDesignerServices
    //******************************************************************************************
    public class DivDesignerServices : CommonDesignerServices
    {
        /// <summary>
        /// Used in client_PreviewKeyDown: Shift+Alt with an arrow key multiplies the one-unit step
        /// by this value, so Shift+Alt+Right widens every selected control by 10 rather than 1.
        /// </summary>
        private const Int32 RESIZE_ALT_MULTIPLIER = 10;
        /// <summary>
        /// Half the thickness of the drop indicator built by CalculateDropRect. The bar starts 5
        /// units before the edge it marks and gets a width of twice this value, 10 units, so it
        /// straddles that edge.
        /// </summary>
        private const Double DROPRECT_WIDTH_HALF = 5;

        /// <summary>
        /// Clipboard format under which CopyToClipboard stores a string array of serialized XAML
        /// elements. GetElementsFromClipboard looks for this format before any other.
        /// </summary>
        internal const String CLIPBOARD_ELEMENT_LIST = "CALRERIX.DIV_Designer.ElementList";
        internal const String CLIPBOARD_METADATA_LIST = "CALRERIX.DIV_Designer.MetadataList";
        internal const String MAPPING_ELEM = "CALRERIX.DIV_Designer.ElementMapping";
        /// <summary>
        /// Attribute that CopyElement writes on each schema-mapping XML element. It holds the
        /// slash-separated node path built by BuildSchemaNodePath.
        /// </summary>
        internal const String MAPPING_ELEM_NODEPATH = "NodePath";

        // reflection cache
        private static readonly System.Reflection.PropertyInfo _piVisualOffset =
            typeof(UIElement).GetProperty("VisualOffset", BindingFlags.Instance | BindingFlags.NonPublic);

        // client reference
        private DivDesignerControl _client;

        // mouse status
        private Boolean _isDown;

        // adorners
        private DivRectSelectAdorner _rectSelectAdorner;
        /// <summary>
        /// Element whose adorner shows the highlight set through HilightedItem. The setter clears
        /// the previous highlight before it sets a new one, so this property keeps at most one
        /// element highlighted.
        /// </summary>
        private FrameworkElement _hilightedItem;

        // drag/select
        private DragInfo _drag = new DragInfo
        {
            ChildIndex = -1
        };

        // registered elements
        private FrameworkElement _clickItem;
        /// <summary>
        /// Resizing adorner of the canvas focus item. It takes the place of that item's select
        /// adorner in the adorner layer and is also stored as the item's value in _itemsSelected,
        /// while _itemsAll keeps the original select adorner so it can be restored by
        /// ClearFocusItem.
        /// </summary>
        private ResizingAdornerDiv _focusAdorner;
        /// <summary>
        /// Borderless adorner over the page panel, built by CreatePageAdorner. It draws the drop
        /// indicator while the drag target is the page panel itself, which has no entry in
        /// _itemsAll.
        /// </summary>
        private SelectAdornerDiv _pageAdorner;
        /// <summary>
        /// Every registered element mapped to its select adorner, nested elements included.
        /// IDesignerComponent elements are stored with a null value, so code that reads values must
        /// allow for null.
        /// </summary>
        private Dictionary<FrameworkElement, SelectAdornerDiv> _itemsAll;       // all add controls
        /// <summary>
        /// Selected canvas elements only; component panel items keep their own selection flags. The
        /// focus item's value here is its resizing adorner, not the adorner from _itemsAll.
        /// </summary>
        private Dictionary<FrameworkElement, SelectAdornerDiv> _itemsSelected;  // only selected controls
        private Dictionary<FrameworkElement, HideInfo> _itemsHidden;            // hidden controls

        #region --  Properties  --

        /// <summary>
        /// Lazily yields the direct children of the current design panel, skipping GridLayer,
        /// followed by the component panel items. Elements nested inside containers are not
        /// included, although _itemsAll registers them.
        /// </summary>
        public IEnumerable<FrameworkElement> ClientItems
        {
            get
            {
                foreach (FrameworkElement control in _client.CurrentDesignPanel.Children)
                    if (!(control is GridLayer)) yield return control;
                foreach (FrameworkElement control in _client.componentPanel.Items)
                    yield return control;
            }
        }

        /// <summary>
        /// Adds the count of _itemsAll, which includes nested and component entries, to the
        /// component panel's count. FocusNextControl uses it only to return early when the result
        /// is zero.
        /// </summary>
        public Int32 ClientItemsCount
        {
            get
            {
                return _itemsAll.Count + _client.componentPanel.ItemsCount;
            }
        }

        /// <summary>
        /// Yields selected canvas elements other than GridLayer in dictionary order, then the
        /// Element of each selected component panel item. FocusNextSelectedItem and
        /// GetDeleteSelectedInfo walk it in this order.
        /// </summary>
        public override IEnumerable<FrameworkElement> SelectedItems
        {
            get
            {
                foreach (FrameworkElement control in _itemsSelected.Keys)
                    if (!(control is GridLayer)) yield return control;
                foreach (ComponentItem listViewItem in _client.componentPanel.Items)
                    if (listViewItem.IsSelected) yield return listViewItem.Element;
            }
        }

        /// <summary>
        /// Sum of _itemsSelected, GridLayer included, and the component panel's selected count.
        /// Select uses a value above zero to decide that a newly selected element joins the
        /// selection instead of taking focus.
        /// </summary>
        public Int32 ClientSelectedItemsCount
        {
            get
            {
                return _itemsSelected.Count + _client.componentPanel.SelectedItemsCount;
            }
        }

        /// <summary>
        /// Array copy of the selected canvas elements. The property editors iterate it, so changes
        /// to _itemsSelected during an edit cannot break their loops.
        /// </summary>
        public FrameworkElement[] SelectedControls
        {
            get { return _itemsSelected.Keys.ToArray(); }
        }

        public Int32 SelectedControlsCount
        {
            get { return _itemsSelected.Count; }
        }

        public Boolean IsMouseDragging
        {
            get { return _drag.IsDragging; }
        }

        public Boolean IsMouseSelecting
        {
            get { return _drag.IsSelecting; }
        }

        /// <summary>
        /// Returns the canvas focus item if there is one, otherwise the component panel's focused
        /// item. SetFocusItem compares against this to skip a redundant change.
        /// </summary>
        public FrameworkElement FocusedItem
        {
            get
            {
                return _focusItem ?? _client.componentPanel.FocusedItem;
            }
        }

        public FrameworkElement HilightedItem
        {
            get
            {
                return _hilightedItem;
            }
            set
            {
                // Clears the old highlight first. The focus item shows its highlight on the
                // resizing adorner, while other elements use their entry from _itemsAll, which is
                // null for components and is therefore checked.
                if (_hilightedItem != null)
                {
                    if (_hilightedItem == _focusItem)
                    {
                        _focusAdorner.IsHilighted = false;
                    }
                    else
                    {
                        SelectAdornerDiv decorator;
                        if (_itemsAll.TryGetValue(_hilightedItem, out decorator) && decorator != null) decorator.IsHilighted = false;
                    }
                }
                // Only registered elements receive a highlight. An unregistered value is still
                // stored in the field below, but nothing is drawn for it.
                if (value != null && _itemsAll.ContainsKey(value))
                {
                    if (value == _focusItem)
                        _focusAdorner.IsHilighted = true;
                    else
                        _itemsAll[value].IsHilighted = true;
                    // Scrolls the designer so that the newly highlighted element is visible.
                    value.BringIntoView();
                }
                _hilightedItem = value;
            }

        }

        /// <summary>
        /// Sets the highlight on the element's _itemsAll adorner without touching HilightedItem.
        /// For the focus item this is the select adorner rather than the resizing adorner drawn for
        /// it.
        /// </summary>
        internal void SetItemHilighted(FrameworkElement element, Boolean hilight)
        {
            SelectAdornerDiv decorator;
            if (_itemsAll.TryGetValue(element, out decorator))
                decorator.IsHilighted = hilight;
        }

        /// <summary>
        /// Insertion index last computed by CalculateDropRect. It is -1 when no index was chosen;
        /// MoveControl appends in that case.
        /// </summary>
        public Int32 DropTargetChildIndex
        {
            get { return _drag.ChildIndex; }
        }

        /// <summary>
        /// Container and panel found under the cursor during the last drag move and stored by
        /// SetDropTargetRect. DragFinish hands it to the move and paste undo registrations.
        /// </summary>
        internal ContainerPanelInfo LastDragDropTarget
        {
            get { return _drag.DropTarget; }
            set { _drag.DropTarget = value; }
        }

        /// <summary>
        /// Keeps control names unique: Unregister and Delete remove names, and PasteElementCore
        /// renames a pasted control whose name is already present.
        /// </summary>
        public Calrerix.Studio.Core.UniqueNamesCache NamesCache { get; set; }

        #endregion

        //--------------------------------------------------------------------------------

        public IList<ControlLocationInfo> GetClientSelectedItemsWithMapping(bool includeMapping)
        {
            // Capacity comes from ClientSelectedItemsCount. Canvas elements come first, GridLayer
            // skipped, with schema mappings looked up only when includeMapping is true.
            var result = new List<ControlLocationInfo>(this.ClientSelectedItemsCount);
            foreach (var item in _itemsSelected.Keys)
            {
                if (!(item is GridLayer))
                {
                    var cli = new ControlLocationInfo(item);
                    if (includeMapping)
                        cli.SchemaMappings = _client.SchemaMap.FindMappings(item);
                    result.Add(cli);
                }
            }

            // Counts every component item, selected or not, so each selected one is tagged with
            // its position in the panel; with items 0 and 2 selected, the entries get ChildIndex 0
            // and 2.
            Int32 divListChildIndex = 0;
            foreach (ComponentItem listViewItem in _client.componentPanel.Items)
            {
                if (listViewItem.IsSelected)
                {
                    result.Add(new ControlLocationInfo(listViewItem.Element) { ChildIndex = divListChildIndex });
                }
                divListChildIndex++;
            }

            return result;
        }

        //--------------------------------------------------------------------------------

        public ControlLocationInfo[] GetClientTopSelectedItemsOnly()
        {
            // Keeps only selected elements for which IsElementAnyParentSelected finds no selected
            // ancestor within the design panel, so a selected container and its selected child
            // become one entry. Results are sorted by VisualTreeLevel, then ChildIndex. Component
            // items are absent because they are not in _itemsSelected.
            var designPanel = _client.CurrentDesignPanel;
            return _itemsSelected.Keys
                .Where(fe => { return !IsElementAnyParentSelected(fe, designPanel); })
                .Select(fe => { return new ControlLocationInfo(fe); })
                .OrderBy(m => m.VisualTreeLevel).ThenBy(m => m.ChildIndex)
                .ToArray();
        }

        //--------------------------------------------------------------------------------

        public DivDesignerServices(DivDesignerControl clientControl)
        {
            if (clientControl == null) throw new ArgumentNullException("clientControl");
            // Clearing FocusVisualStyle stops WPF from drawing its keyboard focus rectangle around
            // the designer control.
            _client = clientControl; _client.FocusVisualStyle = null;
            _itemsAll = new Dictionary<FrameworkElement, SelectAdornerDiv>();
            _itemsSelected = new Dictionary<FrameworkElement, SelectAdornerDiv>();
            _itemsHidden = new Dictionary<FrameworkElement, HideInfo>();

            // Mouse handlers are attached as Preview (tunneling) handlers on designGrid, so the
            // designer sees presses, releases and moves before the designed controls do and can
            // mark them handled.
            _client.componentPanel.ComponentItemClicked += clientComponentPanel_ComponentItemClicked;
            FrameworkElement client = _client.designGrid;
            client.PreviewMouseLeftButtonDown += client_PreviewMouseLeftButtonDown;
            client.PreviewMouseLeftButtonUp += client_PreviewMouseLeftButtonUp;
            client.PreviewMouseMove += client_PreviewMouseMove;
            // Presses that reach designGrid's parent are re-raised by
            // clientParent_PreviewMouseLeftButtonDown. These handlers are attached only if
            // designGrid already has a parent when this constructor runs.
            if (client.Parent != null)
            {
                var parentDesigner = client.Parent as FrameworkElement;
                parentDesigner.PreviewMouseLeftButtonDown += clientParent_PreviewMouseLeftButtonDown;
                parentDesigner.PreviewMouseLeftButtonUp += clientParent_PreviewMouseLeftButtonUp;
            }

            // Key handlers go on the designer control itself; DragStart and DragMove focus it so
            // that Ctrl presses during a drag reach these handlers.
            _client.PreviewKeyDown += client_PreviewKeyDown;
            _client.PreviewKeyUp += client_PreviewKeyUp;

            // A fresh names cache is created here; RegisterPage does not reset it.
            NamesCache = new UniqueNamesCache("base");
        }

        //--------------------------------------------------------------------------------

        public void RefreshAdorner(FrameworkElement element)
        {
            // Re-adds a registered element's select adorner when it is no longer in any adorner
            // layer, for example after MoveControl reparents a container. An element that is not
            // loaded yet gets a one-shot Loaded handler instead.
            if (_itemsAll.TryGetValue(element, out var decorator))
            {
                if (element.IsLoaded)
                {
                    if (decorator.Parent == null)
                    {
                        // The add runs through Task.Run and then Dispatcher.Invoke at Loaded
                        // priority, so it happens after pending layout on the UI thread.
                        Task.Run(() =>
                        {
                            _client.Dispatcher.Invoke(() =>
                            {
                                var adornerLayer = _client.CurrentPageAdornerLayer ?? AdornerLayer.GetAdornerLayer(element);
                                if (adornerLayer == null) return;
                                // The checks are repeated inside the queued work because the
                                // adorner or the focus may change before it runs; the focus item
                                // must keep its resizing adorner instead.
                                if (decorator.Parent == null && element != _focusItem)
                                {
                                    adornerLayer.Add(decorator);
                                }
                                decorator.UpdateLayout();
                            }, System.Windows.Threading.DispatcherPriority.Loaded);
                        });
                    }
                }
                else
                {
                    // Element_Loaded removes this subscription when it fires and then adds the
                    // adorner.
                    element.Loaded += Element_Loaded;
                }
            }
        }

        //--------------------------------------------------------------------------------

        public void Register(FrameworkElement element)
        {
            // A null element or a second registration of the same element does nothing, which lets
            // overlapping recursive calls from RegisterPanel and PasteElementCore meet safely.
            if (element != null && !_itemsAll.ContainsKey(element))
            {
                // Components get a null adorner and no child registration, since the component
                // panel shows them.
                if (element is IDesignerComponent)
                {
                    _itemsAll[element] = null;
                }
                else
                {
                    // CreateAddSelectAdorner stores the adorner in _itemsAll and queues its
                    // addition to the layer. SetAdornerInfo then labels it with the schema nodes
                    // found for the element's name.
                    var adorner = CreateAddSelectAdorner(element);
                    this.SetAdornerInfo(adorner, element);

                    // register children - Panel
                    Panel panel = element as Panel;
                    // Recursion reaches the children of a Panel, or those of a design container's
                    // active designer layer, so registering a root registers its whole subtree.
                    // RegisterPanel throws if that layer is null.
                    if (panel != null)
                    {
                        RegisterPanel(panel);
                    }
                    else
                    {
                        IDesignControlsContainer container = element as IDesignControlsContainer;
                        if (container != null)
                        {
                            RegisterPanel(container.GetActiveDesignerLayer());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the previous page adorner from its layer, registers every child of the page's
        /// design panel, and only then builds a new page adorner and a rectangle-select adorner for
        /// that panel.
        /// </summary>
        public void RegisterPage(NDFormPage page)
        {
            if (_pageAdorner != null) {
                RemoveAdorner(_pageAdorner);
            }

            // GetPageDesignPanel maps the page to the panel that hosts its controls; the same
            // panel is handed to CreatePageAdorner below.
            var panel = _client.GetPageDesignPanel(page);
            foreach (FrameworkElement item in panel.Children)
            {
                Register(item);
            }

            CreatePageAdorner(panel);
        }

        /// <summary>
        /// Registers each child, and for each design container also registers whatever
        /// EnumerateElements yields; entries already reached through Register's own recursion are
        /// skipped by its ContainsKey check.
        /// </summary>
        public void RegisterPanel(Panel panel)
        {
            if (panel != null)
            {
                foreach (FrameworkElement item in panel.Children)
                {
                    Register(item);

                    // Register has already walked the container's active designer layer; this
                    // extra pass makes sure elements enumerated by the container are registered
                    // too.
                    var container = item as IDesignControlsContainer;
                    if (container != null)
                    {
                        DebugWindow.WriteLine("Registering children of Container '" + item.Name + "'");
                        foreach (var innerItem in container.EnumerateElements())
                        {
                            DebugWindow.WriteLine("\tRegistering child of Container '" + innerItem.Name + "'");
                            Register(innerItem);
                        }
                    }
                }
            }
            else
            {
				// Reached when a caller passes null, including Register for a container whose
				// active designer layer is null.
				throw new Exception("RegisterPanel - NULL !");
            }
        }

        /// <summary>
        /// Unregisters children depth-first before the element itself, so nested adorners leave the
        /// layer before their parent's entry is dropped.
        /// </summary>
        public void Unregister(FrameworkElement element)
        {
            if (element != null)
            {
                if (_itemsAll.ContainsKey(element))
                {
                    // Checks for a design container before a Panel, the reverse of Register; an
                    // element that is both is cleared through EnumerateElements.
                    var container = element as IDesignControlsContainer;
                    if (container != null)
                    {
                        foreach (var item in container.EnumerateElements()) Unregister(item);
                    }
                    else
                    {
                        Panel panel = element as Panel;
                        if (panel != null)
                        {
                            foreach (FrameworkElement item in panel.Children) Unregister(item);
                        }
                    }


                    // Removes the adorner from its layer, then drops both the selection and the
                    // registration entries; RemoveAdorner ignores the null entry of a component.
                    RemoveAdorner(_itemsAll[element]);
                    _itemsSelected.Remove(element);
                    _itemsAll.Remove(element);

                    // If the element had focus, its resizing adorner is removed, the focus is
                    // cleared and the property grid is emptied.
                    if (element == _focusItem)
                    {
                        RemoveAdorner(_focusAdorner);
                        _focusItem = null;
                        _focusAdorner = null;
                        _client.ShowProperties(null);
                    }
                }

                // The name is removed from the cache even when the element was not registered.
                NamesCache.Remove(element);
            }
        }

        public void UnregisterAll()
        {
            // The highlight is cleared first, while _itemsAll still holds the adorner that shows
            // it.
            HilightedItem = null;

            _itemsSelected.Clear();
            foreach (var elem in _itemsAll) {
                RemoveAdorner(elem.Value);
            }
            _itemsAll.Clear();

            if (_focusAdorner != null) {
                RemoveAdorner(_focusAdorner);
                _focusAdorner = null;
            }
            _focusItem = null;
        }

        //--------------------------------------------------------------------------------

        public void ClearFocusItem(bool keepSelected)
        {
            // Removes the resizing adorner and brings back the select adorner from _itemsAll,
            // which CreateAddSelectAdorner re-adds to the layer on the dispatcher. With
            // keepSelected the item stays in _itemsSelected under that adorner and shows as
            // selected; without it, callers such as DeselectAll remove the item from
            // _itemsSelected themselves.
            if (_focusItem != null)
            {
                RemoveAdorner(_focusAdorner);
                // The dispatcher work queued by CreateAddSelectAdorner checks element !=
                // _focusItem, so the nulling of _focusItem below, which runs before that work,
                // lets the select adorner be re-added.
                var adorner = CreateAddSelectAdorner(_focusItem);
                if (keepSelected)
                    _itemsSelected[_focusItem] = adorner;
                adorner.IsSelected = keepSelected;
            }
            // Both fields are reset even when there was no focus item, so a leftover adorner
            // reference cannot survive.
            _focusAdorner = null;
            _focusItem = null;
        }

        internal override void SetFocusItem(FrameworkElement newFocus, bool keepSelected, bool allowShowProperties = true)
        {
            // Compares with FocusedItem, which also covers a focused component item; setting the
            // same focus again does nothing.
            if (newFocus == this.FocusedItem)
                return;

            var componentItem = newFocus as ComponentItem;
            // A new focus that is not yet selected, neither as a selected component item nor in
            // _itemsSelected, clears all other selection, so a plain click on an unselected
            // element makes it the only one. Clicking a member of a multiple selection keeps the
            // group.
            if (!(componentItem != null && componentItem.IsSelected || newFocus != null && _itemsSelected.ContainsKey(newFocus)))
            {
                if (newFocus != null)
                    DeselectAll(newFocus);
            }

            // clear previous focus item?
            if (this.FocusedItem != null)
            {
                // A focused component item only loses its focus flag; a canvas focus item goes
                // through ClearFocusItem, which keeps or drops its selection according to
                // keepSelected.
                componentItem = this.FocusedItem as ComponentItem;
                if (componentItem != null) // misto editovaneho je nepristupn ova komponenta
					componentItem.IsFocusedItem = false;
				else
					this.ClearFocusItem(keepSelected);
			}

            // set new focus item
            if (newFocus != null)
            {
                // Component items are focused by the component panel; a canvas element swaps its
                // select adorner for a new resizing adorner.
                if (newFocus is ComponentItem)
                {
                    _client.componentPanel.SetFocusItem((newFocus as ComponentItem).Element as IDesignerComponent);
                }
                else
                { 
                    SelectAdornerDiv oldDecorator;
                    if (_itemsAll.TryGetValue(newFocus, out oldDecorator))
                        RemoveAdorner(oldDecorator);

                    // CreateAddResizingAdorner already records the adorner in _itemsSelected; the
                    // assignment two lines below sets the same entry.
                    _focusAdorner = CreateAddResizingAdorner(newFocus);
                    _focusItem = newFocus;
                    _itemsSelected[newFocus] = _focusAdorner;
                }
            }

            // Activating the designer and then showing newFocus, which may be null, keeps the
            // property grid in step with the focus.
            _client.Activate();

            // update props dialog
            _client.ShowProperties(newFocus);
        }

        //--------------------------------------------------------------------------------

        internal override void Select(FrameworkElement element, Boolean allowFocus)
        {
            if (element != null)
            {
                // Component items only receive the selected flag; IDesignerComponent elements are
                // selected through the component panel.
                ComponentItem listViewItem = element as ComponentItem;
                if (listViewItem != null)
                {
                    listViewItem.IsSelected = true;
                }
                else
                {
                    if (!_itemsSelected.ContainsKey(element))
                    {
                        // Canvas elements not yet selected are handled below, and unregistered
                        // canvas elements are ignored.
                        IDesignerComponent component = element as IDesignerComponent;
                        if (component != null)
                        {
                            _client.componentPanel.SelectItem(component);
                        }
                        else
                        {
                            if (_itemsAll.ContainsKey(element))
                            {
                                // If something is already selected, or focus is not allowed, the
                                // element joins the selection with its _itemsAll adorner marked
                                // and added to a layer if missing. Otherwise it takes focus:
                                // Ctrl+click on an element with nothing selected calls this with
                                // allowFocus true and makes that element the focus item.
                                if (this.ClientSelectedItemsCount > 0 || !allowFocus)
                                {
                                    var decorator = _itemsAll[element];
                                    decorator.IsSelected = true;
                                    _itemsSelected[element] = decorator;
                                    if (decorator.Parent == null)
                                    {
                                        AdornerLayer layer = _client.CurrentPageAdornerLayer ?? AdornerLayer.GetAdornerLayer(element);
                                        layer.Add(decorator);
                                    }
                                }
                                else
                                {
                                    SetFocusItem(element, false);
                                }
                            }
                        }
                    }
                    else
                    {
                        // An element that is already selected only has its adorner's flag set
                        // again.
                        _itemsSelected[element].IsSelected = true;
                    }
                }
            }
        }

        public void Deselect(FrameworkElement element)
        {
            if (element != null)
            {
                // Deselecting the focus item moves focus on to another selected item instead of
                // removing it directly.
                if (element == this.FocusedItem)
                {
                    FocusNextSelectedItem();
                }
                else if (_itemsSelected.ContainsKey(element))
                {
                    _itemsSelected[element].IsSelected = false;
                    _itemsSelected.Remove(element);
                }
                else
                {
                    ComponentItem listViewItem = element as ComponentItem;
                    if (listViewItem != null)
                    {
                        listViewItem.IsSelected = false;
                        listViewItem.IsFocusedItem = false;
                    }
                }

                // Refreshes the property grid with the canvas focus item, which may be null.
                _client.ShowProperties(_focusItem);
            }
        }

        public void SelectAll()
        {
            // Only registered canvas elements with a non-null adorner that is not yet marked are
            // added; components and the component panel are left alone.
            foreach (var item in _itemsAll)
            {
                if (item.Value != null && !item.Value.IsSelected)
                {
                    item.Value.IsSelected = true;
                    _itemsSelected[item.Key] = item.Value;
                }
            }

            // With no focus item, the first selected key becomes focus. It is already in
            // _itemsSelected, so SetFocusItem keeps the rest of the selection.
            if (_focusItem == null)
			{ 
				foreach (var item in _itemsSelected.Keys)
				{
				    SetFocusItem(item, false);
				    break;
				}
			}
		}

        internal override void DeselectAll(FrameworkElement excludeElement)
        {
            // A component item passed as the exception is handled at the end through the component
            // panel; a canvas element keeps its _itemsAll adorner flag untouched.
            ComponentItem excludeListViewItem = excludeElement as ComponentItem;
            if (_itemsSelected.Count > 0)
            {
                foreach (var item in _itemsSelected)
                {
                    // Clears each adorner's flag except the exception's, then clears the focus and
                    // empties the dictionary.
                    if (item.Key != excludeElement) item.Value.IsSelected = false;
                }
                this.ClearFocusItem(false);
                _itemsSelected.Clear();

                // A canvas element kept as the exception goes back into _itemsSelected with its
                // _itemsAll adorner. With no exception at all, the designer is activated.
                if (excludeListViewItem == null)
                {
                    if (excludeElement != null)
                    {
                        if (_itemsAll.ContainsKey(excludeElement))
                            _itemsSelected[excludeElement] = _itemsAll[excludeElement];
                    }
                    else
                    {
                        _client.Activate();
                    }
                }
            }

            // Runs even when nothing on the canvas was selected. It clears the component panel
            // selection and makes the excepted component item, or null, the focused and only
            // selected item there.
            _client.componentPanel.SelectAll(false);
            _client.componentPanel.FocusedItem = excludeListViewItem;
            if (excludeListViewItem != null)
                excludeListViewItem.IsSelected = true;
        }

        //--------------------------------------------------------------------------------

        internal void MoveControl(IDesignControlsContainer parentContainer, Panel parentPanel, FrameworkElement control, Int32 childIndex)
        {
            // A target container or a target panel is required, and the control itself must not be
            // null.
            if (parentContainer == null && parentPanel == null) throw new ArgumentNullException("container AND panel");
            if (control == null) throw new ArgumentNullException("control");

            if (parentContainer != null)
            {
                // The container path skips a control that is the target itself or is a design
                // container. Otherwise the control leaves its old Panel parent, the outline is
                // told its old index, and AddControl places it, with the outline given the
                // control's new parent panel.
                if (parentContainer != control && !(control is IDesignControlsContainer))
                {
                    Panel oldParentContainer = control.Parent as Panel;
                    if (oldParentContainer != null)
                    {
                        Int32 oldParentIndex = oldParentContainer.Children.IndexOf(control);

                        oldParentContainer.Children.RemoveAt(oldParentIndex);

                        _client.ReportOutlineRemove(oldParentContainer, oldParentIndex);
                    }

                    parentContainer.AddControl(control, childIndex);

                    _client.ReportOutlineAdd(control.Parent as Panel, control, null, childIndex);
                }
            }
            else
            {
                // The panel path removes the control from its old parent before inserting it;
                // DragFinish adjusts the index for this when the old and new parent are the same.
                if (parentPanel != null && parentPanel != control)
                {
                    Panel oldParentPanel = control.Parent as Panel;
                    if (oldParentPanel != null)
                    {
                        Int32 oldParentIndex = oldParentPanel.Children.IndexOf(control);
                        oldParentPanel.Children.RemoveAt(oldParentIndex);
                        _client.ReportOutlineRemove(oldParentPanel, oldParentIndex);
                    }

					// A negative index appends and takes the index returned by Add, so the outline
					// gets the real position: with three children, -1 becomes 3.
					if (childIndex < 0) { childIndex = parentPanel.Children.Add(control); }
					else { parentPanel.Children.Insert(childIndex, control); }

                    _client.ReportOutlineAdd(parentPanel, control, null, childIndex);
                }
            }

            // After a container moves, adorners of children in its active designer layer that are
            // no longer in a layer are re-added by RefreshAdorner.
            IDesignControlsContainer container = control as IDesignControlsContainer;
            if (container != null)
            {
                var panel = container.GetActiveDesignerLayer();
                if (panel != null)
                {
                    foreach (var item in panel.Children)
                    {
                        RefreshAdorner(item as FrameworkElement);
                    }
                }
            }
        }

        //--------------------------------------------------------------------------------

        internal void ShiftChildControl(ControlLocationInfo cli, Int32 offset)
        {
			// Moves an element offset places within its parent, wrapping at both ends. Components,
			// elements without a parent and only children are left unchanged.
			if (cli.Parent != null && !cli.IsComponent)
			{
				Int32 childrenCount = cli.Parent.Children.Count;
				if (childrenCount > 1)
				{
					var newIndex = cli.ChildIndex + offset;
					// The upper wrap is tested against the count before removal and the lower one
					// after. With four children: index 3 plus 1 gives 4, which wraps to 0; index 0
					// minus 1 gives -1, which wraps to 3; index 2 plus 1 gives 3, which is the end
					// of the three-item list left after removal, so the element goes last.
					if (newIndex >= childrenCount) newIndex = 0;
					cli.Parent.Children.Remove(cli.Element);
					if (newIndex < 0) newIndex = childrenCount - 1;
					cli.Parent.Children.Insert(newIndex, cli.Element);
					cli.ChildIndex = newIndex;

					// Re-queues the select adorner for an element that is not the focus item,
					// since moving it in the children collection can detach its adorner.
					if (cli.Element != _focusItem)
						this.CreateAddSelectAdorner(cli.Element);
				}
			}
        }

        //--------------------------------------------------------------------------------

        private Double CalculateRealSize(Double defaultSize, Double lastOffset, Double maxSize, Double minSize)
        {
            // A positive offset clamps to the maximum; a zero or negative one clamps to the
            // minimum when it is not NaN. For a 100-wide control: +10 with MaxWidth 105 gives 105,
            // and -10 with MinWidth 95 gives 95.
            if (lastOffset > 0)
            {
                if (defaultSize > maxSize)
                    return maxSize;
            }
            else
            {
                if (!Double.IsNaN(minSize) && defaultSize < minSize)
                    return minSize;
            }
            return defaultSize;
        }

        public void ResizeSelected(Double offsetX, Double offsetY)
        {
            // Both offsets zero means no change. Otherwise both Width and Height are written from
            // RenderSize, so an offset on one axis also turns the other axis's rendered size into
            // an explicit value.
            if (offsetX != 0 || offsetY != 0)
            {
                _client.BeginPropsUpdate();

                Double realWidth, realHeight;
                foreach (var item in _itemsSelected)
                {
                    FrameworkElement element = item.Key;
                    if (element != null)
                    {
                        // Starts from RenderSize, the laid-out size, so elements with automatic
                        // sizing grow from what is shown; BeginPropsUpdate and EndPropsUpdate
                        // bracket all writes.
                        realWidth = element.RenderSize.Width + offsetX;
                        realHeight = element.RenderSize.Height + offsetY;

                        element.Width = CalculateRealSize(realWidth, offsetX, element.MaxWidth, element.MinWidth);
                        element.Height = CalculateRealSize(realHeight, offsetY, element.MaxHeight, element.MinHeight);
                    }
                }

                _client.EndPropsUpdate();
                _client.ShowProperties(_focusItem);
            }
        }

        public void AlignSelected(AlignMode alignEdge)
        {
            // Does nothing without a canvas focus item. Its Canvas position and rendered size give
            // the reference edge or center for every selected element.
            if (_focusItem != null)
            {
                Double coordL = Canvas.GetLeft(_focusItem);
                Double coordT = Canvas.GetTop(_focusItem);
                Double coordW = _focusItem.RenderSize.Width;
                Double coordH = _focusItem.RenderSize.Height;

                _client.BeginPropsUpdate();

                switch (alignEdge)
                {
                    case AlignMode.Left:
                        CoreAlignLeft(_itemsSelected.Keys, coordL);
                        break;

                    case AlignMode.Top:
                        CoreAlignTop(_itemsSelected.Keys, coordT);
                        break;

                    case AlignMode.Right:
                        // The right edge is left plus width: a focus item at 10 with width 100
                        // gives 110, and a 40-wide element then gets left 70.
                        CoreAlignRight(_itemsSelected.Keys, coordL + coordW);
                        break;

                    case AlignMode.Bottom:
                        CoreAlignBottom(_itemsSelected.Keys, coordT + coordH);
                        break;

                    case AlignMode.Center:
                        // The center is left plus half the width: left 10, width 100 gives 60, and
                        // a 40-wide element gets left 40.
                        CoreAlignCenter(_itemsSelected.Keys, coordL + coordW / 2);
                        break;

                    case AlignMode.Middle:
                        CoreAlignMiddle(_itemsSelected.Keys, coordT + coordH / 2);
                        break;
                }

                _client.EndPropsUpdate();
            }
        }

        public void SizeSelected(SizeMode sizeMode)
        {
            // Reads the focus item's rendered size directly, so a canvas focus item must exist
            // when this is called.
            _client.BeginPropsUpdate();

            switch (sizeMode)
            {
                case SizeMode.Horizontal:
                    CoreSizeHorz(_itemsSelected.Keys, _focusItem.RenderSize.Width);
                    break;

                case SizeMode.Vertical:
                    CoreSizeVert(_itemsSelected.Keys, _focusItem.RenderSize.Height);
                    break;

                case SizeMode.Both:
                    CoreSizeBoth(_itemsSelected.Keys, _focusItem.RenderSize);
                    break;
            }

            _client.EndPropsUpdate();
        }

        public void SnapSelected(SnapMode mode, int snapByPixels = 0)
        {
            // Like SizeSelected, this expects a canvas focus item, which the snap helpers use as
            // the anchor of each group.
            _client.BeginPropsUpdate();

            switch (mode)
            {
                case SnapMode.Horizontal:
                    CoreSnapHorz(_itemsSelected.Keys, _focusItem, snapByPixels);
                    break;

                case SnapMode.Vertical:
                    CoreSnapVert(_itemsSelected.Keys, _focusItem, snapByPixels);
                    break;
            }

            _client.EndPropsUpdate();
        }

		public void FocusNextControl(Boolean findNext, FrameworkElement focus)
		{
			// Cycles focus forward or back through the main panel's visual tree and then through
			// the component panel, wrapping around. A collapsed candidate is skipped by calling
			// again with it as the current focus.
			if (this.ClientItemsCount == 0)
				return;

			FrameworkElement nextFocus = null;
			Panel mainPanel = _client.CurrentDesignPanel;

			// With nothing focused, forward starts at the first visible direct child of the main
			// panel, or the first component if there is none; backward starts at the last
			// component, or the last control found by PanelWrapper.
			if (focus == null)
			{
				if (findNext)
				{
					var e = mainPanel.Children.OfType<FrameworkElement>().FirstOrDefault(e1 => e1.Visibility != Visibility.Collapsed);
					if (e != null)
					{
						nextFocus = e;
					}
					else if (_client.componentPanel.ItemsCount > 0)
					{
						nextFocus = _client.componentPanel.GetFirstComponent();
					}
				}
				else
				{
					if (_client.componentPanel.ItemsCount > 0)
					{
						nextFocus = _client.componentPanel.GetLastComponent();
					}
					else if (mainPanel.Children.OfType<FrameworkElement>().LastOrDefault(e1 => e1.Visibility != Visibility.Collapsed) != null)
					{
						nextFocus = new PanelWrapper(mainPanel, mainPanel).FindLastControl();
					}
				}

				// A collapsed choice is not focused: the call repeats with it as the starting
				// point, so the search continues beyond it in the same direction.
				if (nextFocus != null && nextFocus.Visibility == Visibility.Collapsed)
				{
					FocusNextControl(findNext, nextFocus);
					return;
				}

				SetFocusItem(nextFocus, true);
				return;
			}

			// From a component item, the neighbouring component is chosen. Past the last one,
			// forward moves to the main panel's first child; before the first one, backward moves
			// to the last control of the panel. With an empty panel it wraps within the component
			// list: from the last of three components, forward goes to index 0 of the panel.
			var componentItem = focus as ComponentItem;
			if (componentItem != null)
			{
				int currentComponentIndex = _client.componentPanel.GetComponentIndex(componentItem);
				int totalComponentsCount = _client.componentPanel.ItemsCount;
				if (findNext)
				{
					// Index 2 of 3 components is not below 2, so forward leaves the component list
					// here.
					if (currentComponentIndex < totalComponentsCount - 1)
					{
						nextFocus = _client.componentPanel.GetComponent(currentComponentIndex + 1);
					}
					else if (mainPanel.Children.Count > 0)
					{
						nextFocus = mainPanel.Children[0] as FrameworkElement;
					}
					else
					{
						nextFocus = _client.componentPanel.GetFirstComponent();
					}
				}
				else
				{
					if (currentComponentIndex > 0)
					{
						nextFocus = _client.componentPanel.GetComponent(currentComponentIndex - 1);
					}
					else if (mainPanel.Children.Count > 0)
					{
						nextFocus = new PanelWrapper(mainPanel, mainPanel).FindLastControl();
					}
					else
					{
						nextFocus = _client.componentPanel.GetLastComponent();
					}
				}

				if (nextFocus != null && nextFocus.Visibility == Visibility.Collapsed)
				{
					FocusNextControl(findNext, nextFocus);
					return;
				}

				SetFocusItem(nextFocus, true);
				return;
			}

			// A canvas element moves through VisualTreePart within the main panel; when the tree
			// is exhausted, forward goes to the first component, or to the panel's first child,
			// and backward to the last component or the panel's last control.
			var partSelector = new VisualTreePart(focus, mainPanel);
			if (findNext)
			{
				partSelector = partSelector.MoveNext();
				if (partSelector == null)
				{
					// The ?? means the canvas is only used when there are no components, which
					// completes the forward cycle from the end of the tree into the component
					// list.
					nextFocus = _client.componentPanel.GetFirstComponent() ?? mainPanel.Children[0] as FrameworkElement;

					if (nextFocus != null && nextFocus.Visibility == Visibility.Collapsed)
					{
						FocusNextControl(findNext, nextFocus);
						return;
					}

					SetFocusItem(nextFocus, true);
					return;
				}
			}
			else
			{
				partSelector = partSelector.MovePrev();
				if (partSelector == null)
				{
					nextFocus = _client.componentPanel.GetLastComponent() ?? new PanelWrapper(mainPanel, mainPanel).FindLastControl();

					if (nextFocus != null && nextFocus.Visibility == Visibility.Collapsed)
					{
						FocusNextControl(findNext, nextFocus);
						return;
					}

					SetFocusItem(nextFocus, true);
					return;
				}
			}

			if (partSelector.Element != null && partSelector.Element.Visibility == Visibility.Collapsed)
			{
				FocusNextControl(findNext, partSelector.Element);
				return;
			}

			SetFocusItem(partSelector.Element, true);
		}

		/// <summary>
		/// Copies the copy-mode flag to every selected adorner and to the focus adorner, so they
		/// can show move or copy during a drag.
		/// </summary>
		public void SetDragMode(Boolean dragMode)
        {
            foreach (var item in _itemsSelected.Values) {
                item.IsCopyMode = dragMode;
            }
            if (_focusAdorner != null) {
                _focusAdorner.IsCopyMode = dragMode;
            }

            // Leaving drag mode passes null to SetDropTargetRect, which removes the drag-over mark
            // from the last target and clears the page adorner's indicator; SetClientCopyCursor
            // then sets the arrow cursor when no drag is active.
            if (!dragMode)
            {
                this.SetDropTargetRect(null, null);
            }
            SetClientCopyCursor(false);
        }
		//--------------------------------------------------------------------------------

		private void CoreAlignLeft(ICollection<FrameworkElement> elements, Double coord)
        {
            foreach (FrameworkElement element in elements)
            {
                // Only siblings of the focus item are moved, since Canvas coordinates are relative
                // to the parent. The element's _itemsAll adorner receives the same coordinate.
                if (element.Parent == _focusItem.Parent)
                {
                    Canvas.SetLeft(element, coord);
                    Canvas.SetLeft(_itemsAll[element], coord);
                }
            }
        }

        private void CoreAlignTop(ICollection<FrameworkElement> elements, Double coord)
        {
            foreach (FrameworkElement element in elements)
            {
                if (element.Parent == _focusItem.Parent)
                {
                    Canvas.SetTop(element, coord);
                    Canvas.SetTop(_itemsAll[element], coord);
                }
            }
        }

        private void CoreAlignRight(ICollection<FrameworkElement> elements, Double coord)
        {
            foreach (FrameworkElement element in elements)
            {
                if (element.Parent == _focusItem.Parent)
                {
                    // Each element is placed so its right edge meets the target: coordinate 110
                    // with a 40-wide element gives left 70.
                    Double coord2 = coord - element.RenderSize.Width;
                    Canvas.SetLeft(element, coord2);
                    Canvas.SetLeft(_itemsAll[element], coord2);
                }
            }
        }

        private void CoreAlignBottom(ICollection<FrameworkElement> elements, Double coord)
        {
            foreach (FrameworkElement element in elements)
            {
                if (element.Parent == _focusItem.Parent)
                {
                    Double coord2 = coord - element.RenderSize.Height;
                    Canvas.SetTop(element, coord2);
                    Canvas.SetTop(_itemsAll[element], coord2);
                }
            }
        }

        private void CoreAlignCenter(ICollection<FrameworkElement> elements, Double coord)
        {
            foreach (FrameworkElement element in elements)
            {
                if (element.Parent == _focusItem.Parent)
                {
                    // Each element is centered on the target: coordinate 60 with a 40-wide element
                    // gives left 40.
                    Double coord2 = coord - (element.RenderSize.Width / 2);
                    Canvas.SetLeft(element, coord2);
                    Canvas.SetLeft(_itemsAll[element], coord2);
                }
            }
        }

        private void CoreAlignMiddle(ICollection<FrameworkElement> elements, Double coord)
        {
            foreach (FrameworkElement element in elements)
            {
                if (element.Parent == _focusItem.Parent)
                {
                    Double coord2 = coord - (element.RenderSize.Height / 2);
                    Canvas.SetTop(element, coord2);
                    Canvas.SetTop(_itemsAll[element], coord2);
                }
            }
        }

        private void CoreSizeHorz(ICollection<FrameworkElement> elements, Double width)
        {
            foreach (FrameworkElement element in elements)
            {
                // Every selected element, the focus item included, gets the same explicit width
                // regardless of its parent.
                element.Width = width;
            }
        }

        private void CoreSizeVert(ICollection<FrameworkElement> elements, Double height)
        {
            foreach (FrameworkElement element in elements)
            {
                element.Height = height;
            }
        }

        private void CoreSizeBoth(ICollection<FrameworkElement> elements, Size size)
        {
            foreach (FrameworkElement element in elements)
            {
                element.Width = size.Width;
                element.Height = size.Height;
            }
        }

        private void CoreSnapHorz(IEnumerable<FrameworkElement> elements, FrameworkElement snapTo, int snapByPixels)
        {
            FrameworkElement elem_prev, elem_next;
            List<FrameworkElement> items;
            // Selected elements are grouped by logical parent, since each parent lays out its own
            // children; elements without a parent are left out and groups of one stay unchanged.
            Dictionary<DependencyObject, List<FrameworkElement>> dictParents = new Dictionary<DependencyObject, List<FrameworkElement>>();

            // asociace elementu s jejich rodici
            foreach (FrameworkElement element in elements)
            {
                if (element.Parent != null)
                {
                    if (!dictParents.TryGetValue(element.Parent, out items))
                    {
                        items = new List<FrameworkElement>();
                        dictParents[element.Parent] = items;
                    }
                    items.Add(element);
                }
            }

            // dopocitani mezer mezi prvky
            Double elementSpace = GetOptionSnapSpacePoints();

            // prochazeni skupin s rodiCi a jejich zpracovani
            foreach (var item in dictParents)
            {
                // serazeni techto prvku podle X-souradnic a nalezeni vzickyho
                List<FrameworkElement> sortItems = item.Value.OrderBy(e => Canvas.GetLeft(e)).ToList();
                if (sortItems.Count > 1)
                {
                    Int32 focusIndex, i;

                    // The anchor is the snap element if it is in the group, otherwise the
                    // leftmost. When it is missing, focusIndex is -1, the leftward loop does not
                    // run, and layout continues from sortItems[0].
                    focusIndex = sortItems.IndexOf(snapTo);
                    FrameworkElement fooElement = focusIndex != -1 ? snapTo : sortItems[0];

                    // Both running positions start at the anchor's left: A steps left past the
                    // elements before it, and B steps right past those after it.
                    Double prevPointA = Canvas.GetLeft(fooElement), prevPointB = prevPointA;
                    for (i = focusIndex - 1; i >= 0; i--)
                    {
                        elem_prev = sortItems[i];
                        prevPointA -= GetElementWidth(elem_prev) + elementSpace;
                        Canvas.SetLeft(elem_prev, prevPointA);
                        Canvas.SetLeft(_itemsAll[elem_prev], prevPointA);
                    }

                    elem_prev = fooElement;
                    if (focusIndex == -1) focusIndex = 0;
                    for (i = focusIndex + 1; i < sortItems.Count; i++)
                    {
                        elem_next = sortItems[i];
                        // Each next element starts after the width of the element to its left plus
                        // the gap. With the anchor at 100, width 50 and gap 5, the next element
                        // goes to 155; if it is 30 wide, the one after goes to 190. An element
                        // before the anchor with width 40 goes to 100 - 45 = 55.
                        prevPointB += GetElementWidth(elem_prev) + elementSpace;
                        Canvas.SetLeft(elem_next, prevPointB);
                        Canvas.SetLeft(_itemsAll[elem_next], prevPointB);
                        elem_prev = elem_next;
                    }
                }
            }
        }

        private void CoreSnapVert(IEnumerable<FrameworkElement> elements, FrameworkElement snapTo, int snapByPixels)
        {
            FrameworkElement elem_prev, elem_next;
            List<FrameworkElement> items;
            // Same grouping as CoreSnapHorz, but sorting by Canvas.Top and stacking with
            // GetElementHeight plus the configured gap.
            Dictionary<DependencyObject, List<FrameworkElement>> dictParents = new Dictionary<DependencyObject, List<FrameworkElement>>();

            // asociace elementu s jejich rodici
            foreach (FrameworkElement element in elements)
            {
                if (element.Parent != null)
                {
                    if (!dictParents.TryGetValue(element.Parent, out items))
                    {
                        items = new List<FrameworkElement>();
                        dictParents[element.Parent] = items;
                    }
                    items.Add(element);
                }
            }

            // dopocitani mezer mezi prvky
            Double elementSpace = GetOptionSnapSpacePoints();

            // prochazeni skupin s rodiCi a jejich zpracovani
            foreach (var item in dictParents)
            {
                // serazeni techto prvku podle Y-souradnic a nalezeni vzickyho
                List<FrameworkElement> sortItems = item.Value.OrderBy(e => Canvas.GetTop(e)).ToList();
                if (sortItems.Count > 1)
                {
                    Int32 focusIndex, i;

                    focusIndex = sortItems.IndexOf(snapTo);
                    FrameworkElement fooElement = focusIndex != -1 ? snapTo : sortItems[0];

                    Double prevPointA = Canvas.GetTop(fooElement), prevPointB = prevPointA;
                    for (i = focusIndex - 1; i >= 0; i--)
                    {
                        elem_prev = sortItems[i];
                        prevPointA -= GetElementHeight(elem_prev) + elementSpace;
                        Canvas.SetTop(elem_prev, prevPointA);
                        Canvas.SetTop(_itemsAll[elem_prev], prevPointA);
                    }

                    elem_prev = fooElement;
                    if (focusIndex == -1) focusIndex = 0;
                    for (i = focusIndex + 1; i < sortItems.Count; i++)
                    {
                        elem_next = sortItems[i];
                        prevPointB += GetElementHeight(elem_prev) + elementSpace;
                        Canvas.SetTop(elem_next, prevPointB);
                        Canvas.SetTop(_itemsAll[elem_next], prevPointB);
                        elem_prev = elem_next;
                    }
                }
            }
        }
        //--------------------------------------------------------------------------------

        public Boolean IsElementResizing(FrameworkElement element)
        {
            // True only for the focus item while its resizing adorner reports an active resize.
            return element != null && element == _focusItem && _focusAdorner.IsResizing;
        }

        internal override Boolean IsElementRegistered(FrameworkElement element, out Adorner adorner)
        {
            SelectAdornerDiv decorator;
            // Components are registered with a null adorner, so this returns true with a null
            // adorner for them.
            if (_itemsAll.TryGetValue(element, out decorator))
            { 
                adorner = decorator;
                return true;
            }
            adorner = null;
            return false;
        }

        internal override Boolean IsElementSelected(FrameworkElement element)
        {
            // Requires both the entry in _itemsSelected and its adorner's IsSelected flag.
            return element != null && _itemsSelected.ContainsKey(element) && _itemsSelected[element].IsSelected;
        }

        //--------------------------------------------------------------------------------

        private void DragStart(FrameworkElement element)
		{
            // Records the dragged element and sets copy mode on the adorners. Capturing the mouse
            // on the design panel keeps moves and the release coming to these handlers outside the
            // panel, and focusing the client lets Ctrl presses switch the cursor.
            _drag.SetDragging(element);
            SetDragMode(true);
            SetClientCopyCursor(false);
            // SetDragMode has just set the Drag cursor through SetClientCopyCursor; the capture
            // here is released by DragFinish.
            _client.CurrentDesignPanel.CaptureMouse();
            _client.Focus();
        }

        private void DragMove(Point pt)
        {
            var designPanel = _client.CurrentDesignPanel;
            // The target is hit-tested at the cursor in design panel coordinates.
            var targetInfo = GetTopDesignContainerAtPoint(pt);

            Boolean isDropTargetValid = false;
            // For any target other than the design panel, the panel comes from the container's
            // active designer layer when hit testing found only a container, the point is
            // converted into that panel's coordinates, and the drop indicator is placed there.
            if (targetInfo.Panel != designPanel)
            {
                if (targetInfo.Panel == null)
                    targetInfo.Panel = targetInfo.Container?.GetActiveDesignerLayer();
                // transformace bodu
                pt = designPanel.TranslatePoint(pt, targetInfo.Panel);
                SetDropTargetRect(targetInfo, pt);

                // kontrola zdedovani
                foreach (FrameworkElement item in _itemsSelected.Keys.Where(c => c is Panel || c is IDesignControlsContainer))
                {
                    // A drop into a selected Panel or design container, or into anything inside
                    // one, sets isDropTargetValid through ContainerContainsOrIsSelf, and the loop
                    // stops at the first match.
                    if (ContainerContainsOrIsSelf(item, targetInfo.OrigElement))
                    {
                        isDropTargetValid = true;
                        break;
                    }
                }
            }
            else
            {
                SetDropTargetRect(targetInfo, pt);
            }

            // IsTargetValid takes the opposite value; on release its negation becomes the cancel
            // argument of DragFinish, and the cursor shows No for such a target.
            _drag.IsTargetValid = !isDropTargetValid;
            _client.Cursor = isDropTargetValid ? System.Windows.Input.Cursors.No :
                (Keyboard.Modifiers == ModifierKeys.Control ? Cursors.DragCopy : Cursors.Drag);
        }

        internal void DragFinish(Boolean cancel, Boolean isCopyMode)
        {
			var designPanel = _client.CurrentDesignPanel;
			// Capture and cursor are reset before anything else, so they are restored even when
			// the drag is cancelled.
			designPanel.ReleaseMouseCapture();
			designPanel.Cursor = null;

			{
				if (!cancel && _drag.IsDragging)
				{
					if (!isCopyMode)
					{
						Panel panel = _drag.DropTarget?.Panel;

						// Reads _focusItem directly, so a focus item must exist when a move drag
						// ends. Within the same parent, removing the item first shifts later
						// children down: at index 1 with drop index 3 the index becomes 2, and
						// with drop index 2 it becomes 1, equal to the current position, so the
						// move is cancelled.
						if (_focusItem.Parent == panel)
						{
							Int32 idxElem = panel.Children.IndexOf(_focusItem);
							if (idxElem < _drag.ChildIndex) _drag.ChildIndex--;
							if (idxElem == _drag.ChildIndex) cancel = true;
						}

						// The move is carried out and recorded through the client's undo
						// registration, using the drop target and index from the last drag move.
						if (!cancel) _client.RegisterUndoMoveControls(_drag.DropTarget, _drag.ChildIndex);
					}
					else
					{
						// Copy mode needs a selection and a focus adorner. Each selected item is
						// serialized without mappings and parsed back into a new element, and the
						// copies are inserted at the drop target as one undo step.
						if (_itemsSelected.Count > 0 && _focusAdorner != null)
						{
							IList<ControlLocationInfo> selectedItems = this.GetClientSelectedItemsWithMapping(false);
							List<FrameworkElement> copyControls = new List<FrameworkElement>();

							// copy elements right to the bottom
							foreach (var cli in selectedItems
								.OrderBy(cli => cli.ChildIndex)
								.GroupBy(cli => cli.Parent).ToDictionary(g => g.Key, g2 => g2.Select(ci => ci)).SelectMany(p => p.Value)
								.ToList())
							{
								// Items are sorted by child index and grouped per parent, so
								// within a parent the copies keep the original order.
								var xamlStr = CopyElement(cli.Element, false);
								copyControls.Add(PasteElement(xamlStr));
							}

							_client.RegisterUndoPasteControls(copyControls, _drag.DropTarget, _drag.ChildIndex);
						}
					}
				}
			}

			// The drag state is always reset here; SetDragMode(false) removes the drop indicator
			// and sets the arrow cursor.
			_drag.SetDragging(null);
			_isDown = false;

			this.SetDragMode(false);
        }

        //--------------------------------------------------------------------------------

        private void DragSelectStart(Point pt)
		{
			var designPanel = _client.CurrentDesignPanel;
			designPanel.CaptureMouse();

			// The rectangle adorner is created by CreatePageAdorner, so a page must have been
			// registered before a rectangle selection starts; it starts empty and is drawn at
			// once.
			_drag.IsSelecting = true;
            _rectSelectAdorner.SetRect(0, 0, 0, 0);
            _rectSelectAdorner.Visibility = Visibility.Visible;
            DragSelectMove(pt);
        }

        private void DragSelectMove(Point pt)
        {
			var sel_ptA = _drag.StartPoint.Value;
            var sel_ptB = pt;

            // The rectangle is normalized from the two corners: start (50,40) with the cursor at
            // (20,70) gives X 20, Y 40, W 30, H 30. StartPoint is set by the mouse press and must
            // not be null.
            var X = Math.Min(sel_ptB.X, sel_ptA.X);
            var Y = Math.Min(sel_ptB.Y, sel_ptA.Y);
            var W = Math.Abs(sel_ptB.X - sel_ptA.X);
            var H = Math.Abs(sel_ptB.Y - sel_ptA.Y);
            _rectSelectAdorner.SetRect(X, Y, W, H);
        }

        internal void DragSelectFinish(Boolean cancel)
        {
			// Whatever element holds the mouse capture releases it, covering both
			// DragSelectStart's capture and any other.
			if (Mouse.Captured is FrameworkElement captured)
			{
				captured.ReleaseMouseCapture();
				_client.Activate();
			}

            // The rectangle is read before the adorner is hidden; it is in design panel
            // coordinates, which GetElementRectAbsolute also uses.
            Rect adornerRect = new Rect(_rectSelectAdorner.X, _rectSelectAdorner.Y, _rectSelectAdorner.W, _rectSelectAdorner.H);
            _rectSelectAdorner.Visibility = Visibility.Collapsed;
            
            if (_drag.IsSelecting)
			{
				// Modifiers are compared for equality, so Ctrl+Shift counts as neither, and the
				// selection is replaced rather than extended.
				Boolean ctrlDown = Keyboard.Modifiers == ModifierKeys.Control;
				Boolean shiftDown = Keyboard.Modifiers == ModifierKeys.Shift;

				// A rectangle wider or taller than 2 units counts as a selection; anything smaller
				// is treated as a click on empty space, which shows the page properties.
				Boolean hasRect = adornerRect.Width > 2 || adornerRect.Height > 2;

                if (!cancel)
				{
					// deselectnout vsechno, pokud neni drzen Ctrl nebo Shift
					if (!ctrlDown && !shiftDown)
					{
						DeselectAll(null);
					}

					// select/deselect
					if (hasRect)
					{
						if (shiftDown)
						{
							// Shift deselects selected elements that intersect the rectangle,
							// iterating over a copy because Deselect changes _itemsSelected.
							foreach (FrameworkElement item in _itemsSelected.Keys.ToArray())
                            {
                                Rect rect = GetElementRectAbsolute(item);
								if (rect.IntersectsWith(adornerRect))
                                    Deselect(item);
							}
						}
						else
						{
							// Otherwise every registered element that intersects and is not yet
							// selected is added with focus not allowed; afterwards the first
							// selected element takes focus if there was none.
							foreach (FrameworkElement item in _itemsAll.Keys)
							{
								if (!IsElementSelected(item))
								{
                                    Rect rect = GetElementRectAbsolute(item);
								    if (rect.IntersectsWith(adornerRect))
                                        Select(item, false);
								}
							}
							if (_focusItem == null)
							{
								foreach (var item in _itemsSelected.Keys)
								{
									SetFocusItem(item, true);
									break;
								}
							}
                            _client.ShowProperties(_focusItem);
						}
					}
                    else
                    {
                        // With no rectangle and no cancel, the page's own properties are shown,
                        // which matches a plain click on empty space.
                        _client.ShowCurrentPageProperties();
                    }
                }
			}

			_drag.IsSelecting = false;
            _isDown = false;
			_client.Activate();
		}

        //--------------------------------------------------------------------------------

        public void CopySelectedToClipboard()
        {
            // Only top-level selections are copied; children of a selected container are carried
            // inside its XAML.
            if (this.ClientSelectedItemsCount > 0)
            {
                var topSelectedControls = this.GetClientTopSelectedItemsOnly();
                this.CopyToClipboard(topSelectedControls.Select(cli => cli.Element));
            }
        }

        public void CopyToClipboard(IEnumerable<FrameworkElement> elements)
        {
            // Containers are serialized first and without mappings. Other elements follow with
            // their schema mappings, unless their parent container was already copied. Each pass
            // orders elements by their index in their own parent Panel, so a Panel parent is
            // required.
            List<string> clipboardStrElements = new List<string>();
            if (elements != null && elements.Count() > 0)
            {
                List<IDesignControlsContainer> selectedContainers = new List<IDesignControlsContainer>();
                IEnumerable<FrameworkElement> visualElements = elements.Where(c => !(c is IDesignerComponent));

                // first copy containers
                foreach (var element in visualElements.OrderBy(c => (c.Parent as Panel).Children.IndexOf(c)))
                {
                    // Every container in the list goes into selectedContainers, which the second
                    // pass checks to avoid copying an element twice.
                    IDesignControlsContainer container = element as IDesignControlsContainer;
                    if (container != null)
                    {
                        selectedContainers.Add(container);
                        clipboardStrElements.Add(CopyElement(element, false));
                    }
                }

                // copy children of containers with schema mappings
                foreach (var element in visualElements.OrderBy(c => (c.Parent as Panel).Children.IndexOf(c)))
                {
                    if (!(element is IDesignControlsContainer))
                    {
                        // An element inside a copied container is already part of that container's
                        // XAML and is skipped.
                        var container = PanelWrapper.FindParentContainer(element);
                        if (container == null || !selectedContainers.Contains(container))
                        {
                            clipboardStrElements.Add(CopyElement(element, true));
                        }
                    }
                }
            }

            // Selected component items are appended whatever elements were passed in.
            foreach (ComponentItem listViewControl in _client.componentPanel.SelectedItems)
            {
                clipboardStrElements.Add(CopyElement(listViewControl.Element, false));
            }

            // The clipboard is only written when something was serialized, so an empty copy leaves
            // its previous content.
            if (clipboardStrElements.Count > 0)
            {
                Clipboard.SetData(DivDesignerServices.CLIPBOARD_ELEMENT_LIST, clipboardStrElements.ToArray());
            }
        }

        public IList<ControlLocationInfo> GetDeleteSelectedInfo()
        {
            if (this.ClientSelectedItemsCount > 0)
            {
                // Each selected item is recorded as selected; components carry their component
                // panel index and canvas elements their schema mappings. Unselected descendants
                // follow, flagged as not selected and with their own mappings, so the record
                // covers children that leave together with their parent. Returns null when nothing
                // is selected.
                List<ControlLocationInfo> dataDelete = new List<ControlLocationInfo>();
                foreach (FrameworkElement element in this.SelectedItems.ToArray())
                {
                    ControlLocationInfo cli = new ControlLocationInfo(element) { IsSelected = true };
                    IDesignerComponent component = element as IDesignerComponent;
                    if (component != null)
                    {
                        cli.ChildIndex = _client.componentPanel.GetComponentIndex(component);
                    }
                    else
                    {
                        cli.SchemaMappings = _client.SchemaMap.FindMappings(element);
                    }
                    dataDelete.Add(cli);

                    // EnumerateChildren may return null, which is checked.
                    var enumerator = element.EnumerateChildren();
                    if (enumerator != null)
                    {
                        foreach (var innerElement in enumerator)
                        {
                            if (!IsElementSelected(innerElement))
                            {
                                cli = new ControlLocationInfo(innerElement) { IsSelected = false, SchemaMappings = _client.SchemaMap.FindMappings(innerElement) };
                                dataDelete.Add(cli);
                            }
                        }
                    }
                }
                return dataDelete;
            }
            return null;
        }

		public IList<ControlLocationInfo> DeleteSelected()
		{
            // Deletes immediately and always returns null; CutSelected passes this result on.
            Delete(this.SelectedItems);

            return null;
		}

        public void Delete(IEnumerable<FrameworkElement> elements)
        {
			if (elements != null)
			{
				FrameworkElement[] vsElements = elements as FrameworkElement[] ?? elements.ToArray();
				if (vsElements.Length != 0)
				{
					foreach (FrameworkElement element in vsElements)
					{
						// Registration is checked before Unregister removes the entry, since it
						// decides below whether the element is taken out of its parent.
						var selected = IsElementRegistered(element, out _);
						
						this.Unregister(element);
						// Components leave the component panel and the name cache by name; when
						// the last one is gone, the designer is activated.
						if (element is IDesignerComponent component)
						{
							_client.componentPanel.RemoveComponent(component);
							NamesCache.Remove(element.Name);
							if (_client.componentPanel.ItemsCount == 0)
								_client.Activate();
						}
						else
						{
							if (selected)
							{
								// The outline is told the index before Remove, since the index no
								// longer exists afterwards.
								Panel parent = element.Parent as Panel;
								if (parent != null)
								{
									_client.ReportOutlineRemove(parent, parent.Children.IndexOf(element));
									parent.Children.Remove(element);
								}
							}
						}
					}
				}
			}
        }

		public IList<ControlLocationInfo> CutSelected()
		{
			if (this.ClientSelectedItemsCount > 0)
			{
				CopySelectedToClipboard();
				return DeleteSelected();
			}
			return null;
		}

		//--------------------------------------------------------------------------------

		internal IList<FrameworkElement> GetElementsFromClipboard()
        {
            IList<FrameworkElement> selectedControls;

            // The current format is parsed entry by entry and every result is added, null
            // included.
            if (Clipboard.ContainsData(CLIPBOARD_ELEMENT_LIST))
            {
                string[] xamlElements = Clipboard.GetData(CLIPBOARD_ELEMENT_LIST) as string[];
                selectedControls = new List<FrameworkElement>(xamlElements.Length);
                foreach (string xamlElement in xamlElements)
                {
                    FrameworkElement element = PasteElement(xamlElement);
                    selectedControls.Add(element);
                }
                return selectedControls;
            }
            else if (Clipboard.ContainsData("CALRERIX.XAML_Designer.ElementList"))      // legacy WPF support
            {
                string[] xamlElements = Clipboard.GetData("CALRERIX.XAML_Designer.ElementList") as string[];
                selectedControls = new List<FrameworkElement>(xamlElements.Length);
                foreach (string xamlElement in xamlElements)
                {
                    FrameworkElement element = PasteElement(xamlElement);
                    // In the second format, entries that do not parse to a FrameworkElement are
                    // skipped, and Canvas Top and Left are cleared so pasted controls carry no
                    // absolute position.
                    if (element == null) continue;

                    // metoda odstrani v pameti ulozenou informaci o vodorovnem a svislem steredu, pokud ji mel
                    element.ClearValue(Canvas.TopProperty);
                    element.ClearValue(Canvas.LeftProperty);

                    selectedControls.Add(element);
                }
                // If any entries were skipped, a warning from the resources is shown after the
                // usable ones were collected.
                if (xamlElements.Length > selectedControls.Count)
                    _client.StudioSandbox.ShowMessage(Properties.Resources.ErrUnsupportedPaste, "Unsupported controls", MessageBoxButton.OK, MessageBoxImage.Warning);
                return selectedControls;
            }

            // Null means neither clipboard format is present.
            return null;
        }

        private String CopyElement(System.Windows.FrameworkElement element, bool includeSchemaMapping)
        {
            if (element == null) throw new ArgumentNullException("element");

            // preventing of recursion
            var contextMenu = element.ContextMenu;
            // The context menu is taken off for serialization and put back once the XAML string
            // exists.
            element.ClearValue(FrameworkElement.ContextMenuProperty);

            FrameworkElement filteredElement = element;
            IDesignCustomControl customControl = element as IDesignCustomControl;
            // A custom control is not serialized as it is: its serialized object receives its
            // editable properties, is initialized as a design control, and is configured for
            // saving.
            if (customControl != null)
            {
                filteredElement = customControl.CreateSerializedObject();

                _client.CopyEditableProperties((customControl as FrameworkElement), filteredElement, true);

                _client.InitDesignControl(filteredElement);

                // confure
                customControl.ConfigureForSave(filteredElement);
            }

            // Serialization works on the filtered element, which is the element itself unless a
            // custom control supplied a replacement.
            string strXamlElement = SearializeElementToXaml(filteredElement);

            // restore element and context menu after
            element.ContextMenu = contextMenu;

            // whether we should include schema mapping info or not
            if (includeSchemaMapping)
            {
                // Mappings are looked up for the filtered element; nothing is added when there are
                // none, so the string stays as serialized.
                var mappings = _client.SchemaMap.FindMappings(filteredElement);

                if (mappings.Count > 0)
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(strXamlElement);

                    // Each mapping becomes a child XML element of the root with its data written
                    // by ToXml and a node path attribute; PasteElement removes children of this
                    // name before parsing.
                    foreach (var mapping in mappings)
                    {
                        XmlElement xmlMapping = doc.CreateElement("CALRERIX.XAML_Designer.ElementMapping");
                        mapping.Mapping.ToXml(xmlMapping);
                        xmlMapping.SetAttribute(DivDesignerServices.MAPPING_ELEM_NODEPATH, BuildSchemaNodePath(mapping.Node));
                        doc.DocumentElement.AppendChild(xmlMapping);
                    }

                    strXamlElement = doc.OuterXml;
                }
            }

            return strXamlElement;
        }

        private String SearializeElementToXaml(FrameworkElement element)
        {
	        // Writes XAML with XamlSerializer, then loads it into an XmlDocument so the XPath
	        // below can run.
	        var strClone = XamlSerializer.Write(element);
			XmlDocument doc = new XmlDocument();
            doc.LoadXml(strClone);
            XmlElement xmlRoot = doc.DocumentElement;

            XmlNamespaceManager xmlNSM = new XmlNamespaceManager(doc.NameTable);
            xmlNSM.AddNamespace("wpf", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
            // The wpf prefix is mapped to the WPF presentation namespace so the XPath can select
            // Location attributes of TextDecoration elements, which XamlFlattenAttributesEx
            // receives along with TextDecorations.
            _client.XamlFlattenAttributesEx(xmlRoot, "//wpf:TextDecoration/@Location", "TextDecorations", true, xmlNSM);

            return doc.OuterXml;
        }

        private FrameworkElement PasteElement(string xamlElement)
        {
            List<XmlElement> oldMappings = null;

            // A null or empty string goes straight to XamlReader.Parse.
            if (!String.IsNullOrEmpty(xamlElement))
            {
                XmlDocument xmlDoc = new XmlDocument();
                oldMappings = new List<XmlElement>();

                // extract all schema mapping metadata
                xmlDoc.LoadXml(xamlElement);
                // Mapping children added by CopyElement are removed from the root before parsing.
                foreach (XmlElement xmlMapping in xmlDoc.DocumentElement.SelectNodes("CALRERIX.XAML_Designer.ElementMapping"))
                {
                    oldMappings.Add(xmlMapping);
                    xmlDoc.DocumentElement.RemoveChild(xmlMapping);
                }

                // The XML is written back only when something was removed, so unchanged strings
                // are parsed exactly as stored.
                if (oldMappings.Count > 0)
                    xamlElement = xmlDoc.OuterXml;
            }

            // A result that is not a FrameworkElement becomes null through the cast.
            FrameworkElement result = XamlReader.Parse(xamlElement) as FrameworkElement;

            // deconfigure, if it is a custom control
            FrameworkElement deconfigured;
            // TryDeconfigureControl may replace the parsed element with another; that replacement
            // is what gets returned.
            if (result != null && _client.TryDeconfigureControl(result, out deconfigured))
                result = deconfigured;

            // return element
            return result;
        }

        private void PasteElementCore(FrameworkElement element)
        {
            FrameworkElement deconfigured;
            // A replacement is put at the same index in the parent, which must be a Panel.
            if (_client.TryDeconfigureControl(element, out deconfigured))
            {
                Panel parent = element.Parent as Panel;
                Int32 index = parent.Children.IndexOf(element);
                parent.Children.RemoveAt(index);
                parent.Children.Insert(index, deconfigured);
            }
            else
            {
                deconfigured = element;
            }

            // A name already in the cache is replaced by a new one from NamesCache.New for the
            // control's type; otherwise the name is added to the cache.
            if (NamesCache.Exists(deconfigured.Name))
                _client.SetControlNameSafe(deconfigured, NamesCache.New(deconfigured.GetType(), 1));
            else
                NamesCache.Add(deconfigured.Name);

            // Children are processed first, so they are registered before the parent; Register's
            // recursion then skips them as duplicates.
            Panel panel = deconfigured as Panel;
            if (panel != null)
            {
                foreach (FrameworkElement innerElement in panel.Children)
                {
                    PasteElementCore(innerElement);
                }
            }

            // The element is marked as in design mode before registration gives it its adorner.
            DesignerProperties.SetIsInDesignMode(deconfigured, true);
            this.Register(deconfigured);
        }

        #region Schema mapping info

        private String BuildSchemaNodePath(SchemaNode schemaNode)
        {
            string path = "";
            // Walks up from the node, prefixing "/" and its name, and stops at null or at a node
            // whose NodeType equals 0, which is not included. City under Address under Customer,
            // with Customer's parent of type 0, gives "/Customer/Address/City".
            while ((schemaNode != null) && (schemaNode.NodeType != 0))
            {
                path = "/" + schemaNode.NodeName + path;
                schemaNode = schemaNode.ParentElement;
            }

            return path;
        }

        public void ResetMappingInfoAll()
        {
            // Clears the label text on every registered adorner; the null adorners of components
            // are skipped.
            foreach (SelectAdornerDiv adorner in _itemsAll.Values)
            {
                adorner?.SetInfoText(null);
            }
        }

        public void ResetMappingInfo(FrameworkElement control, SchemaNode node)
        {
            // The label is recomputed from schema map lookups by the element's name.
            if (_itemsAll.ContainsKey(control))
                SetAdornerInfo(_itemsAll[control], control);
        }

        public void SetMappingInfoAll()
        {
            SchemaNode[] nodes;
            XmlSchemaMap map = _client.SchemaMap;
            foreach (FrameworkElement element in _itemsAll.Keys)
            {
                // Elements with no matching nodes keep their current label, so this only adds or
                // refreshes labels.
                nodes = map.FindNodes(element.Name);
                if (nodes != null && nodes.Length > 0)
                    SetAdornerInfo(_itemsAll[element], element, nodes);
            }
        }

        public void SetMappingInfo(FrameworkElement control, SchemaNode node)
        {
            if (_itemsAll.ContainsKey(control))
                SetAdornerInfo(_itemsAll[control], control);
        }

        #endregion

        //************************************************************************************

        private ResizingAdornerDiv CreateAddResizingAdorner(FrameworkElement element)
        {
            // Specific types are tested before general ones; TabControl derives from ItemsControl,
            // so the ItemsControl branch must stay below it. UserControl shares the ItemsControl
            // adorner, and anything else gets the basic resizing adorner.
            ResizingAdornerDiv focusAdorner = null;

            // nemovatelné prvky
            if      (element is NDDataGrid)     focusAdorner = new DataGridResizingAdornerDiv(element, _client);
            else if (element is TabControl)     focusAdorner = new TabControlResizingAdornerDiv(element, _client);
            else if (element is RepeatSection)  focusAdorner = new RepeatSectionResizingAdornerDiv(element, _client);
            else if (element is ItemsControl)   focusAdorner = new ItemsControlResizingAdornerDiv(element, _client);
            else if (element is UserControl)  focusAdorner = new ItemsControlResizingAdornerDiv(element, _client);
            else if (element is HtmlTag)        focusAdorner = new HtmlTagResizingAdornerDiv(element, _client);
            // ostatní kontejnery
            else                                focusAdorner = new ResizingAdornerDiv(element, _client);
            
            // A finished resize refreshes the properties and records the old size for undo in
            // focusAdorner_FinalSizeChanged.
            focusAdorner.FinalSizeChanged += focusAdorner_FinalSizeChanged;

            _itemsSelected[element] = focusAdorner;
            
            // A loaded element gets its adorner now; otherwise FocusElement_Loaded adds it when
            // the element loads.
            if (element.IsLoaded)
            {
                AdornerLayer adornerLayer = _client.CurrentPageAdornerLayer ?? AdornerLayer.GetAdornerLayer(element);
                // Without an adorner layer the adorner is returned but stays out of any layer.
                if (adornerLayer == null) return focusAdorner;
                adornerLayer.Add(focusAdorner);
            }
            else
            {
                element.Loaded += FocusElement_Loaded;
            }

            return focusAdorner;
        }

        private SelectAdornerDiv CreateAddSelectAdorner(FrameworkElement element)
        {
            // creating adorner for the selected element
            SelectAdornerDiv adorner = null;
            // The adorner from _itemsAll is reused, so each registered element has one select
            // adorner however often this runs.
            if (_itemsAll.ContainsKey(element))
            {
                adorner = _itemsAll[element];
            }
            else
            {
                adorner = new SelectAdornerDiv(element);
                _itemsAll[element] = adorner;
            }

            // Adding to the layer is queued at Loaded priority and checked again when it runs: an
            // adorner already in a layer, or one belonging to the current focus item, is not
            // added.
            _client.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (adorner.Parent == null && element != _focusItem)
                {
                    AdornerLayer layer = _client.CurrentPageAdornerLayer ?? AdornerLayer.GetAdornerLayer(element);
                    if (layer != null)
                    {
                        layer.Add(adorner);
                    }
                }
            }), System.Windows.Threading.DispatcherPriority.Loaded);

            return adorner;
        }

        //********************************************************************************

        private void Element_Loaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            // Unsubscribes at once, so the handler runs a single time per subscription.
            element.Loaded -= Element_Loaded;

            // Adds the element's _itemsAll adorner without first checking whether it is already in
            // a layer.
            SelectAdornerDiv adorner = _itemsAll[element];
            AdornerLayer adornerLayer = _client.CurrentPageAdornerLayer ?? AdornerLayer.GetAdornerLayer(element);
            adornerLayer.Add(adorner);
            adorner.UpdateLayout();
        }

        private void FocusElement_Loaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            element.Loaded -= FocusElement_Loaded;

            // Adds whatever _focusAdorner holds when the event fires, unless it is already in a
            // layer, then updates its layout.
            if (_focusAdorner.Parent == null) {
                AdornerLayer adornerLayer = _client.CurrentPageAdornerLayer ?? AdornerLayer.GetAdornerLayer(element);
                adornerLayer.Add(_focusAdorner);
            }
            _focusAdorner.UpdateLayout();
        }

        //********************************************************************************

        public void CreatePageAdorner(Panel pagePanel)
        {
            // Finds the nearest AdornerDecorator above the page panel and adds the page adorner
            // and a new rectangle-select adorner to its layer; DragSelectStart and
            // DragSelectFinish use the latter.
            _pageAdorner = new SelectAdornerDiv(pagePanel)
            {
                IsBorderVisible = false
            };

            // The walk up from the page panel must find an AdornerDecorator, since its layer is
            // used without a null check.
            AdornerDecorator adornerDecorator = Calrerix.Forms.Silverlight.Controls.VisualTreeWalker.FindParent<AdornerDecorator>(pagePanel);
            adornerDecorator.AdornerLayer.Add(_pageAdorner);

            // create rect-select adorner
            _rectSelectAdorner = SelectRectangle.CreateAdorner(pagePanel);
            adornerDecorator.AdornerLayer.Add(_rectSelectAdorner);
        }

        private void RemoveAdorner(Adorner adorner)
        {
            // Null adorners and adorners that are not in a layer are ignored.
            AdornerLayer adornerLayer = adorner?.Parent as AdornerLayer;
            if (adornerLayer != null) adornerLayer.Remove(adorner);
        }

        private void FocusNextSelectedItem()
        {
            // The first selected canvas element other than the focus item is the fallback for the
            // next focus.
            FrameworkElement nextItem = null;
            foreach (var item in _itemsSelected.Keys)
            {
                if (item != _focusItem)
                {
                    nextItem = item;
                    break;
                }
            }

            // With nothing focused, the fallback takes focus directly; when it is null as well,
            // SetFocusItem returns at once.
            if (FocusedItem == null) 
			{ 
				SetFocusItem(nextItem, false);
				return;
			}

            // The focus item leaves _itemsSelected first, so ClearFocusItem, which SetFocusItem
            // calls with keepSelected false, leaves it unselected.
            if (_focusItem != null) _itemsSelected.Remove(_focusItem);

            // With selection A (focus), B and C, deselecting A picks B: A is dropped, two items
            // remain, and SetFocusItem(B) replaces A's resizing adorner with its unselected select
            // adorner and gives B a resizing adorner. When nothing else is selected, focus is
            // cleared to null.
            if (this.ClientSelectedItemsCount > 1)
            {
                FrameworkElement nextFocus = null;
                foreach (var item in this.SelectedItems)
                {
                    if (nextFocus != null)
                    {
                        nextFocus = item;
                        break;
                    }
                    else if (item == _focusItem)
                    {
                        nextFocus = item;
                    }
                }
                // When the scan through SelectedItems finds no item after the focus, the fallback
                // element is used.
                if (nextFocus == null || nextFocus == _focusItem) nextFocus = nextItem;

                SetFocusItem(nextFocus, false);
                return;
            }

            SetFocusItem(nextItem, false);
        }

        //********************************************************************************

        private void SetClientCopyCursor(Boolean dragCopy)
        {
            // While dragging the cursor shows copy or move; at any other time it returns to the
            // arrow.
            if (_drag.IsDragging)
            {
                if (dragCopy)
                    _client.Cursor = Cursors.DragCopy;
                else 
                    _client.Cursor = Cursors.Drag;
            }
            else
                _client.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        private void SetAdornerInfo(SelectAdornerDiv decorator, FrameworkElement element)
        {
            // Looks up schema nodes by the element's name, passing null when the element is null.
            SchemaNode[] nodes = _client.SchemaMap.FindNodes(element?.Name);
            SetAdornerInfo(decorator, element, nodes);
        }

        private void SetAdornerInfo(SelectAdornerDiv decorator, FrameworkElement element, SchemaNode[] nodes)
        {
            // Builds one label entry per node, with attributes prefixed "@": an element node Name
            // and an attribute node id give "Name" and "@id". The nodes array must not be null,
            // and a null decorator receives no text.
            List<string> sequence = new List<string>(nodes.Length);
            foreach (var nd in nodes) {
                sequence.Add(((nd.NodeType == ESchemaNodeType.Attribute) ? "@" : "") + nd.NodeName);
            }
            decorator?.SetInfoText(sequence);
        }

        //**************************************************************************

        private void EditSelectedControlsText()
        {
            var sb = _client.StudioSandbox;
            var framework = _client.DocumentType.CodeFramework;
            // Components are left out; F4 edits text only on canvas controls.
            var wpfControls = this.SelectedItems.Where(e1 => !(e1 is IDesignerComponent)).ToArray();
            if (wpfControls != null && wpfControls.Length > 0)
            {
                // contetnot has two types of types
                // first whos type is String
                // second whos type is Object (like Button and LinkButton)
                var textContentFE = wpfControls.Where(f => sb.HasControlEditableProperty(null, f.GetType(), "Text", framework)).ToArray();
                // Controls with an editable Text property go in the first group; of the rest,
                // those with an editable Content property go in the second.
                var objectContentFE = wpfControls.Except(textContentFE).Where(f => sb.HasControlEditableProperty(null, f.GetType(), "Content", framework)).ToArray();

                // The edit only proceeds when every control falls into one of the two groups.
                if (textContentFE.Length + objectContentFE.Length == wpfControls.Length) // all selected elemnst has text/label proerty
                {
                    string[] textC, contentC;

                    textC = textContentFE.Select(e => TypeHelper.GetPropertyValue(e, "Text") as string ?? "").ToArray();
                    contentC = objectContentFE.Select(e => TypeHelper.GetPropertyValue(e, "Content") as string ?? "").ToArray();

                    // Because the groups together make up a non-empty selection, at least one
                    // array has an element here. The start value is the shared text, or null if
                    // any value differs: "OK" and "OK" give "OK", "OK" and "Cancel" give null. A
                    // Content that is not a string reads as "".
                    string content = textContentFE.Length != 0 ? textC[0] : contentC[0];
                    foreach (string s in textC) if (content != s) { content = null; break; }
                    foreach (string s in contentC) if (content != s) { content = null; break; }

                    // A single control is edited directly under its own name; more controls are
                    // edited together under a combined title.
                    bool isTextContent = (textContentFE.Length == 1 && objectContentFE.Length == 0);
                    bool isObjContent = (textContentFE.Length == 0 && objectContentFE.Length == 1);
                    string formName = (isTextContent ? textContentFE[0].Name + ".Text" :
                        (isObjContent ? objectContentFE[0].Name + ".Content" : "<multiple> Text/Content"));
                    content = sb.EditString(_client, formName, content);

                    if (content != null)
                    {
                        if (isTextContent)
                        { TypeHelper.SetPropertyValue(textContentFE[0], "Text", content); }
                        else if (isObjContent)
                        { TypeHelper.SetPropertyValue(objectContentFE[0], "Content", content); }
                        else
                        {
                            // Old values are recorded for undo, text controls first and content
                            // controls after them at offset tcc, so all changes form one undo
                            // step. Null from the editor means cancelled, and nothing is written.
                            var tcc = textContentFE.Length;
                            PropertyChangeEx[] pcs = new PropertyChangeEx[wpfControls.Length];
                            _client.BeginPropsUpdate();
                            for (int i = 0; i < textContentFE.Length; i++)
                            {
                                pcs[i] = new PropertyChangeEx("Text", textContentFE[i], textC[i]);
                                TypeHelper.SetPropertyValue(textContentFE[i], "Text", content);
                            }
                            for (int i = 0; i < objectContentFE.Length; i++)
                            {
                                pcs[i + tcc] = new PropertyChangeEx("Content", objectContentFE[i], contentC[i]);
                                TypeHelper.SetPropertyValue(objectContentFE[i], "Content", content);
                            }
                            _client.EndPropsUpdate();
                            _client.RegisterUndoSetPropMultiEx("Text/Content", pcs);
                        }
                    }
                }
            }
        }

        private void EditSelectedControlsProperty(String propertyName)
        {
            FrameworkElement[] wpfControls = this.SelectedControls;
            if (wpfControls.Length > 0)
            {
                // Edits one property on all selected canvas controls. The start value comes from
                // ExtractCommonValue, and the title shows the control's name or "<multiple>".
                String formName = wpfControls.Length == 1 ? wpfControls[0].Name : "<multiple>";
                // A common value that is not a string becomes null through the cast.
                String propertyValue = ExtractCommonValue(wpfControls, propertyName) as String;
                propertyValue = _client.StudioSandbox.EditString(_client, formName + ": " + propertyName, propertyValue);
                if (propertyValue != null)
                {
                    // A single control is set directly; several controls have each old value saved
                    // through its PropertyDescriptor before it is overwritten, and are registered
                    // as one undo step.
                    if (wpfControls.Length == 1)
                    {
                        TypeHelper.SetPropertyValue(wpfControls[0], propertyName, propertyValue);
                    }
                    else
                    {
                        // The writes are bracketed by BeginPropsUpdate and EndPropsUpdate before
                        // undo registration.
                        PropertyChange[] pcs = new PropertyChange[wpfControls.Length];
                        _client.BeginPropsUpdate();
                        for (int i = 0; i < wpfControls.Length; i++)
                        {
                            FrameworkElement control = wpfControls[i];
                            PropertyDescriptor pd = TypeHelper.GetPropertyDescriptor(control, propertyName);
                            pcs[i] = new PropertyChange(control, pd.GetValue(control)); // saving old property value
                            pd.SetValue(control, propertyValue);
                        }
                        _client.EndPropsUpdate();

                        // register undo
                        _client.RegisterUndoSetPropMulti(propertyName, pcs);
                    }
                }
            }
        }

        private void SetSelectedControlsProperty(String propertyName, Type propertyType, Object value1, Object value2)
        {
            // Only selected controls that have the property with the given type take part.
            FrameworkElement[] wpfControls = this.SelectedControls.Where(c => TypeHelper.HasProperty(c, propertyName, propertyType)).ToArray();

            if (wpfControls.Length > 0)
            {
                // Toggles by the first control: if its value equals value1 all get value2,
                // otherwise all get value1. With Ctrl+B a bold first control makes every control
                // Normal, and any other weight makes every control Bold.
                Object currentValue = TypeHelper.GetPropertyValue(wpfControls[0], propertyName);
                if (Object.Equals(currentValue, value1)) currentValue = value2;
                else currentValue = value1;

                // As in EditSelectedControlsProperty, a single control is set directly and several
                // are recorded for undo as one step.
                if (wpfControls.Length == 1)
                {
                    TypeHelper.SetPropertyValue(wpfControls[0], propertyName, currentValue);
                }
                else
                {
                    PropertyChange[] pcs = new PropertyChange[wpfControls.Length];
                    _client.BeginPropsUpdate();
                    for (int i = 0; i < wpfControls.Length; i++)
                    {
                        FrameworkElement control = wpfControls[i];
                        PropertyDescriptor pd = TypeHelper.GetPropertyDescriptor(control, propertyName);
                        pcs[i] = new PropertyChange(control, pd.GetValue(control)); // saving old property value
                        pd.SetValue(control, currentValue);
                    }
                    _client.EndPropsUpdate();

                    // register undo
                    _client.RegisterUndoSetPropMulti(propertyName, pcs);
                }
            }
        }

        //********************************************************************************

        /*
         * Metoda prohleda vsechny deti, o kterych vi, a zda kontejner vlastni cilovy kontejner. (A to i v pripade, ze se jedna o jeden a ten samy)
         */
        public static Boolean ContainerContainsOrIsSelf(FrameworkElement container, FrameworkElement container2)
		{
			// Searches recursively down from container for container2 and also returns true when
			// both are the same element.
			if (container == container2)
			{
				return true;
			}

			Panel parentPanel = container as Panel;

			// A Panel is searched through its Children, and a control that is both a Panel and a
			// container is searched only there; other containers are searched through
			// EnumerateElements(true).
			if (parentPanel != null)
			{
				foreach (var control in parentPanel.Children)
				{
					if (ContainerContainsOrIsSelf(control as FrameworkElement, container2))
					{
						return true;
					}
				}
			}
			else
			{
				// Each child goes through the same test, so the search covers the whole subtree.
				IDesignControlsContainer parentContainer = container as IDesignControlsContainer;
				if (parentContainer != null)
				{
					foreach (var control in parentContainer.EnumerateElements(true))
					{
						if (ContainerContainsOrIsSelf(control, container2))
						{
							return true;
						}
					}
				}
			}

			return false;
		}
		//********************************************************************************

		public static Point GetElementLocation(FrameworkElement element)
        {
            // Canvas.Left and Canvas.Top are NaN when they were never set.
            return new Point(Canvas.GetLeft(element), Canvas.GetTop(element));
        }

        public static Size GetElementSize(FrameworkElement element)
        {
            // Returns the explicit size, which is NaN on an axis that sizes automatically.
            return new Size(element.Width, element.Height);
        }

        public static Rect GetElementRect(FrameworkElement element)
        {
            // Reads the non-public UIElement.VisualOffset by reflection, so the rectangle is
            // relative to the visual parent and uses the actual laid-out size.
            Vector vect = (Vector)_piVisualOffset.GetValue(element);
            return new Rect(vect.X, vect.Y, element.ActualWidth, element.ActualHeight);
        }

        public Rect GetElementRectAbsolute(FrameworkElement element)
        {
            // Adds up visual offsets while walking VisualTreePart parents within the current
            // design panel until none is left: an element at (5,5) inside a container at (100,40)
            // gives (105,45).
            Rect result = new Rect(0, 0, element.ActualWidth, element.ActualHeight);
            while (element != null)
            {
                Vector vect = (Vector)_piVisualOffset.GetValue(element);
                VisualTreePart part = new VisualTreePart(element, _client.CurrentDesignPanel);
                result.X += vect.X;
                result.Y += vect.Y;
                element = part.Parent;
            }
            return result;
        }

        public static Double GetElementWidth(FrameworkElement element)
        {
            // Returns the explicit width if set, otherwise the laid-out width: Width NaN with
            // ActualWidth 80 gives 80.
            if (!Double.IsNaN(element.Width))
                return element.Width;
            return element.ActualWidth;
        }

        public static Double GetElementHeight(FrameworkElement element)
        {
            if (!Double.IsNaN(element.Height))
                return element.Height;
            return element.ActualHeight;
        }

        //********************************************************************************

        public static Double Round(Double number)
        {
            // Rounds to the configured number of decimals only when rounding is enabled in the
            // options; otherwise the value is unchanged.
            if (Options.FormsDesignerOptions.UseCoordinatesRounding)
            { return Math.Round(number, Options.FormsDesignerOptions.ControlsCoordsDecimals); }
            return number;
        }

        private Double GetOptionSnapSpacePoints()
        {
            // Gap placed between snapped elements, read from the studio configuration with 0 as
            // default.
            return Studio.Core.Configuration.StudioConfig.GetDouble("Calrerix.Forms.Designer.Settings", "SnapSpacePoints", 0).Value;
        }

        //***************************************************************

        internal ContainerPanelInfo GetFocusedContainer()
        {
            // Describes the focus item as a drop location: itself when it is a design container,
            // with no panel, or when it is a Panel; otherwise its parent Panel together with the
            // design container above it. Returns null without a focus item or when the parent is
            // not a Panel.
            if (_focusItem != null)
            {
                IDesignControlsContainer innerContainer = _focusItem as IDesignControlsContainer;
                if (innerContainer != null)
                {
                    return new ContainerPanelInfo(innerContainer, null, _focusItem);
                }
                // A Panel acts as its own target, with no container.
                if (_focusItem is Panel)
                {
                    return new ContainerPanelInfo(null, _focusItem as Panel, _focusItem);
                }

                // For other elements, PanelWrapper finds the nearest design container above the
                // focus item, searching within the current design panel.
                Panel outerContainer = _focusItem.Parent as Panel;
                if (outerContainer != null)
                {
                    IDesignControlsContainer parentContainer = PanelWrapper.FindParentContainer(_focusItem, _client.CurrentDesignPanel);
                    return new ContainerPanelInfo(parentContainer, outerContainer, _focusItem);
                }
            }

            // no focused item
            return null;
        }

        internal ContainerPanelInfo GetTopDesignContainerAtPoint(Point pt)
        {
            Panel foundPanel = null;
            IDesignControlsContainer foundDesignContainer = null;
            FrameworkElement foundElement = null;

            var designPanel = _client.CurrentDesignPanel;
            // Hit testing uses design panel coordinates; a hit that is not a FrameworkElement
            // counts as no hit.
            var element = VisualTreeHelper.HitTest(designPanel, pt)?.VisualHit as FrameworkElement;

			// No hit, or a hit on the panel itself, makes the design panel the target with no
			// container and no element.
			if (element == designPanel || element == null)
			{
				// vraceni null = neni podporovany zadny container, kam by bylo mozne prvek vlozit
				return new ContainerPanelInfo(null, designPanel, null);
			}

			// vyhledani nejvyssiho DivDesignPanel
			while (element != null && !_itemsAll.ContainsKey(element))
			{
				// Climbs from the hit visual to the first registered element, jumping to
				// TemplatedParent when there is one, so parts of a control template lead to the
				// control.
				if (element.TemplatedParent != null)
				{
					element = element.TemplatedParent as FrameworkElement;
				}
				else
				{
					element = VisualTreeHelper.GetParent(element) as FrameworkElement;
				}
			}

			// Reaching no registered element, or only the design panel, again makes the design
			// panel the target.
			if (element == designPanel || element == null)
			{
				// vraceni null = neni podporovany zadny container, kam by bylo mozne prvek vlozit
				return new ContainerPanelInfo(null, designPanel, null);
			}

			// vime nejvyssi element v DivDesignPanel, ovsem jeste nevime, zda se jedna o panel, container nebo komponenta, ktera panel ani container neni

			// pokud se jedna panel nebo container, velmi dobre
			// jinak se jedna o nejake vnorene, ktere je mozne ukotvit do panelu (hledame panel i container, ktery se nahore vyhodnotil jako null)

			foundDesignContainer = element as IDesignControlsContainer;
			// The registered element decides the result. A container supplies its active designer
			// layer as the panel; a Panel is its own panel; another element takes its parent
			// Panel.
			if (foundDesignContainer == null)
			{
				// pokus kontrolu na panel a jednicku
				foundPanel = element as Panel;
				if (foundPanel == null)
				{
					// A parent that is not a Panel, or is not registered, leads to a search for
					// the nearest parent container; the unregistered parent stays in the result as
					// the panel.
					foundPanel = element.Parent as Panel;
					if (foundPanel == null || !_itemsAll.ContainsKey(foundPanel)) // ignorujeme layera
					{
						// FindParentContainer may return null, in which case the result has
						// neither container nor registered panel.
						foundDesignContainer = PanelWrapper.FindParentContainer(element);
					}
				}
				foundElement = element;
			}
			else
			{
				// The container's active designer layer is where dropped controls go.
				foundPanel = foundDesignContainer.GetActiveDesignerLayer();
				foundElement = element;
			}

			return new ContainerPanelInfo(foundDesignContainer, foundPanel, foundElement);
        }

        internal FrameworkElement GetTopDesignElementAtPoint(Panel reference, Point pt)
        {
            // Returns null for a hit on the reference panel itself and for no hit.
            var element = VisualTreeHelper.HitTest(reference, pt)?.VisualHit as FrameworkElement;
            var topElement = element;
            if (element == reference) return null;
            if (element != reference && element != null)
            {
                // One TemplatedParent jump first, so a click on a template part starts from its
                // control.
                if (!_itemsAll.ContainsKey(element))
                {
                    if (element.TemplatedParent != null)
                    {
                        element = element.TemplatedParent as FrameworkElement;
                    }
                }

                // vyhledani nejvyssiho DivDesignPanel
                while (element != null && !_itemsAll.ContainsKey(element))
                {
                    // topElement keeps the last element visited before the walk leaves the visual
                    // tree.
                    topElement = element;
                    element = VisualTreeHelper.GetParent(element) as FrameworkElement;
                }

                // If no registered ancestor exists, the parent container of that top element
                // within the reference panel is returned, which may also be null.
                if (element == null)
                {
                    element = PanelWrapper.FindParentContainer(topElement, reference) as FrameworkElement;
                }
            }
            return element;
        }

        internal void SetDropTargetRect(ContainerPanelInfo cpi, Point? point)
        {
            // A target on the design panel itself, or no target at all, gives a null decorated
            // element, so the indicator goes to the page adorner; otherwise the container element
            // or the panel is marked. SetDragMode passes null and null here, which clears the last
            // target.
            FrameworkElement decoratedElement = cpi?.Panel == _client.CurrentDesignPanel
                ? null
                : cpi?.ContainerElement ?? cpi?.Panel;

            // The previous target's drag-over mark goes off when the target changes; with no
            // previous target, the page adorner's indicator is cleared.
            if (_drag.Target != null)
            {
                if (decoratedElement != _drag.Target)
                {
                    _itemsAll[_drag.Target].IsDragOverIndicated = false;
                }
            }
            else
            {
                _pageAdorner.SetDropTargetRect(null);
            }

            _drag.Target = decoratedElement;

            // The decorated element must be registered, since its adorner is taken from _itemsAll
            // by index.
            if (point != null)
            {
				if (decoratedElement != null)
                {
                    var adorner = _itemsAll[decoratedElement];
                    adorner.IsDragOverIndicated = true;
                    Rect rect = CalculateDropRect(cpi, point.Value);
                    var renderRect = new Rect(rect.X, rect.Y, rect.Width, rect.Height);
                    adorner.SetDropTargetRect(renderRect);
                }
                else
                {
					Rect rect = CalculateDropRect(cpi, point.Value);
					var renderRect = new Rect(rect.X, rect.Y, rect.Width, rect.Height);
					_pageAdorner.SetDropTargetRect(renderRect);
                }
            }
            else
            {
                _pageAdorner.SetDropTargetRect(null);
            }

            // The info is stored even when null, and DragFinish reads it as the drop target.
            _drag.DropTarget = cpi;
        }

        private Rect CalculateDropRect(ContainerPanelInfo cpi, Point relativePoint)
        {
			Rect rect = new Rect();

            // Without a specific child under the cursor, or with the cursor over the panel or
            // container itself, the child nearest to the point is used.
            FrameworkElement control = cpi.OrigElement;
            Int32 lastControl = -1, insertControl = -1;
            // When that search also finds nothing, the panel is empty and the bar goes to the
            // panel's start below.
            if (control == null || control == cpi.Panel || control == cpi.Container)
            {
                control = GetPanelChildNearestToPoint(cpi.Panel, relativePoint);
            }

            // pokud existuje element, pod kurzor mysi, pouzijeme element z fokusu, ktery se testuje, zda je validni container
            if (control != null)
            {
                // Indexes refer to the target panel's children, and positions to their visual
                // offsets.
                Int32 childrenCount = cpi.Panel.Children.Count;
                Int32 childIndex = cpi.Panel.Children.IndexOf(control);
                Rect elementRect = GetElementRect(control);

                // The left half of a child puts the bar at its left edge and inserts at its index,
                // paired with the previous sibling. The right half puts the bar at its right edge
                // and inserts after it when there is a next sibling; otherwise the index stays -1
                // and the drop appends. With three children, the right half of index 2 gives -1.
                Double diff = relativePoint.X - elementRect.X;
                Double half = elementRect.Width / 2;

                // it is at the left or right
                if (diff < half)
                {
                    rect.X = elementRect.X - DROPRECT_WIDTH_HALF;
                    if (childIndex > 0) lastControl = childIndex - 1; // previous
                    insertControl = childIndex;
                }
                else
                {
                    rect.X = elementRect.Right - DROPRECT_WIDTH_HALF;
                    // Only a next sibling allows an explicit index; the last child keeps -1.
                    if (childIndex < childrenCount - 1)
                    {
                        lastControl = childIndex + 1; // next one
                        insertControl = childIndex + 1;
                    }
                }

                // there are controls in line around
                if (lastControl != -1)
                {
                    // When the neighbour fits on the same line according to AreRectsInLine, the
                    // bar spans both elements vertically, plus 5 above and below.
                    Rect lastRect = GetElementRect(cpi.Panel.Children[lastControl] as FrameworkElement);
                    if (AreRectsInLine(elementRect, lastRect, childIndex < lastControl, cpi.Panel.ActualWidth))
                    {
                        rect.Y = Math.Min(elementRect.Y, lastRect.Y) - DROPRECT_WIDTH_HALF;
                        rect.Height = Math.Max(elementRect.Bottom, lastRect.Bottom) - rect.Y + DROPRECT_WIDTH_HALF;
                    }
                    else
                    {
                        // no info about position around
                        lastControl = -1;
                    }
                }

                // Otherwise the bar covers the child alone: a child at Y 20, height 30 gives a bar
                // at Y 15, height 40.
                if (lastControl == -1) // no one element at line
                {
                    // vertical resize
                    rect.Y = elementRect.Y - DROPRECT_WIDTH_HALF;
                    rect.Height = elementRect.Height + DROPRECT_WIDTH_HALF * 2;
                }
            }

            // No controls in Panel, place to begin
            if (control == null)
            {
                // An empty panel puts a bar at (1,1) with the panel's full height, and the index
                // stays -1.
                rect = new Rect(1, 1, 0, cpi.Panel.ActualHeight);
            }

            // The index is stored for DragFinish, so this method changes the drag state as well as
            // returning a rectangle.
            _drag.ChildIndex = insertControl;

            // set width
            rect.Width = DROPRECT_WIDTH_HALF * 2;

            return rect;
        }

        private Boolean AreRectsInLine(Rect rc, Rect rc2, Boolean leftFirst, Double parentWidth)
        {
            // True when the space left to the right of the earlier rectangle is at least the
            // other's width: parent width 300, earlier Right 200 and other width 80 give 100 >=
            // 80.
            if (leftFirst) return ((parentWidth - rc.Right) >= rc2.Width);
            else return ((parentWidth - rc2.Right) >= rc.Width);
        }

        /// <summary>
        /// Najde control, ktery je nejblise bodu pt.
        /// </summary>
        /// <param name="panel"></param>
        /// <param name="pt">Bod v koordinatech panelu</param>
        /// <returns></returns>
        public FrameworkElement GetPanelChildNearestToPoint(Panel panel, Point pt)
        {
            // Measures the distance to eight points of each child: four corners and four edge
            // midpoints. The closest child wins, and on a tie the earlier child is kept. With a
            // child at (0,0,100,20) and the point (50,30), the bottom midpoint (50,20) is 10 away.
            if (panel.Children.Count == 0) return null;

            Double absMinDistance = Double.PositiveInfinity;
            FrameworkElement absMin = null;
            Vector ptVect = new Vector(pt.X, pt.Y);

            // The array is reused for each child and filled from that child's rectangle.
            Vector[] vecots = new Vector[8];
            foreach (FrameworkElement child in panel.Children)
            {
                Rect rect = GetElementRect(child);
                Double halfW = rect.Left + rect.Width / 2;
                Double halfH = rect.Top + rect.Height / 2;
                vecots[0] = new Vector(rect.Left, rect.Top);
                vecots[1] = new Vector(rect.Right, rect.Top);
                vecots[2] = new Vector(rect.Right, rect.Bottom);
                vecots[3] = new Vector(rect.Left, rect.Bottom);
                vecots[4] = new Vector(halfW, rect.Top);
                vecots[5] = new Vector(rect.Right, halfH);
                vecots[6] = new Vector(halfW, rect.Bottom);
                vecots[7] = new Vector(rect.Left, halfH);

                foreach (Vector vect in vecots)
                {
                    // Length is never negative, so Math.Abs has no effect on the value.
                    Double dist = Math.Abs((vect - ptVect).Length);
                    if (dist < absMinDistance)
                    {
                        absMinDistance = dist;
                        absMin = child;
                    }
                }
            }

            return absMin;
        }


        private Boolean IsAdornerThumbClick(System.Windows.Input.MouseButtonEventArgs e)
        {
            // True for presses on an AdornerDecorator or on a Thumb or an element templated from
            // one, so handles of a resizing adorner are left to the adorner.
            return  e.Source is AdornerDecorator || e.OriginalSource is System.Windows.Controls.Primitives.Thumb
                    || e.OriginalSource is FrameworkElement && (e.OriginalSource as FrameworkElement).TemplatedParent is System.Windows.Controls.Primitives.Thumb;
        }

        //*************************************************************

        private void client_PreviewKeyDown(Object sender, KeyEventArgs e)
        {
            Double stepX = 0, stepY = 0;
            var modifiers = e.KeyboardDevice.Modifiers;
            // With Alt held WPF reports Key.System and puts the real key in SystemKey, so both
            // arrows and F keys are read the same way.
            var key = e.Key != System.Windows.Input.Key.System ? e.Key : e.SystemKey;
            Boolean isAlt = modifiers.HasFlag(ModifierKeys.Alt);
            Boolean isShift = modifiers.HasFlag(ModifierKeys.Shift);
            Boolean isCtrl = modifiers.HasFlag(ModifierKeys.Control);

            #region Drag operations

            // drag operations
            if (_drag.IsDragging)
            {
                // control pressed/released - copy
                if (key == System.Windows.Input.Key.LeftCtrl || key == System.Windows.Input.Key.RightCtrl)
                {
                    // During a drag a Ctrl press only switches to the copy cursor and ends key
                    // handling.
                    SetClientCopyCursor(true);
                    return;
                }
            }

            switch (key)
            {
                #region draging, selecting, delete

                // Escape cancels a drag, else a rectangle selection, else clears the selection and
                // shows the page properties.
                case System.Windows.Input.Key.Escape:
                    if (_drag.IsDragging)
                    {
                        // cancel drag
                        DragFinish(true, false);
                    }
                    else if (_drag.IsSelecting)
                    {
                        // cancel selection
                        DragSelectFinish(true);
                    }
                    else
                    {
                        // deselect all
                        DeselectAll(null);
                        _client.ShowCurrentPageProperties();
                    }
                    e.Handled = true;
                    break;

                // Arrow keys only set a step here; the move or resize happens after the switch.
                case System.Windows.Input.Key.Left:
                    stepX = -1;
                    break;

                case System.Windows.Input.Key.Right:
                    stepX = 1;
                    break;

                case System.Windows.Input.Key.Up:
                    stepY = -1;
                    break;

                case System.Windows.Input.Key.Down:
                    stepY = 1;
                    break;

                case System.Windows.Input.Key.Delete:
                    // Deletion is done through the client's undo registration rather than by
                    // calling Delete here.
                    _client.RegisterUndoDeleteControls();
                    e.Handled = true;
                    break;

                #endregion

                #region focus next items

                case System.Windows.Input.Key.Tab:
                    if (!modifiers.HasFlag(ModifierKeys.Control))
                    {
                        // Exactly Shift moves backward, any other set without Ctrl moves forward;
                        // Ctrl+Tab is left unhandled.
                        FocusNextControl((modifiers != ModifierKeys.Shift), FocusedItem);
                        e.Handled = true;
                    }
                    break;

                #endregion

                #region text edit

                case System.Windows.Input.Key.F4:
                    if (modifiers == ModifierKeys.None) { EditSelectedControlsText(); e.Handled = true; }
                    break;

                // styles
                case System.Windows.Input.Key.F5:
                    if (modifiers == ModifierKeys.None) { EditSelectedControlsProperty("Html5.Class"); e.Handled = true; }
                    break;

                // labels
                case System.Windows.Input.Key.F6:
                    if (modifiers == ModifierKeys.None)
                    {
                        // All returns true for an empty selection, so the editor also opens then;
                        // mixed selections get a warning.
                        if (this.SelectedControls.All(c => c is System.Windows.Controls.CheckBox || c is System.Windows.Controls.RadioButton))
                        {
                            EditSelectedControlsProperty("Html5.LabelClass");
                        }
                        else
                        {
                            _client.StudioSandbox.ShowMessage("Only CheckBox or RadioButton controls must be selected!",
                                "Edit property Html5.LabelClass",
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                        e.Handled = true;
                    }
                    break;

                // attributes
                case System.Windows.Input.Key.F7:
                    if (modifiers == ModifierKeys.None) { EditSelectedControlsProperty("Html5.Attributes"); e.Handled = true; }
                    break;

                #endregion

                #region properties

                case System.Windows.Input.Key.F2:
                    if (modifiers == ModifierKeys.None) { _client.StudioSandbox.FocusPropertyGrid(true); e.Handled = true; }
                    break;

                case System.Windows.Input.Key.Return:
                    if (modifiers == ModifierKeys.Alt) { _client.StudioSandbox.FocusPropertyGrid(false); e.Handled = true; }
                    break;

                #endregion

                #region selection

                case System.Windows.Input.Key.Add:
                case System.Windows.Input.Key.OemPlus:
                    // Ctrl with Plus selects the focus item again, and Ctrl with Minus deselects
                    // it; neither marks the key as handled.
                    if (modifiers == ModifierKeys.Control && _focusItem != null) Select(_focusItem, true);
                    break;

                case System.Windows.Input.Key.Subtract:
                case System.Windows.Input.Key.OemMinus:
                    if (modifiers == ModifierKeys.Control && _focusItem != null) Deselect(_focusItem);
                    break;

                #endregion

                #region text properties

                case System.Windows.Input.Key.B:
                    if (modifiers == ModifierKeys.Control)
                    {
                        SetSelectedControlsProperty("FontWeight", typeof(FontWeight), FontWeights.Bold, FontWeights.Normal);
                        e.Handled = true;
                    }
                    break;

                case System.Windows.Input.Key.I:
                    if (modifiers == ModifierKeys.Control)
                    {
                        SetSelectedControlsProperty("FontStyle", typeof(FontStyle), FontStyles.Italic, FontStyles.Normal);
                        e.Handled = true;
                    }
                    break;

                case System.Windows.Input.Key.U:
                    if (modifiers == ModifierKeys.Control)
                    {
                        SetSelectedControlsProperty("TextDecorations", typeof(TextDecorationCollection), TextDecorations.Underline, null);
                        e.Handled = true;
                    }
                    break;

                #endregion
            }

            // With Shift, arrows resize: Shift+Ctrl without Alt does nothing and leaves the key
            // unhandled, and Alt multiplies by 10, so Shift+Alt+Left gives -10 in width. The
            // resize is applied, then registered for undo with the same offsets.
            if (stepX != 0 || stepY != 0)
            {
                if (isShift)
                {
                    // This return skips e.Handled, so the key event continues on.
                    if (isCtrl && !isAlt) return;

                    if (isAlt)
                    {
                        stepX *= RESIZE_ALT_MULTIPLIER;
                        stepY *= RESIZE_ALT_MULTIPLIER;
                    }
                    this.ResizeSelected(stepX, stepY);
                    _client.RegisterUndoResizeControls(stepX, stepY);
                }
                else
                {
                    // Without Shift, the client receives one signed step: Left and Up both give
                    // -1, Right and Down +1.
                    _client.RegisterUndoShiftControls((Int32)(stepX + stepY));
                }
                e.Handled = true;
            }

            #endregion
        }

        private void client_PreviewKeyUp(Object sender, KeyEventArgs e)
        {
            // Releasing Ctrl during a drag goes back to the move cursor; DragFinish reads the
            // modifiers again when the button is released.
            if (_drag.IsDragging)
            {
                // control pressed/released - copy
                if (e.Key == System.Windows.Input.Key.LeftCtrl || e.Key == System.Windows.Input.Key.RightCtrl)
                {
                    SetClientCopyCursor(false);
                }
            }
        }

        //*************************************************************

        private void clientComponentPanel_ComponentItemClicked(Object sender, ComponentClickedEventArgs e)
        {
            // A click on no item clears the whole selection.
            if (e.Item == null)
            {
                DeselectAll(null);
            }
            else
            {
                // With Ctrl or Shift, clicking the focused item passes focus on; a selected item
                // with no focus becomes focused; otherwise the item's selection toggles and the
                // property grid is refreshed.
                if (e.Control || e.Shift)
                {
                    if (e.Item.IsFocusedItem)
                        FocusNextSelectedItem();
                    else if (e.Item.IsSelected && this.FocusedItem == null)
                        _client.componentPanel.FocusedItem = e.Item;
                    else
                    {
                        e.Item.IsSelected = !e.Item.IsSelected;
                        _client.ShowProperties(FocusedItem);
                    }
                }
                else
                {
                    // A plain click focuses the item and keeps the rest of the selection only when
                    // the item was already selected.
                    SetFocusItem(e.Item, e.Item.IsSelected);
                }
            }
        }

        private void client_PreviewMouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
        {
            // if designer not focused, focus it
            _client.Activate();

            // Activating first means even a thumb press focuses the designer before the adorner
            // handles it.
            if (IsAdornerThumbClick(e)) return;

			var modifiers = System.Windows.Input.Keyboard.Modifiers;
			Boolean isCtrlDown = modifiers == ModifierKeys.Control;
            Boolean isShiftDown = modifiers == ModifierKeys.Shift;
            Boolean isAltDown = modifiers == ModifierKeys.Alt;

			var designPanel = _client.CurrentDesignPanel;
			Point ptPanel = e.GetPosition(designPanel);

			// Zjisteni prvku, na ktery bylo kliknuto
			FrameworkElement hitElement = e.OriginalSource as FrameworkElement;
			// When the source is a Panel, the registered element under the point is searched
			// inside it, with the point converted into that panel's coordinates.
			Panel clickedPanel = hitElement as Panel;
			if (clickedPanel != null)
            {
                Point ptClickedPanel = designPanel.TranslatePoint(ptPanel, clickedPanel);
                FrameworkElement foundChild = GetTopDesignElementAtPoint(clickedPanel, ptClickedPanel);
                if (foundChild != null) hitElement = foundChild;
            }
            
            // Without Alt, an unregistered hit is searched again from the design panel, and
            // finally e.Source is used if registered.
            if (!isAltDown)
            {
                if (!_itemsAll.ContainsKey(hitElement))
                {
                    hitElement = GetTopDesignElementAtPoint(designPanel, ptPanel);
                }

                // poslednim nalezenym na kterem jsme kliknuli je komponenta
                if (hitElement == null)
                {
                    hitElement = e.Source as FrameworkElement;
                    if (!_itemsAll.ContainsKey(hitElement))
                    {
                        hitElement = null;
                    }
                }
            }
            else
            {
                // With Alt no element is hit, so a drag started from here turns into a rectangle
                // selection.
                hitElement = null;
            }

            // storing click point
            _drag.SetStartPoint(ptPanel, designPanel.PointToScreen(ptPanel));

            // elemet is selectable
            if (hitElement != null)
            {
                // Start points are stored in panel and screen coordinates; MouseMoved compares
                // screen coordinates with the system drag distance.
                Boolean isSelected = _itemsSelected.ContainsKey(hitElement);

                _clickItem = hitElement;
                // A plain click focuses the element; Shift on a selected element deselects it;
                // Ctrl on an unselected one adds it. Ctrl on a selected element and Shift on an
                // unselected one change nothing.
                if (!isCtrlDown && !isShiftDown)
                    SetFocusItem(hitElement, isSelected);
                else
                {
                    if (isSelected)
                    {
                        if (isShiftDown) Deselect(hitElement);
                    }
                    else if (isCtrlDown)
                    {
                        Select(hitElement, true);
                        _client.ShowProperties(FocusedItem);
                    }
                }
            }

            DataGrid control = hitElement as DataGrid;
            // A press on a cell inside a DataGridCellsPanel focuses that cell and, when the hit
            // element is the grid, makes it the current cell; control is then set to null.
            DataGridCellsPanel cellsPanel = e.OriginalSource as DataGridCellsPanel;
            if (cellsPanel != null)
            {
                ptPanel = designPanel.TranslatePoint(ptPanel, cellsPanel);
                foreach (DataGridCell cell in cellsPanel.Children.OfType<DataGridCell>())
                {
                    if (GetElementRect(cell).Contains(ptPanel))
                    {
                        if (Keyboard.FocusedElement is DataGridCell)
                        {
                            System.Windows.Input.Keyboard.ClearFocus();
                        }
                        if (control != null) control.CurrentCell = new DataGridCellInfo(cell);
                        cell.Focus();
                        control = null;
                        break;
                    }
                }
            }

            // The event is left unhandled for design containers and for a DataGrid hit outside any
            // cell, so it continues to that element.
            e.Handled = !(hitElement is IDesignControlsContainer) && control == null;

            // Marks the button as down; the move handler starts a drag or rectangle selection only
            // while this is set.
            _isDown = true;
        }

        private void client_PreviewMouseLeftButtonUp(Object sender, MouseButtonEventArgs e)
        {
            // A drag ends as a cancel when the target was rejected and as a copy when exactly Ctrl
            // is held at release.
            if (_drag.IsDragging)
            {
                DragFinish(!_drag.IsTargetValid, Keyboard.Modifiers == ModifierKeys.Control);
            }
            else if (_drag.IsSelecting)
            {
                // rect. selection end
                DragSelectFinish(false);
            }
            else
            {
                // deselect all
                if (_clickItem == null)
                {
                    // A release without a clicked element clears the selection, unless the press
                    // was on an adorner thumb.
                    if (IsAdornerThumbClick(e)) return;
                    DeselectAll(null);
                    _client.ShowCurrentPageProperties();
                }
            }

            // The release is marked handled unless the press was on a DataGrid; the click state is
            // reset for the next press.
            e.Handled = !(_clickItem is DataGrid);
            _isDown = false;
            _clickItem = null;
        }

        private void client_PreviewMouseMove(Object sender, MouseEventArgs e)
        {
			var designPanel = _client.CurrentDesignPanel;
			Point pt = e.GetPosition(designPanel);

			Boolean isAltDown = Keyboard.Modifiers == ModifierKeys.Alt;
            
            // A running rectangle selection or drag is updated. Otherwise, once the pointer has
            // moved past the system drag distance with the button down, a drag starts on the
            // registered element under the current point unless Alt is held, and a rectangle
            // selection starts in every other case.
            if (_drag.IsSelecting)
            {
                DragSelectMove(pt);
                e.Handled = true;
            }
            else if (_drag.IsDragging)
            {
                DragMove(pt);
                e.Handled = true;
            }
            else if (_isDown)
            {
				// zahajeni operace drag and drop
				if (_drag.StartPoint != null && _drag.MouseMoved(designPanel.PointToScreen(pt)))
                {
                    // The element is taken at the current point, not at the press point.
                    FrameworkElement element = GetTopDesignElementAtPoint(designPanel, pt);
                    if (element != null && element != designPanel && !isAltDown)
                    {
                        DragStart(element);
                    }
                    else
                    {
                        DragSelectStart(pt);
                    }
                    e.Handled = true;
                }
            }
        }

        private void clientParent_PreviewMouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
        {
            // Presses that IsScrollbarClick reports as scrollbar presses are ignored.
            if (IsScrollbarClick(e)) return;
            
            Grid clientDesigner = _client.designGrid;
            // A press from designGrid's parent is raised again on designGrid with the same
            // arguments, and any other source raises it on itself, so the Preview handlers above
            // run for it.
            if (e.Source == clientDesigner.Parent)
            {
                // stand up the mouse left button down -- now will such be "myself :-)" (clientDesigner.Parent [class ContentPresenter] -> clientDesigner)
                clientDesigner.RaiseEvent(e);
            }
            else
            {
                // rozeslani do podrizenych vizualnich prvku, zda nechti event (napr. call FormsDesigner.DivDesignerServices.client_PreviewMouseLeftButtonDown)
                (e.Source as UIElement)?.RaiseEvent(e);
            }
        }

        private void clientParent_PreviewMouseLeftButtonUp(Object sender, MouseButtonEventArgs e)
        {
            Grid clientDesigner = _client.designGrid;
            // A release clears a mouse capture held by designGrid.
            if (Mouse.Captured == clientDesigner) clientDesigner.ReleaseMouseCapture();
        }

        //*************************************************************

        private void focusAdorner_FinalSizeChanged(Object sender, FinalSizeEventArgs e)
        {
            // The property grid is refreshed before the old size is registered for undo.
            _client.ShowProperties(_focusItem);
            _client.RegisterUndoSetControlSize(_focusItem, e.OldSize);
        }

        //*************************************************************************
        #region internal helper class for DragDrop support
        private class DragInfo
        {
            /// <summary>
            /// IsDragging and Focus are set together by SetDragging; IsSelecting is set directly by
            /// the selection methods.
            /// </summary>
            public bool IsDragging;
            public bool IsSelecting;
            public FrameworkElement Focus;
            /// <summary>
            /// Element whose adorner shows the drag-over mark, or null when the page adorner shows
            /// the indicator.
            /// </summary>
            public FrameworkElement Target;
            /// <summary>
            /// Set by DragMove; false means a release cancels the drag.
            /// </summary>
            public Boolean IsTargetValid;
            public ContainerPanelInfo DropTarget;
            /// <summary>
            /// Insertion index from CalculateDropRect, adjusted by DragFinish; -1 appends.
            /// </summary>
            public int ChildIndex = -1;
            /// <summary>
            /// StartPoint is in design panel coordinates and StartPointAbs in screen coordinates;
            /// both are set only by SetStartPoint.
            /// </summary>
            public Point? StartPoint { get; private set; }
            public Point? StartPointAbs { get; private set; }

            internal void SetDragging(FrameworkElement focus)
            {
                // Passing null ends the drag state.
                IsDragging = (focus != null);
                Focus = focus;
            }

            internal bool MouseMoved(Point ptScreen)
            {
                // Checks both axes against the system minimum drag distances, using screen
                // coordinates so the result does not depend on layout; SetStartPoint must have
                // been called first.
                return
                    Math.Abs(ptScreen.X - StartPointAbs.Value.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(ptScreen.Y - StartPointAbs.Value.Y) > SystemParameters.MinimumVerticalDragDistance;
            }

            internal void SetStartPoint(Point pt, Point ptScreen)
            {
                // Called on every left press, so each press starts a new threshold comparison.
                StartPoint = pt;
                StartPointAbs = ptScreen;
            }
        }
        #endregion
    }

} 
