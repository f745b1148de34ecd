using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Xml;
using System.Reflection;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Documents;
using Calrerix.Forms.Silverlight.Controls;
using Calrerix.XAML.Designer.Editors.Adorners;
using Calrerix.Studio.Core.Designers;
using Calrerix.Controls.Design;
using Calrerix.Studio.Core.XmlSchema;
using DInput = System.Windows.Input;
using DProps = System.ComponentModel.DesignerProperties;
using Calrerix.XAML.Designer.Controls;
using Calrerix.Studio.Core;
using Calrerix.Studio.Core.Toolbox;
using Calrerix.Studio.Core.Configuration;

namespace Calrerix.XAML.Designer.Editors
{
    /// <summary>
    /// Holds no static state; every instance is bound to one CanvasDesignerControl, and all
    /// selection state lives in the two dictionaries and the focus fields below, which the public
    /// methods keep consistent with the decorators and adorners drawn on screen.
    /// </summary>
    public class DesignerServices
    {
        /// <summary>
        /// Alt multiplies the arrow-key step, so Alt+Left moves the selection by -10 instead of -1
        /// and Shift+Alt+Right widens it by 10.
        /// </summary>
        const int ResizeAltMultiplier = 10;

        /// <summary>
        /// Custom clipboard format under which CopySelectedToClipboard stores a string array of
        /// serialized elements and Paste reads it back.
        /// </summary>
        internal const string CLIPBOARD_ELEMENT_LIST   = "CALRERIX.XAML_Designer.ElementList";
        internal const string CLIPBOARD_METADATA_LIST  = "CALRERIX.XAML_Designer.MetadataList";
        /// <summary>
        /// Name of the extra child element that CopyElement appends to a serialized element for
        /// each schema mapping; PasteElement strips these children before the XAML is parsed.
        /// </summary>
        internal const string MAPPING_ELEM             = "CALRERIX.XAML_Designer.ElementMapping";
        /// <summary>
        /// Attribute on each mapping element that holds the slash-separated path built by
        /// BuildSchemaNodePath, later resolved with SchemaMap.FindNode.
        /// </summary>
        internal const string MAPPING_ELEM_NODEPATH    = "NodePath";


        #region Private fields

        /// <summary>
        /// The designer control whose design panel, decorator layer, component panel, schema map,
        /// property grid and undo registration this class drives.
        /// </summary>
        private CanvasDesignerControl   _client;
        private Boolean                 _isDown;            // Indicates that left mouse button is down
        private Boolean                 _isDragging;        // User is dragging element with mouse
        private Boolean                 _isSelecting;       // User is selecting multiple elements with mouse
        private Rectangle               _rectDragSelect;    // Dragging selection rectangle
        private Point                   _ptDragStart;       // The mouse location when drag (move or select) starts
        private FrameworkElement        _focusItem;         // The control is placed in specific focus
        private FrameworkElement        _hilightedItem;     // The item with active hilighting state
        private FrameworkElement        _dragItem;          // The element that's being dragged
        private FrameworkElement        _clickItem;         // The element that was clicked inside of client while selecting, dragging, etc.
        private ResizingAdorner         _focusAdorner;      // The resize adorner is visible only for control that has focus
        /// <summary>
        /// Every registered element mapped to its decorator; an IDesignerComponent is stored with a
        /// null value, so any code reading values must allow null.
        /// </summary>
        private Dictionary<FrameworkElement, SelectDecorator> _itemsAll;       // The list of all the elements on client
        /// <summary>
        /// The selected canvas elements, including the focused one, which SetFocusItem adds;
        /// component panel selections are tracked by the component items themselves.
        /// </summary>
        private Dictionary<FrameworkElement, SelectDecorator> _itemsSelected;  // The list of all the selected elements on client
        private UniqueNamesCache        _uniqueNamesCache;  // The unique names cache for all controls

        #endregion

        #region Public API

        /// <summary>
        /// Counts only canvas selections; ClientSelectedItemsCount also adds the component panel's
        /// selected items.
        /// </summary>
        public int SelectedCount { get { return _itemsSelected.Count; } }

        /// <summary>
        /// Returns a copied array, so callers can change the selection while walking the result.
        /// </summary>
        public FrameworkElement[] SelectedItems
        {
            get
            {
                return _itemsSelected.Keys.ToArray();
            }
        }

        public Boolean IsMouseDragging { get { return _isDragging; } }

        public Boolean IsMouseSelecting { get { return _isSelecting; } }

        /// <summary>
        /// Falls back to the component panel's focused item when no canvas element has focus, so
        /// both kinds of focus are seen through one property.
        /// </summary>
        public FrameworkElement FocusItem { get { return _focusItem ?? _client.componentPanel.FocusedItem; } }

        public FrameworkElement HilightedItem
        {
            get { return _hilightedItem; }
            // Clearing the old highlight goes through the focus adorner when the old item is
            // focused, since its decorator is hidden while the adorner shows.
            set
            {
                if (_hilightedItem != null)
                {
                    if (_hilightedItem == _focusItem)
                    {
                        _focusAdorner.IsHilighted = false;
                    }
                    else
                    {
                        // The old item may have been unregistered while highlighted, and for a
                        // component the stored decorator is null, which is why the null check is
                        // needed.
                        _itemsAll.TryGetValue(_hilightedItem, out SelectDecorator decorator);
                        if (decorator != null)
                        {
                            decorator.IsHilighted = false;
                        }
                    }
                }

                // Only registered elements get a highlight and are scrolled into view; an
                // unregistered value is still stored so the next assignment can try to clear it.
                if (value != null && _itemsAll.ContainsKey(value))
                {
                    if (value == _focusItem)
                    {
                        _focusAdorner.IsHilighted = true;
                    }
                    else
                    {
                        SelectDecorator decorator = _itemsAll[value];
                        decorator.IsHilighted = true;
                    }
                    
                    value.BringIntoView();
                }

                // Stored last so the clearing step above still sees the previous item.
                _hilightedItem = value;
            }
        }

        public UniqueNamesCache NamesCache { get => _uniqueNamesCache; set => _uniqueNamesCache = value; }

        /// <summary>
        /// Yields canvas elements first, then the ComponentItem wrappers, and FocusNextControl
        /// relies on this order for Tab cycling. Only direct children of the current design panel
        /// are yielded, so elements nested inside containers are not part of the cycle.
        /// </summary>
        public IEnumerable<FrameworkElement> ClientItems
        {
            get
            {
                foreach (FrameworkElement element in _client.CurrentDesignPanel.Children)
                {
                    if (element is GridLayer) continue; // Don't include GridLayer item
                    yield return element;
                }

                foreach (ComponentItem componentItem in _client.componentPanel.Items)
                {
                    yield return componentItem;
                }
            }
        }

        /// <summary>
        /// Adds the registered entries, which include nested children and components, to the
        /// component panel's item count.
        /// </summary>
        public int ClientItemsCount { get { return _itemsAll.Count + _client.componentPanel.ItemsCount; } }

        /// <summary>
        /// Unlike ClientItems, yields the component object held by each selected ComponentItem, not
        /// the wrapper itself.
        /// </summary>
        public IEnumerable<FrameworkElement> ClientSelectedItems
        {
            get
            {
                foreach (FrameworkElement element in _itemsSelected.Keys)
                {
                    if (element is GridLayer) continue; // Don't include GridLayer item
                    yield return element;
                }

                foreach (ComponentItem componentItem in _client.componentPanel.Items)
                {
                    if (componentItem.IsSelected)
                    {
                        yield return componentItem.Element;
                    }
                }
            }
        }

        /// <summary>
        /// Builds location records for the current selection. Canvas records carry their schema
        /// mappings, while component records carry ChildIndex, the item's position among all
        /// component panel items. Selecting the first and third components yields indexes 0 and 2.
        /// </summary>
        public IList<ControlLocationInfo> GetClientSelectedMappedItems()
        {
            // The capacity counts canvas selections, which can include GridLayer entries that the
            // loop skips, so it is only a size hint.
            List<ControlLocationInfo> clientItems = new List<ControlLocationInfo>(ClientSelectedItemsCount);
            int index;

            foreach (FrameworkElement element in _itemsSelected.Keys)
            {
                if (element is GridLayer) continue; // Don't include GridLayer item

                clientItems.Add(new ControlLocationInfo(element)
                {
                    SchemaMappings = _client.SchemaMap.FindMappings(element)
                });
            }

            index = 0;
            foreach (ComponentItem componentItem in _client.componentPanel.Items)
            {
                if (componentItem.IsSelected)
                {
                    clientItems.Add(new ControlLocationInfo(componentItem.Element)
                    {
                        ChildIndex = index
                    });
                }
                // Advanced for every item, selected or not, so ChildIndex reflects the position in
                // the full component list.
                index++;
            }

            return clientItems;
        }

        public int ClientSelectedItemsCount { get { return _itemsSelected.Count + _client.componentPanel.SelectedItemsCount; } }

        /// <summary>
        /// Removes the resizing adorner and gives the element its select decorator back;
        /// CreateAddSelectDecorator reuses the decorator stored in _itemsAll and re-parents it to
        /// the right layer. With keepSelected the element stays in the selection, otherwise its
        /// decorator shows as unselected. When no adorner layer is found, no decorator is restored,
        /// but the focus fields are still cleared.
        /// </summary>
        public void ClearFocusItem(Boolean keepSelected)
        {
            if (_focusItem != null)
            {
                AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(_focusItem);

                if (adornerLayer != null)
                {
                    adornerLayer?.Remove(_focusAdorner);

                    SelectDecorator decorator = CreateAddSelectDecorator(_focusItem);

                    if (keepSelected)
                    {
                        _itemsSelected[_focusItem] = decorator;
                    }

                    decorator.IsSelected = keepSelected;
                }
            }

            _focusAdorner = null;
            _focusItem = null;
        }

        /// <summary>
        /// Reads the gap placed between neighbours by the snap commands from studio configuration;
        /// 0 means elements are placed edge to edge.
        /// </summary>
        private double GetOptionSnapSpacePoints()
        {
            return StudioConfig.GetDouble("Calrerix.Forms.Designer.Settings", "SnapSpacePoints", 0).Value;
        }

        /// <summary>
        /// The order matters: other items are deselected first unless the new focus is already
        /// selected, then the old focus is cleared, and only then is the adorner put on the new
        /// element. Passing null clears focus and shows empty properties, and passing the current
        /// focus returns at once.
        /// </summary>
        public void SetFocusItem(FrameworkElement newFocus, Boolean keepSelected)
        {
            if (newFocus == FocusItem) return;

            ComponentItem selCompItem;
            AdornerLayer adornerLayer;

            // If new focus item is selected, don't deselect other items
            if (!((selCompItem = newFocus as ComponentItem) != null && selCompItem.IsSelected) &&
                !(newFocus != null && _itemsSelected.ContainsKey(newFocus)) &&
                newFocus != null)
                DeselectAll(newFocus);

            // Clear currently selected item
            if (FocusItem != null)
            {
                // A component keeps focus as a flag on its ComponentItem, while a canvas element
                // keeps it as an adorner, so each kind is cleared its own way.
                selCompItem = FocusItem as ComponentItem;
                if (selCompItem != null)
                    selCompItem.IsFocusedItem = false; // remove focus from ComponentItem
                else
                    ClearFocusItem(keepSelected); // remove focus from WPF item
            }

            if (newFocus != null)
            {
                if (newFocus is ComponentItem newCompItem)
                {
                    _client.componentPanel.SetFocusItem(newCompItem.Element as IDesignerComponent);
                }
                else
                {
                    // Hide focus adorner if showing
                    if (_itemsAll.ContainsKey(newFocus)) RemoveDecorator(_itemsAll[newFocus]);

                    // Forces a layout pass so the element's current size is in place before the
                    // adorner is built around it.
                    newFocus.UpdateLayout();

                    adornerLayer = AdornerLayer.GetAdornerLayer(newFocus);
                    // The adorner type depends on the element's control type, and its grid
                    // snapping follows the client's grid setting.
                    _focusAdorner = CreateResizingAdorner(newFocus);
                    adornerLayer.Add(_focusAdorner);

                    // A non-component focus must already be registered; the indexer throws
                    // otherwise. Storing the entry keeps the focused element part of the selection
                    // that move, align and drag act on.
                    _itemsSelected[newFocus] = _itemsAll[newFocus];

                    // Lets a finished resize refresh the property grid and record undo with the
                    // old size.
                    _focusAdorner.FinalSizeChanged += focusAdorner_FinalSizeChanged;
                    _focusItem = newFocus;
                    newFocus.Focus();
                }
            }

            // Keyboard focus goes back to the client so its key handlers keep receiving arrows,
            // Escape and Tab.
            _client.Focus();

            // Refresh controls and form properties for focused element
            _client.ShowProperties(newFocus);
        }

        /// <summary>
        /// Hooks keyboard, grid and component panel events and puts the mouse handlers either on
        /// the client or on MouseInteractElement when one is set. The key-down handler with arrows,
        /// Escape, Tab and F-keys is attached only when MouseInteractElement is set.
        /// </summary>
        public DesignerServices(CanvasDesignerControl clientControl)
        {
            _client = clientControl ?? throw new ArgumentNullException(nameof(clientControl));
            _client.FocusVisualStyle = null; // Disable WPF focus visuals for clientControl
            _itemsAll = new Dictionary<FrameworkElement, SelectDecorator>();
            _itemsSelected = new Dictionary<FrameworkElement, SelectDecorator>();

            _client.PreviewKeyUp += client_PreviewKeyUp;

            _client.IsGridShownChanged += client_IsGridShownChanged;
            _client.componentPanel.ComponentItemClicked += this.clientComponentPanel_ComponentItemClicked;

            UIElement interactElement = _client.MouseInteractElement ?? _client; // MouseInteractElement isn't specified, register mouse handlers to the client itself
            if (_client.MouseInteractElement != null)
            {
                // MouseInteractElement is specified, handle virtual keys manualy to emulate normal client behavior
                _client.PreviewKeyDown += client_PreviewKeyDown;
            }

            // Handle mouse interactions prior to mouse handlers of elements inside of client
            interactElement.PreviewMouseLeftButtonDown += client_PreviewMouseLeftButtonDown;
            // Preview (tunnelling) events reach these handlers before the elements under the
            // pointer get theirs, so a press on a control is claimed for designing.
            interactElement.PreviewMouseLeftButtonUp += client_PreviewMouseLeftButtonUp;
            interactElement.PreviewMouseMove += client_PreviewMouseMove;

            // One rectangle is reused for every rubber-band selection; DragSelectStart adds it to
            // the panel and DragSelectFinish removes it.
            _rectDragSelect = SelectRectangle.Create();

            // PasteElement and Unregister use this cache to keep element names unique.
            _uniqueNamesCache = new UniqueNamesCache("base");
        }

        /// <summary>
        /// Does nothing for null, GridLayer or an element already registered. Components get a null
        /// entry with no handlers. Other elements get a decorator in the right decorator layer,
        /// preview mouse handlers and a schema-node label.
        /// </summary>
        public void Register(FrameworkElement element)
        {
            if (element != null && !_itemsAll.ContainsKey(element) && !(element is GridLayer))
            {
                // Components are only registered without selection adorners
                if (element is IDesignerComponent componentControl)
                {
                    _itemsAll[element] = null;
                    return;
                }

                SelectDecorator decorator = CreateAddSelectDecorator(element);

                element.PreviewMouseLeftButtonDown += element_PreviewMouseLeftButtonDown;
                element.PreviewMouseRightButtonDown += element_PreviewMouseRightButtonDown;
                element.PreviewMouseLeftButtonUp += element_PreviewMouseLeftButtonUp;
                // The capture handler releases any mouse capture an element takes, which keeps
                // input with the design panel during drags.
                element.IsMouseCapturedChanged += element_IsMouseCapturedChanged;

                // Labels the decorator with the schema nodes found for the element's name.
                SetAdornerInfo(decorator, element);
                decorator.InvalidateArrange();
            }
        }

        /// <summary>
        /// Registers the contents of the page's first non-null child panel; a null page throws.
        /// </summary>
        public void RegisterPage(NDFormPage page)
        {
            RegisterPanel(FindFirstChildPanel(page));
        }

        /// <summary>
        /// Each container's children are registered before the container itself, one level deep
        /// through EnumerateElements(false).
        /// </summary>
        public void RegisterPanel(Panel panel)
        {
            if (panel != null)
            {
                foreach (FrameworkElement element in panel.Children)
                {
                    if (element is IDesignControlsContainer container)
                    {
                        foreach (FrameworkElement child in container.EnumerateElements(false))
                        {
                            Register(child);
                        }
                    }
                    Register(element);
                }
            }
        }

        /// <summary>
        /// Recurses into a container's children before removing the element's own decorator,
        /// selection and entry. If the element was focused, focus is dropped and the property grid
        /// emptied. Components take the same path, since RemoveDecorator accepts their null
        /// decorator. The name is removed from the cache even when the element was never
        /// registered.
        /// </summary>
        public void Unregister(FrameworkElement element)
        {
            if (element != null)
            {
                // Remove decorator from its parent and unregister related event handlers
                if (_itemsAll.ContainsKey(element))
                {
                    if (element is IDesignControlsContainer container)
                    {
                        foreach (FrameworkElement child in container.EnumerateElements(false))
                        {
                            Unregister(child);
                        }
                    }

                    RemoveDecorator(_itemsAll[element]);
                    _itemsSelected.Remove(element);
                    _itemsAll.Remove(element);

                    if (element == _focusItem)
                    {
                        _focusItem = null;
                        // Only the fields are cleared here; the focus adorner is not removed from
                        // its adorner layer at this point.
                        _focusAdorner = null;

                        _client.ShowProperties(null);
                    }

                    element.PreviewMouseLeftButtonDown -= element_PreviewMouseLeftButtonDown;
                    element.PreviewMouseRightButtonDown -= element_PreviewMouseRightButtonDown;
                    element.PreviewMouseLeftButtonUp -= element_PreviewMouseLeftButtonUp;
                }

                _uniqueNamesCache.Remove(element);
            }
        }

        /// <summary>
        /// Resets all designer state, for example before a page is reloaded. Container decorator
        /// layers and the client's main decorator layer are emptied and the focus adorner is
        /// removed.
        /// </summary>
        public void UnregisterAll()
        {
            // Must run before _itemsAll is cleared, because the setter looks up the old item's
            // decorator there.
            HilightedItem = null;
            _itemsSelected.Clear();

            foreach (FrameworkElement decorated in _itemsAll.Keys)
            {
                IDesignControlsContainer container = decorated as IDesignControlsContainer;
                if (container != null)
                {
                    container.GetDecoratorLayer()?.Children.Clear();
                }
            }

            _itemsAll.Clear();

            if (_focusAdorner != null)
            {
                // The adorner is itself a visual inside the adorner layer, so the layer can be
                // found from it.
                AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(_focusAdorner);
                adornerLayer.Remove(_focusAdorner);
                _focusAdorner = null;
            }

            _focusItem = null;
            _client.decoratorLayer.Children.Clear();
        }

        /// <summary>
        /// Takes one of three paths. A ComponentItem just gets its flag set, and an unselected
        /// IDesignerComponent is selected through the component panel. A registered canvas element
        /// joins the selection when something is already selected, otherwise it becomes the focus.
        /// Elements already selected are left alone.
        /// </summary>
        public void Select(FrameworkElement element, bool update)
        {
            if (element != null)
            {
                ComponentItem componentItem;
                SelectDecorator decorator;

                // Selecting a ComponentItem from ComponentPanel should initiate the same action as when we select a component's WPF UIElement in Design View.
                // This way we don't distinguish between components from ComponentPanel and Design View controls,
                // making the later processing a little easier.
                if ((componentItem = element as ComponentItem) != null)
                {
                    componentItem.IsSelected = true;
                }
                else if (!_itemsSelected.ContainsKey(element))
                {
                    // Components are selected with component panel items, but sometimes we may need to select an actual DesignerComponent,
                    // without marking it as initially selected, so designer can show changed component focus on click.
                    IDesignerComponent component = element as IDesignerComponent;
                    if (component != null)
                    {
                        _client.componentPanel.SelectItem(component);
                        return;
                    }

                    if (_itemsAll.ContainsKey(element))
                    {
                        decorator = _itemsAll[element];

                        // This count includes component selections, so with a component selected a
                        // canvas element joins the selection instead of taking focus.
                        if (ClientSelectedItemsCount > 0)
                        {
                            decorator.IsSelected = true;
                            _itemsSelected[element] = decorator;
                        }
                        else
                        {
                            SetFocusItem(element, false);
                        }

                        // With update set, the decorator is redrawn at once, which DragMove needs
                        // for an element it has just selected mid-drag.
                        if (update) decorator.Update();
                    }
                }
            }
        }

        /// <summary>
        /// Deselecting the focused element hands focus to another selected one instead of leaving
        /// the selection without a focus.
        /// </summary>
        public void Deselect(FrameworkElement element)
        {
            if (element != null)
            {
                if (element == FocusItem)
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
                    ComponentItem item = element as ComponentItem;
                    if (item != null)
                    {
                        item.IsSelected = false;
                        item.IsFocusedItem = false;
                    }
                }
            }
        }

        /// <summary>
        /// Components have null decorators and are skipped, so only canvas elements are selected.
        /// If nothing had focus, the first key enumerated from the selection becomes the focus.
        /// </summary>
        public void SelectAll()
        {
            foreach (KeyValuePair<FrameworkElement, SelectDecorator> kvp in _itemsAll)
            {
                // The value is null for components registered in _itemsAll, so those are skipped.
                if (kvp.Value != null && !kvp.Value.IsSelected)
                {
                    kvp.Value.IsSelected = true;
                    _itemsSelected[kvp.Key] = kvp.Value;
                }
            }

            if (_focusItem == null)
            {
                foreach (FrameworkElement element in _itemsSelected.Keys)
                {
                    // SetFocusItem writes into _itemsSelected, so the loop breaks right after the
                    // call and no further enumeration step runs on the changed dictionary.
                    SetFocusItem(element, false);
                    break;
                }
            }
        }

        /// <summary>
        /// Clears canvas and component selections. The excluded element's decorator keeps its
        /// selected look, and a ComponentItem passed as excludeElement is re-selected at the end.
        /// SetFocusItem uses this to keep the element it is about to focus.
        /// </summary>
        public void DeselectAll(FrameworkElement excludeElement)
        {
            ComponentItem excludeComponentItem = excludeElement as ComponentItem;

            if (_itemsSelected.Count > 0)
            {
                foreach (FrameworkElement element in _itemsSelected.Keys)
                {
                    if (element == excludeElement) continue;
                    _itemsSelected[element].IsSelected = false;
                }

                // Focus is dropped before the dictionary is cleared, so ClearFocusItem can still
                // restore the old focus element's decorator.
                ClearFocusItem(false);
                _itemsSelected.Clear();
                
                if (excludeComponentItem == null) // If excludeElement is another ComponentItem, it will remain selected.
                {
                    if (excludeElement != null)
                    {
                        if (_itemsSelected.ContainsKey(excludeElement)) _itemsSelected[excludeElement] = _itemsAll[excludeElement];
                    }
                    else _client.Focus();
                }
            }

            // Runs even when the canvas selection was empty, so component selections are cleared
            // in every case.
            _client.componentPanel.SelectAll(false);
            _client.componentPanel.FocusedItem = null;

            // If excludeElement is another ComponentItem, it will remain selected.
            if (excludeComponentItem != null) excludeComponentItem.IsSelected = true;
        }

        /// <summary>
        /// Replaces the selection: after everything is cleared, Select makes the first element the
        /// focus and adds the rest.
        /// </summary>
        public void SetSelected(FrameworkElement[] elements)
        {
            DeselectAll(null);
            foreach (FrameworkElement element in elements) Select(element, false);
        }
        /// <summary>
        /// Adds the offsets to each selected element's rendered size and writes explicit Width and
        /// Height, clamped by CalculateRealSize. For example, width 100 with offset -5 and MinWidth
        /// 98 gives 95, which is raised to 98. The property grid is refreshed once at the end, not
        /// for each element.
        /// </summary>
        public void ResizeSelected(double offsetX, double offsetY)
        {
            if (offsetX != 0 || offsetY != 0)
            {
                // Don't perform any unnecessary updates on each item's property change.
                // Right now the only thing updated - is the PropertyGrid itself.
                _client.BeginPropsUpdate();

                double newWidth, newHeight;
                FrameworkElement element;

                foreach (KeyValuePair<FrameworkElement, SelectDecorator> pair in _itemsSelected)
                {
                    element = pair.Key;

                    if (element != null)
                    {
                        newWidth = element.RenderSize.Width + offsetX;
                        newHeight = element.RenderSize.Height + offsetY;

                        element.Width  = CalculateRealSize(newWidth, offsetX, element.MaxWidth, element.MinWidth);
                        element.Height = CalculateRealSize(newHeight, offsetY, element.MaxHeight, element.MinHeight);

                        // The element's size changed, so its decorator is redrawn to match.
                        pair.Value.Update();
                    }
                }

                _client.EndPropsUpdate();

                // Refresh the property grid here
                _client.ShowProperties(_focusItem);
            }
        }

        /// <summary>
        /// Clamps only in the direction of change: growing is capped by maxSize and shrinking is
        /// floored by minSize. For example, 110 with maxSize 105 becomes 105. A zero offset goes
        /// through the shrinking branch, where a size at or above the minimum passes unchanged.
        /// </summary>
        private double CalculateRealSize(double defaultSize, double lastOffset, double maxSize, double minSize)
        {
            if (lastOffset > 0) // Size is increased
            {
                if (defaultSize > maxSize) return maxSize;
            }
            else // Size is decreased
            {
                if (!double.IsNaN(minSize) && defaultSize < minSize) return minSize;
            }

            return defaultSize;
        }

        /// <summary>
        /// For each selected element, computes the new position in design-panel coordinates, finds
        /// the container under that point and re-parents the element and its decorator if the
        /// container changed. The point is then converted into the target layer's coordinates. A
        /// NaN Left or Top counts as 0.
        /// </summary>
        public void MoveSelected(double offsetX, double offsetY)
        {
            if ((offsetX != 0 || offsetY != 0) && _itemsSelected.Count > 0)
            {
                double l, t;
                Panel parentPanel = _client.CurrentDesignPanel;
                Panel newParentPanel = null;

                _client.BeginPropsUpdate();

                foreach (KeyValuePair<FrameworkElement, SelectDecorator> pair in _itemsSelected)
                {
                    l = Canvas.GetLeft(pair.Key);
                    t = Canvas.GetTop(pair.Key);

                    // Location is relative to element's parent
                    Point pt = new Point((double.IsNaN(l) ? 0 : l) + offsetX, (double.IsNaN(t) ? 0 : t) + offsetY);

                    // A nested element's Left and Top are relative to its container's designer
                    // layer, so the point is converted into panel coordinates. For example, Left
                    // 20 plus offset 5 in a layer placed at x 100 becomes 125.
                    IDesignControlsContainer currentContainer = _client.FindParentContainer(pair.Key);

                    // If existing parent is an IDesignControlsContainer
                    if (currentContainer != null)
                    {
                        newParentPanel = currentContainer.GetDesignerLayer();
                        // Put together parent offset and relative coords
                        pt = newParentPanel.TranslatePoint(pt, parentPanel);
                    }

                    // Find a control under new coordinates, excluding itself - if it's not an IDesignControlsContainer
                    IDesignControlsContainer newContainer = pair.Key is IDesignControlsContainer ? null : _client.GetTopContainerAtPoint(pt);

                    if (currentContainer != newContainer)
                    {
                        // Remove 'key' from current parent and add it to the new parent
                        if (currentContainer != null)
                        {
                            currentContainer.RemoveControl(pair.Key);
                        }
                        else
                        {
                            parentPanel.Children.Remove(pair.Key);
                        }
                        // The decorator is detached from its old layer before being added to the
                        // new one, since a WPF element can belong to only one panel.
                        RemoveDecorator(pair.Value);

                        if (newContainer != null)
                        {
                            pt = parentPanel.TranslatePoint(pt, newContainer.GetDesignerLayer());

                            newContainer.DropControl(pair.Key, -1);
                            // Move related decorator to another container too
                            newContainer.GetDecoratorLayer()?.Children.Add(pair.Value);
                        }
                        else
                        {
                            parentPanel.Children.Add(pair.Key);
                            _client.decoratorLayer.Children.Add(pair.Value);
                        }
                    }
                    else if (newContainer != null) // keep in same container, pt needs to be translated
                    {
                        // Same container, but the point is in panel coordinates and must go back
                        // to layer coordinates; the 125 from the example above becomes 25 again.
                        pt = parentPanel.TranslatePoint(pt, newContainer.GetDesignerLayer());
                    }


                    // Update 'Left' and 'Top' values to reflect new location

                    Canvas.SetLeft(pair.Key, pt.X);
                    Canvas.SetTop(pair.Key, pt.Y);

                    pair.Value.Update();
                }

                _client.EndPropsUpdate();
            }
        }

        /// <summary>
        /// Converts a Canvas position from oldParent's coordinate space into newParent's. When no
        /// point is given, it uses the element's current Left and Top.
        /// </summary>
        private void TranslateElementLocation(FrameworkElement element, Panel newParent, Panel oldParent, Point? pt = null)
        {
            if (!pt.HasValue) pt = GetElementLocation(element);

            pt = oldParent.TranslatePoint(pt.Value, newParent);

            Canvas.SetLeft(element, pt.Value.X);
            Canvas.SetTop(element, pt.Value.Y);
        }

        /// <summary>
        /// Rescales the position by the ratio of parent sizes, but only when the element's
        /// rectangle does not overlap the new parent's. For example, an old parent 810 wide and a
        /// new one 400 wide give ratioX = 400 / 800 = 0.5, so X 300 becomes 150.
        /// </summary>
        private void ScaleElementLocation(FrameworkElement element, Panel newParent, Panel oldParent)
        {
            Rect rectElement, rectNewParent, rectOldParent;

            rectElement = GetElementRect(element);
            rectOldParent = GetElementRect(oldParent);
            rectNewParent = GetElementRect(newParent);

            // Adjust location sensibly if target is scaled incorrectly
            if (!rectNewParent.IntersectsWith(rectElement))
            {
                double ratioX = rectNewParent.Width / (rectOldParent.Width - 10);
                double ratioY = rectNewParent.Height / (rectOldParent.Height - 10);

                Canvas.SetLeft(element, Round(rectElement.X * ratioX));
                Canvas.SetTop(element, Round(rectElement.Y * ratioY));
            }
        }

        /// <summary>
        /// The focused element's edge or centre is the reference; with no canvas focus nothing
        /// happens. For example, a focus at Left 50 with width 100 gives a right edge of 150 for
        /// AlignRight.
        /// </summary>
        public void AlignSelected(AlignMode alignEdge)
        {
            if (_focusItem != null)
            {
                double left = Canvas.GetLeft(_focusItem);
                double top = Canvas.GetTop(_focusItem);
                double width = _focusItem.RenderSize.Width;
                double height = _focusItem.RenderSize.Height;

                _client.BeginPropsUpdate();

                switch (alignEdge)
                {
                    case AlignMode.AlignLeft:
                        CoreAlignLeft(_itemsSelected.Keys, left);
                        break;

                    case AlignMode.AlignTop:
                        CoreAlignTop(_itemsSelected.Keys, top);
                        break;

                    case AlignMode.AlignRight:
                        CoreAlignRight(_itemsSelected.Keys, left + width);
                        break;

                    case AlignMode.AlignBottom:
                        CoreAlignBottom(_itemsSelected.Keys, top + height);
                        break;

                    case AlignMode.AlignCenter:
                        CoreAlignCenter(_itemsSelected.Keys, left + width / 2);
                        break;

                    case AlignMode.AlignMiddle:
                        CoreAlignMiddle(_itemsSelected.Keys, top + height / 2);
                        break;
                }

                _client.EndPropsUpdate();
            }
        }

        /// <summary>
        /// Copies the focused element's rendered size into explicit Width and Height values on
        /// every selected element, the focused one included.
        /// </summary>
        public void SizeSelected(SizeMode sizeMode)
        {
            _client.BeginPropsUpdate();

            switch (sizeMode)
            {
                case SizeMode.SizeHorz:
                    CoreSizeHorz(_itemsSelected.Keys, _focusItem.RenderSize.Width);
                    break;

                case SizeMode.SizeVert:
                    CoreSizeVert(_itemsSelected.Keys, _focusItem.RenderSize.Height);
                    break;

                case SizeMode.SizeBoth:
                    CoreSizeBoth(_itemsSelected.Keys, _focusItem.RenderSize);
                    break;
            }
            
            _client.EndPropsUpdate();
        }

        /// <summary>
        /// Dispatches to the per-axis snap routines, which anchor the layout on the focused
        /// element.
        /// </summary>
        public void SnapSelected(SnapMode mode, int snapByPixels = 0)
        {
            _client.BeginPropsUpdate();

            switch (mode)
            {
                case SnapMode.SnapHorz:
                    CoreSnapHorz(_itemsSelected.Keys, _focusItem, snapByPixels);
                    break;

                case SnapMode.SnapVert:
                    CoreSnapVert(_itemsSelected.Keys, _focusItem, snapByPixels);
                    break;
            }
            
            _client.EndPropsUpdate();
        }

        /// <summary>
        /// Removing and re-adding moves the element to the end of its parent's Children, which WPF
        /// draws last, on top. A parent that is not a Panel falls back to the design panel.
        /// </summary>
        public void BringFrontSelected()
        {
            Panel parentPanel;

            foreach (FrameworkElement element in _itemsSelected.Keys)
            {
                parentPanel = element.Parent as Panel;
                if (parentPanel == null) parentPanel = _client.CurrentDesignPanel;

                parentPanel.Children.Remove(element);
                parentPanel.Children.Add(element);
            }
        }

        /// <summary>
        /// Inserting at index 0 draws the element first, behind its siblings. Because each selected
        /// element is inserted in front of the one before it, their relative order reverses:
        /// selected A then B ends as B, A.
        /// </summary>
        public void SendBackSelected()
        {
            foreach (FrameworkElement element in _itemsSelected.Keys)
            {
                Panel parentPanel = element.Parent as Panel;
                if (parentPanel == null) parentPanel = _client.CurrentDesignPanel;

                parentPanel.Children.Remove(element);
                parentPanel.Children.Insert(0, element);
            }
        }

        /// <summary>
        /// Moves focus to the next or previous entry in ClientItems and wraps around at both ends.
        /// For example, with 3 items and focus at index 2, next gives 3, which wraps to 0. When the
        /// given item is not in the list, IndexOf returns -1, so next lands on 0 and previous on
        /// -2, which wraps to the last item.
        /// </summary>
        public void FocusNextControl(bool next, FrameworkElement focusItem)
        {
            List<FrameworkElement> allControls = new List<FrameworkElement>(ClientItems);
            int count = allControls.Count;

            if (count > 0)
            {
                int index = 0;

                // Deselected form must reset focusItem
                if (FocusItem == null) focusItem = null;

                if (focusItem != null)
                {
                    index = allControls.IndexOf(focusItem) + (next ? 1 : -1);
                    if (index < 0)
                    {
                        index = allControls.Count - 1;
                    }
                    else if (index >= allControls.Count)
                    {
                        index = 0;
                    }
                }

                FrameworkElement nextItem = allControls[index];
                // Everything is deselected before the new focus is set, so Tab always leaves a
                // single focused item.
                DeselectAll(null);

                ComponentItem componentItem = nextItem as ComponentItem;
                if (componentItem != null) _client.componentPanel.FocusedItem = componentItem;
                else SetFocusItem(nextItem, false);
            }
        }

        /// <summary>
        /// Switches the copy-mode look of the selected decorators and the focus adorner and resets
        /// their preview offsets to zero; it is turned on at drag start and off at drag end or
        /// cancel.
        /// </summary>
        public void SetDragMode(Boolean dragMode)
        {
            foreach (SelectDecorator decorator in _itemsSelected.Values)
            {
                decorator.IsCopyMode = dragMode;
                decorator.SetOffset(0, 0);
            }

            if (_focusAdorner != null)
            {
                _focusAdorner.IsCopyMode = dragMode;
                _focusAdorner.SetOffset(0, 0);
            }
        }

        // Set control position and update its decorator
        public void PlaceControl(FrameworkElement control, double x, double y)
        {
            Canvas.SetLeft(control, Round(x));
            Canvas.SetTop(control, Round(y));

            _itemsAll[control].Update();
        }

        /// <summary>
        /// Only elements sharing the focused element's parent are aligned, since Canvas coordinates
        /// are relative to the parent. The decorator is moved by the same value so it stays over
        /// the element without a full Update.
        /// </summary>
        private void CoreAlignLeft(ICollection<FrameworkElement> elements, double coord)
        {
            foreach (FrameworkElement element in elements)
            {
                if (element.Parent == _focusItem.Parent)
                {
                    Canvas.SetLeft(element, coord); // element.Width isn't set when RepeatSection (and maybe something more) controls are in actual client.
                    Canvas.SetLeft(_itemsAll[element], coord);
                }
            }
        }

        private void CoreAlignTop(ICollection<FrameworkElement> elements, double coord)
        {
            foreach (FrameworkElement element in elements)
            {
                if (element.Parent == _focusItem.Parent)
                {
                    Canvas.SetTop(element, coord);  // element.Height isn't set when RepeatSection (and maybe something more) controls are in actual client.
                    Canvas.SetTop(_itemsAll[element], coord);
                }
            }
        }

        private void CoreAlignRight(ICollection<FrameworkElement> elements, double coord)
        {
            foreach (FrameworkElement element in elements)
            {
                if (element.Parent == _focusItem.Parent)
                {
                    // The right edges line up: with coord 150 and an element 30 wide, Left becomes
                    // 120.
                    double newLeft = coord - element.RenderSize.Width;
                    Canvas.SetLeft(element, newLeft);
                    Canvas.SetLeft(_itemsAll[element], newLeft);
                }
            }
        }

        private void CoreAlignBottom(ICollection<FrameworkElement> elements, double coord)
        {
            foreach (FrameworkElement element in elements)
            {
                if (element.Parent == _focusItem.Parent)
                {
                    // The bottom edges line up: with coord 200 and an element 40 high, Top becomes
                    // 160.
                    double newTop = coord - element.RenderSize.Height;
                    Canvas.SetTop(element, newTop);
                    Canvas.SetTop(_itemsAll[element], newTop);
                }
            }
        }

        private void CoreAlignCenter(ICollection<FrameworkElement> elements, double coord)
        {
            foreach (FrameworkElement element in elements)
            {
                if (element.Parent == _focusItem.Parent)
                {
                    // With centre 100 and an element 40 wide, Left becomes 80, so both centres sit
                    // at 100.
                    double newLeft = coord - element.RenderSize.Width / 2;
                    Canvas.SetLeft(element, newLeft);
                    Canvas.SetLeft(_itemsAll[element], newLeft);
                }
            }
        }

        private void CoreAlignMiddle(ICollection<FrameworkElement> elements, double coord)
        {
            foreach (FrameworkElement element in elements)
            {
                if (element.Parent == _focusItem.Parent)
                {
                    // Works like horizontal centring but vertically: with a middle of 60 and an
                    // element 20 high, Top becomes 50.
                    double newTop = coord - element.RenderSize.Height / 2;
                    Canvas.SetTop(element, newTop);
                    Canvas.SetTop(_itemsAll[element], newTop);
                }
            }
        }

        /// <summary>
        /// Writing Width replaces any automatic (NaN) width with the fixed value.
        /// </summary>
        private void CoreSizeHorz(ICollection<FrameworkElement> elements, double width)
        {
            foreach (FrameworkElement element in elements)
            {
                element.Width = width;
            }
        }

        private void CoreSizeVert(ICollection<FrameworkElement> elements, double height)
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

        /// <summary>
        /// Groups the elements by parent, sorts each group by Left and lays the group out in a row
        /// with the configured gap, keeping the anchor in place. Elements before the anchor are
        /// packed leftwards and those after it rightwards. For example, with an anchor at Left 100
        /// and width 60, a left neighbour 40 wide and a gap of 5, the left neighbour goes to 55 and
        /// the right one to 165.
        /// </summary>
        private void CoreSnapHorz(IEnumerable<FrameworkElement> elements, FrameworkElement snapTo, int snapByPixels)
        {
            List<FrameworkElement> list;
            Dictionary<DependencyObject, List<FrameworkElement>> itemsByParent = new Dictionary<DependencyObject, List<FrameworkElement>>();

            foreach (FrameworkElement element in elements)
            {
                // Elements without a parent cannot be placed in any group and are skipped.
                if (element.Parent != null)
                {
                    if (!itemsByParent.TryGetValue(element.Parent, out list))
                    {
                        list = new List<FrameworkElement>();
                        itemsByParent[element.Parent] = list;
                    }
                    list.Add(element);
                }
            }

            double sps = GetOptionSnapSpacePoints();

            foreach (KeyValuePair<DependencyObject, List<FrameworkElement>> kvp in itemsByParent)
            {
                List<FrameworkElement> sortedByLeft = kvp.Value.OrderBy(e => Canvas.GetLeft(e)).ToList();

                // A group of one element has nothing to line up against.
                if (sortedByLeft.Count > 1)
                {
                    int indSnapTo = sortedByLeft.IndexOf(snapTo);
                    // When the anchor is not in this group, the leftmost element serves as the
                    // anchor.
                    FrameworkElement first = indSnapTo != -1 ? snapTo : sortedByLeft[0], cur;
                    double leftMin = Canvas.GetLeft(first);
                    double leftMax = leftMin;
                    FrameworkElement previous = first;


                    // With no anchor in the group, indSnapTo is -1 and this loop starts at -2, so
                    // it does not run.
                    for (int i = indSnapTo - 1; i >= 0; i--)
                    {
                        cur = sortedByLeft[i];
                        // Each element to the left gives up its own width plus the gap, so its
                        // right edge ends one gap before the element placed after it.
                        leftMin -= GetElementWidth(cur) + sps;
                        Canvas.SetLeft(cur, leftMin);
                        Canvas.SetLeft(_itemsAll[cur], leftMin);
                    }

                    previous = first;
                    if (indSnapTo == -1) indSnapTo = 0;
                    for (int i = indSnapTo + 1; i < sortedByLeft.Count; i++)
                    {
                        cur = sortedByLeft[i];
                        // Advances by the previous element's width plus the gap, so each element
                        // starts one gap after the previous one's right edge.
                        leftMax += GetElementWidth(previous) + sps;
                        Canvas.SetLeft(cur, leftMax);
                        Canvas.SetLeft(_itemsAll[cur], leftMax);
                        previous = cur;
                    }
                }
            }
        }

        /// <summary>
        /// Vertical version of the horizontal snap: groups by parent, sorts by Top and stacks each
        /// group above and below the anchor using heights and the same configured gap.
        /// </summary>
        private void CoreSnapVert(IEnumerable<FrameworkElement> elements, FrameworkElement snapTo, int snapByPixels)
        {
            List<FrameworkElement> list;
            Dictionary<DependencyObject, List<FrameworkElement>> itemsByParent = new Dictionary<DependencyObject, List<FrameworkElement>>();

            foreach (FrameworkElement element in elements)
            {
                if (element.Parent != null)
                {
                    if (!itemsByParent.TryGetValue(element.Parent, out list))
                    {
                        list = new List<FrameworkElement>();
                        itemsByParent[element.Parent] = list;
                    }
                    list.Add(element);
                }
            }

            double sps = GetOptionSnapSpacePoints();

            foreach (KeyValuePair<DependencyObject, List<FrameworkElement>> kvp in itemsByParent)
            {
                List<FrameworkElement> sortedByTop = kvp.Value.OrderBy(e => Canvas.GetTop(e)).ToList();

                if (sortedByTop.Count > 1)
                {
                    int indSnapTo = sortedByTop.IndexOf(snapTo);
                    FrameworkElement first = indSnapTo != -1 ? snapTo : sortedByTop[0], cur;
                    double topMin = Canvas.GetTop(first);
                    double topMax = topMin;
                    FrameworkElement previous = first;

                    for (int i = indSnapTo - 1; i >= 0; i--)
                    {
                        cur = sortedByTop[i];
                        // An element 30 high above an anchor at Top 100 with gap 5 goes to 65.
                        topMin -= GetElementHeight(cur) + sps;
                        Canvas.SetTop(cur, topMin);
                        Canvas.SetTop(_itemsAll[cur], topMin);
                    }

                    previous = first;
                    if (indSnapTo == -1) indSnapTo = 0;
                    for (int i = indSnapTo + 1; i < sortedByTop.Count; i++)
                    {
                        cur = sortedByTop[i];
                        topMax += GetElementHeight(previous) + sps;
                        Canvas.SetTop(cur, topMax);
                        Canvas.SetTop(_itemsAll[cur], topMax);
                        previous = cur;
                    }
                }
            }
        }

        /// <summary>
        /// Only the focused element carries a resizing adorner, so any other element reports false.
        /// </summary>
        public Boolean IsElementResizing(FrameworkElement element)
        {
            if (element != null && element == _focusItem)
            {
                return _focusAdorner.IsResizing;
            }

            return false;
        }

        /// <summary>
        /// Components count as registered, since they have entries with null decorators.
        /// </summary>
        public Boolean IsElementRegistered(FrameworkElement element)
        {
            return _itemsAll.ContainsKey(element);
        }

        /// <summary>
        /// Also checks the decorator's flag, so an element still in the dictionary whose decorator
        /// shows unselected returns false.
        /// </summary>
        public Boolean IsElementSelected(FrameworkElement element)
        {
            if (_itemsSelected.ContainsKey(element))
                return _itemsSelected[element].IsSelected;

            return false;
        }

        /// <summary>
        /// Capturing the mouse on the design panel keeps move and release events coming even when
        /// the pointer leaves the elements.
        /// </summary>
        private void DragStart(FrameworkElement element)
        {
            _isDragging = true;
            _dragItem = element;
            SetDragMode(true);
            _client.CurrentDesignPanel.CaptureMouse();
            SetClientCopyCursor(false); // We render our own copy curser in SelectionDecorator
        }

        /// <summary>
        /// Offsets are measured from the press point and applied only as preview offsets on the
        /// decorators; for example, a start of (10,10) and a current point of (27,14) give (17,4).
        /// The elements do not move until DragFinish.
        /// </summary>
        private void DragMove(Point pt)
        {
            double offsetX = pt.X - _ptDragStart.X;
            double offsetY = pt.Y - _ptDragStart.Y;
            
            foreach (SelectDecorator decorator in _itemsSelected.Values)
            {
                decorator.SetOffset(offsetX, offsetY);
            }

            // Calculate grid effect on focused item
            if (_client.IsGridShown && _focusItem != null)
            {
                // Only the focus adorner gets the grid-adjusted offset, so the undo move recorded
                // in DragFinish uses the snapped values.
                offsetX = GridLayer.SnapToGrid(Canvas.GetLeft(_focusItem), offsetX);
                offsetY = GridLayer.SnapToGrid(Canvas.GetTop(_focusItem), offsetY);
            }

            // This statement is required when dragging is performed on an item that's not selected
            if (!IsElementSelected(_clickItem)) Select(_clickItem, true);

            _focusAdorner.SetOffset(offsetX, offsetY);
        }

        /// <summary>
        /// Capture and drag state are reset on every path. Holding Ctrl alone at release copies the
        /// selection to the dropped position and leaves the originals in place. Any other release
        /// records a move by the focus adorner's offsets, and a cancel only clears the preview
        /// offsets.
        /// </summary>
        private void DragFinish(bool cancel)
        {
            _client.CurrentDesignPanel.ReleaseMouseCapture();

            if (_isDragging)
            {
                if (!cancel)
                {
                    // Ctrl+Drag performs a paste operation at the end of drag
                    if (DInput.Keyboard.Modifiers == DInput.ModifierKeys.Control)
                    {
                        // CopyPasteSelected reads the adorner offsets before it calls
                        // SetDragMode(false), so drag mode is not ended here first.
                        CopyPasteSelected();
                    }
                    else
                    {
                        _client.RegisterUndoMoveControls(_focusAdorner.LeftOffset, _focusAdorner.TopOffset);
                        SetDragMode(false);

                        // Refresh the property grid here
                        _client.ShowProperties(_focusItem);
                    }
                }
                else
                {
                    SetDragMode(false);
                }
            }

            _dragItem = null;
            _isDown = false;
            _isDragging = false;
            SetClientCopyCursor(false);
        }

        /// <summary>
        /// The rectangle starts empty at the press point and lives in the design panel while the
        /// mouse is captured.
        /// </summary>
        private void DragSelectStart(Point pt)
        {
            _ptDragStart = pt;
            _isSelecting = true;
            _rectDragSelect.Width = 0;
            _rectDragSelect.Height = 0;
            _client.CurrentDesignPanel.Children.Add(_rectDragSelect);
            _client.CurrentDesignPanel.CaptureMouse();
        }

        /// <summary>
        /// Normalises the rectangle so it can be dragged in any direction: from a start of (50,50)
        /// to a point of (20,70) it gives Left 20, Top 50, width 30 and height 20.
        /// </summary>
        private void DragSelectMove(Point pt)
        {
            double left = Math.Min(pt.X, _ptDragStart.X);
            double top = Math.Min(pt.Y, _ptDragStart.Y);
            double width = Math.Abs(pt.X - _ptDragStart.X);
            double height = Math.Abs(pt.Y - _ptDragStart.Y);

            Canvas.SetLeft(_rectDragSelect, left);
            Canvas.SetTop(_rectDragSelect, top);
            _rectDragSelect.Width = width;
            _rectDragSelect.Height = height;
        }

        /// <summary>
        /// A plain drag replaces the selection with the elements the rectangle touches, Ctrl adds
        /// to it and Shift removes from it. Ctrl and Shift are compared exactly, so holding both
        /// counts as neither and clears the selection first.
        /// </summary>
        internal void DragSelectFinish(bool cancel)
        {
            if (_isSelecting)
            {
                bool ctrl = DInput.Keyboard.Modifiers == DInput.ModifierKeys.Control;
                bool shift = DInput.Keyboard.Modifiers == DInput.ModifierKeys.Shift;
                // A rectangle no more than 2 in both sizes counts as a click, not a drag: 2x2 is a
                // click, 3x1 is a drag.
                bool doDrag = !_rectDragSelect.RenderSize.IsEmpty && (_rectDragSelect.RenderSize.Height > 2 || _rectDragSelect.RenderSize.Width > 2);
                Rect rectElement;
                Rect rectSelect = GetElementRect(_rectDragSelect);

                _client.CurrentDesignPanel.ReleaseMouseCapture();
                _client.CurrentDesignPanel.Children.Remove(_rectDragSelect);

                if (!cancel)
                {
                    if (!ctrl && !shift)
                    {
                        DeselectAll(null);
                    }

                    if (doDrag)
                    {
                        if (shift)
                        {
                            foreach (FrameworkElement element in _itemsAll.Keys)
                            {
                                // Absolute rectangles are used so elements nested in containers
                                // are compared in the same design-panel coordinates as the rubber
                                // band.
                                rectElement = GetElementRectAbsolute(element);
                                if (rectElement.IntersectsWith(rectSelect))
                                {
                                    Deselect(element);
                                }
                            }
                        }
                        else
                        {
                            foreach (FrameworkElement element in _itemsAll.Keys)
                            {
                                rectElement = GetElementRectAbsolute(element);
                                if (rectElement.IntersectsWith(rectSelect))
                                {
                                    Select(element, false);
                                }
                            }

                            // When a rubber band selects elements while nothing had focus, the
                            // first one enumerated becomes the focus.
                            if (_focusItem == null)
                            {
                                foreach (FrameworkElement element in _itemsSelected.Keys)
                                {
                                    SetFocusItem(element, false);
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // A click on empty space shows the page's own properties.
                        _client.ShowCurrentPageProperties();
                    }
                }
            }

            // Runs after both success and cancel, so the flag never stays set and keyboard focus
            // returns to where the mouse handlers live.
            _isSelecting = false;
            // MouseInteractElement can be null, in which case the client itself is focused, as
            // in the constructor.
            (_client.MouseInteractElement ?? _client).Focus();
        }

        /// <summary>
        /// Copy selected items to clipboard
        /// </summary>
        public void CopySelectedToClipboard()
        {
            // Containers are serialized first, then other canvas elements that are not inside a
            // copied container, then components. Canvas elements carry their schema mappings;
            // components do not.
            if (ClientSelectedItemsCount > 0)
            {
                List<string> elements = new List<string>();
                List<IDesignControlsContainer> xamlElementsList = new List<IDesignControlsContainer>();

                // Sorting by the index within the parent keeps the stacking order, so a paste adds
                // elements back in the same order.
                foreach (FrameworkElement element in _itemsSelected.Keys.OrderBy(c => ((Panel)(c.Parent)).Children.IndexOf(c)))
                {
                    IDesignControlsContainer newContainer;
                    if ((newContainer = element as IDesignControlsContainer) != null)
                    {
                        xamlElementsList.Add(newContainer);
                        elements.Add(CopyElement(element as FrameworkElement, true));
                    }
                }

                foreach (FrameworkElement element in _itemsSelected.Keys.OrderBy(c => ((Panel)(c.Parent)).Children.IndexOf(c)))
                {
                    if (!(element is IDesignControlsContainer))
                    {
                        // Skip copying elemnts that's inside grids which are copied
                        IDesignControlsContainer parent = _client.FindParentContainer(element);
                        if (parent == null || !xamlElementsList.Contains(parent))
                        {
                            elements.Add(CopyElement(element, true));
                        }
                    }
                }

                // The outer count includes component selections, so a selection made only of
                // components is still copied.
                foreach (ComponentItem item in _client.componentPanel.SelectedItems)
                {
                    elements.Add(CopyElement(item.Element, false));
                }

                Clipboard.SetData(CLIPBOARD_ELEMENT_LIST, elements.ToArray());
            }
        }

        /// <summary>
        /// Runs at the end of a Ctrl+drag. Each selected element is cloned through XAML and placed
        /// at its position plus the drag offset; for example, (40,30) with an offset of (15,-5)
        /// gives (55,25). Nothing happens when the offset is zero.
        /// </summary>
        public void CopyPasteSelected()
        {
            if (_itemsSelected.Count > 0 && _focusAdorner != null &&
                (_focusAdorner.LeftOffset != 0 || _focusAdorner.TopOffset != 0))
            {
                Point pt;
                Point delta = new Point(_focusAdorner.LeftOffset, _focusAdorner.TopOffset);
                // Focus and selection are captured before DeselectAll, which clears both.
                FrameworkElement focusItem = FocusItem;
                FrameworkElement[] selecItems = SelectedItems;

                SetDragMode(false);
                DeselectAll(null);

                FrameworkElement newElement = null;
                IDesignControlsContainer newContainer = null;
                Panel targetClient = _client.CurrentDesignPanel;

                foreach (FrameworkElement element in selecItems)
                {
                    pt = GetElementLocation(element);
                    pt.Offset(delta.X, delta.Y);

                    // Nested positions are converted to design-panel coordinates so
                    // GetTopContainerAtPoint can search the whole panel.
                    if (element.Parent != targetClient)
                        pt = (element.Parent as UIElement).TranslatePoint(pt, targetClient);

                    newContainer = _client.GetTopContainerAtPoint(pt);

                    if (newContainer != null && element is IDesignControlsContainer)
                    {
                        continue; // skip overalapping containers, as overlapping containers' cloning are unsupported
                    }

                    string str = CopyElement(element, false);
                    // Parsing the serialized text creates an independent clone, so the original
                    // stays where it was.
                    newElement = XamlReader.Parse(str) as FrameworkElement;

                    Canvas.SetLeft(newElement, pt.X);
                    Canvas.SetTop(newElement, pt.Y);

                    // The zero offset has a value, so PasteElement adds no default shift, and when
                    // the point lands on a container the position is translated into that
                    // container's layer.
                    PasteElement(null, newElement, newContainer, new Point());
                }

                // Only the container found for the last element is passed to the undo
                // registration.
                _client.RegisterUndoPasteControls(false, selecItems, focusItem, newContainer);
            }
        }

        /// <summary>
        /// Records each selected item's location, schema mappings and component index before
        /// anything is removed, so undo can put them back. Elements are then unregistered, removed
        /// from their parent or from the component panel and unmapped from the schema. Returns null
        /// when nothing is selected.
        /// </summary>
        public IList<ControlLocationInfo> DeleteSelected()
        {
            if (ClientSelectedItemsCount > 0)
            {
                FrameworkElement focusItem = FocusItem;
                List<ControlLocationInfo> clientItems = new List<ControlLocationInfo>(ClientSelectedItemsCount); // client items that will be deleted
                FrameworkElement[] selectedItems = new FrameworkElement[ClientSelectedItemsCount]; // actual client selected items that have parent controls

                // The selection is copied out first, because Unregister and removal change the
                // collections that ClientSelectedItems walks.
                ClientSelectedItems.ToArray().CopyTo(selectedItems, 0);

                // collect all actual selected items that have parent controls
                foreach (FrameworkElement element in selectedItems)
                {
                    ControlLocationInfo clientItem = new ControlLocationInfo(element)
                    {
                        SchemaMappings = _client.SchemaMap.FindMappings(element)
                    };
                    IDesignerComponent designerComponent;
                    if ((designerComponent = element as IDesignerComponent) != null)
                    {
                        // The index is taken before removal so a restore can put the component
                        // back in the same slot.
                        clientItem.ChildIndex = _client.componentPanel.GetComponentIndex(designerComponent);
                    }
                    clientItems.Add(clientItem);
                }

                foreach (ControlLocationInfo clientItem in clientItems)
                {
                    Unregister(clientItem.Element);
                    IDesignerComponent designerComponent;
                    if ((designerComponent = clientItem.Element as IDesignerComponent) != null)
                        _client.componentPanel.RemoveComponent(designerComponent);
                    else
                        clientItem.Parent.Children.Remove(clientItem.Element);

                    _client.SchemaMap.UnmapNodes(clientItem.Element);
                }

                // Focus moves on from the deleted focus item: it is no longer in ClientItems, so
                // IndexOf gives -1 and the search lands on index 0.
                FocusNextControl(true, focusItem);
                return clientItems;
            }

            return null;
        }

        /// <summary>
        /// Removes the given elements. Components are removed from the component panel and the name
        /// cache, while canvas elements are handled only if registered, and are unregistered before
        /// leaving their parent. Schema mappings are dropped for every element given.
        /// </summary>
        public void Delete(FrameworkElement[] elements)
        {
            if (elements != null && elements.Length > 0)
            {
                FrameworkElement focusItem = FocusItem;

                _client.BeginPropsUpdate();

                foreach (FrameworkElement element in elements)
                {
                    IDesignerComponent componentControl;
                    if ((componentControl = element as IDesignerComponent) != null)
                    {
                        _client.componentPanel.RemoveComponent(componentControl);
                        _uniqueNamesCache.Remove(element);
                    }
                    else if (_itemsAll.ContainsKey(element))
                    {
                        Unregister(element);
                        Panel parentPanel = element.Parent as Panel;
                        if (parentPanel != null)
                        {
                            parentPanel.Children.Remove(element);
                        }
                    }

                    _client.SchemaMap.UnmapNodes(element);
                }

                _client.EndPropsUpdate();

                FocusNextControl(true, focusItem);
            }
        }

        /// <summary>
        /// Returns the removed items' location records so the caller can register undo for the cut.
        /// </summary>
        public IList<ControlLocationInfo> CutSelected()
        {
            if (ClientSelectedItemsCount > 0)
            {
                CopySelectedToClipboard();
                return DeleteSelected();
            }

            return null;
        }

        /// <summary>
        /// Reads the serialized elements and pastes each through PasteElement, into the given
        /// container or the design panel. Returns null when the clipboard has no data in the
        /// designer's format.
        /// </summary>
        internal IList<ControlLocationInfo> Paste(IDesignControlsContainer container)
        {
            if (Clipboard.ContainsData(CLIPBOARD_ELEMENT_LIST))
            {
                string[] elements = Clipboard.GetData(CLIPBOARD_ELEMENT_LIST) as string[];
                List<ControlLocationInfo> clientItems = new List<ControlLocationInfo>(elements.Length); // client items that are pasted
                
                DeselectAll(null);

                Point? ptOffset = null;

                // On an empty designer, elements keep their copied positions. Otherwise the null
                // offset makes PasteElement shift each element by (10,10), so a copy at (40,30) is
                // pasted at (50,40).
                if (_itemsAll.Count == 0)
                {
                    ptOffset = new Point(0, 0);
                }

                Panel targetPanel = container != null ? container.GetDesignerLayer() : _client.CurrentDesignPanel;

                foreach (string str in elements)
                {
                    FrameworkElement newElement = PasteElement(str, null, container, ptOffset);
                    clientItems.Add(new ControlLocationInfo(newElement));
                }

                // All new elements are selected, copy them to the clipboard again
                CopySelectedToClipboard();
                

                return clientItems;
            }

            return null;
        }

        /// <summary>
        /// The context menu is cleared so it is not written into the XAML. A custom control is
        /// serialized through the object returned by CreateSerializationObject, which gets its
        /// editable properties copied and ConfigureForSave applied. With includeSchemaMapping, each
        /// mapping is appended to the root as a child element carrying its node path.
        /// </summary>
        public string CopyElement(FrameworkElement element, Boolean includeSchemaMapping)
        {
            if (element == null) throw new ArgumentNullException(nameof(element));

            ContextMenu contextMenu = element.ContextMenu;
            element.ClearValue(FrameworkElement.ContextMenuProperty);

            IDesignCustomControl customControl;
            if ((customControl = element as IDesignCustomControl) != null)
            {
                // From here on, element refers to the serialization object, not the control on the
                // canvas.
                element = customControl.CreateSerializationObject();
                _client.CopyEditableProperties(customControl as FrameworkElement, element, true);
                _client.InitDesignControl(element);
                customControl.ConfigureForSave(element);
            }

            String strElement = Calrerix.Studio.Core.XAML.XamlSerializer.Write(element);

            // restore orignal context menu, frameworkelement loses reference
            element.ContextMenu = contextMenu;

            if (includeSchemaMapping)
            {
                List<SchemaMappingInfo> mappings = _client.SchemaMap.FindMappings(element);
                if (mappings.Count > 0)
                {
                    XmlElement mappingElement;
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(strElement);

                    foreach (SchemaMappingInfo info in mappings)
                    {
                        mappingElement = doc.CreateElement(MAPPING_ELEM);
                        info.Mapping.ToXml(mappingElement);
                        // The stored path lets PasteElement find the same schema node again with
                        // FindNode.
                        mappingElement.SetAttribute(MAPPING_ELEM_NODEPATH, BuildSchemaNodePath(info.Node));
                        doc.DocumentElement.AppendChild(mappingElement);
                    }
                    
                    strElement = doc.OuterXml;
                }
            }

            return strElement;
        }

        /// <summary>
        /// Takes exactly one of a XAML string or an already built element and fits it into the
        /// designer. It restores configured controls, ensures unique names and places the element
        /// in the component panel, a target container or the design panel. Then it registers and
        /// selects the element and re-applies any schema mappings carried in the string.
        /// </summary>
        private FrameworkElement PasteElement(string xamlElement, FrameworkElement element, IDesignControlsContainer targetContainer, Point? ptOffset)
        {
            List<XmlElement> xmlMappedNodes = null;
            FrameworkElement configuredElement;
            bool nameExists;

            if (!String.IsNullOrEmpty(xamlElement))
            {
                if (element != null) throw new ArgumentException("Only one of the parameters 'xamlElement' and 'element' can be specified!");

                XmlDocument doc = new XmlDocument();
                xmlMappedNodes = new List<XmlElement>();

                doc.LoadXml(xamlElement);

                // Mapping children are pulled out of the document, because the XAML parser would
                // treat them as content of the element.
                foreach (XmlElement mapNode in doc.DocumentElement.SelectNodes(MAPPING_ELEM))
                {
                    xmlMappedNodes.Add(mapNode);
                    doc.DocumentElement.RemoveChild(mapNode);
                }

                // The text is written back only when something was removed; otherwise the original
                // string is parsed as is.
                if (xmlMappedNodes.Count > 0) xamlElement = doc.OuterXml;
            }

            if (element == null) element = XamlReader.Parse(xamlElement) as FrameworkElement;

            // Deconfigure element
            if (_client.TryDeconfigureControl(element, out configuredElement))
                element = configuredElement;

            // After undeconfiguring controls, container object no more contains actual copies of controls, they're instead embedded as their constructors
            nameExists = _uniqueNamesCache.Exists(element.Name);
            // A clashing name is replaced by a new one generated from the element's type; a free
            // name is recorded so later pastes see it as taken.
            if (nameExists) _client.SetControlNameSafe(element, _uniqueNamesCache.New(element.GetType()));
            else _uniqueNamesCache.Add(element.Name);


            IDesignerComponent designerControl;
            if ((designerControl = element as IDesignerComponent) != null)
            {
                // Components don't have ptOffset
                var componentItem = _client.componentPanel.AddComponent(element, true);
                designerControl.VirtualParent = _client.CurrentDesignPanel;
            }
            else
            {
                // Without an explicit offset, elements shift by (10,10), so Left 40 becomes 50,
                // rounded according to the designer options.
                Point ptFinalOffset = ptOffset.HasValue ? new Point(ptOffset.Value.X, ptOffset.Value.Y) : new Point(10, 10);

                Canvas.SetLeft(element, Round(Canvas.GetLeft(element) + ptFinalOffset.X));
                Canvas.SetTop(element, Round(Canvas.GetTop(element) + ptFinalOffset.Y));

                // InitDesign should be called after all configure/deconfigure operations of copied xaml elements
                IDesignControlsContainer container;
                if ((container = element as IDesignControlsContainer) != null)
                {
                    container.InitDesign(_client);

                    // We gotta handle NDGridPanel controls here to copy them to new parent as they are rendered
                    if (targetContainer != null)
                        targetContainer = null;
                    
                    FrameworkElement configured;
                    FrameworkElement[] copies = container.EnumerateElements(false).ToArray();
                    for (int i = 0; i < copies.Length; i++) {
                        if (_client.TryDeconfigureControl(copies[i], out configured))
                        {
                            Panel parent = copies[i].Parent as Panel; // parent is container.DesignLayer
                            int childIndex = parent.Children.IndexOf(copies[i]);
                            // The configured control takes the old child's index, which keeps the
                            // stacking order inside the container.
                            parent.Children.RemoveAt(childIndex);
                            parent.Children.Insert(childIndex, configured);
                        }
                        else configured = copies[i];

                        nameExists = _uniqueNamesCache.Exists(configured.Name);
                        if (nameExists) _client.SetControlNameSafe(configured, _uniqueNamesCache.New(configured.GetType()));
                        else _uniqueNamesCache.Add(configured.Name);

                        // Children are registered here, before the container itself is registered
                        // below, matching the order RegisterPanel uses.
                        Register(configured);
                    }
                }
                else if(element is IDesignCustomControl)
                    ((IDesignCustomControl)element).InitDesign(_client.ndPageContainer);


                // We need to wrap control with its designer container. Button is wrapped in StackPanel, Grid in Canvas, PageCanvas in null.
                if (targetContainer != null)
                {
                    // Adjust location sensibly if target is scaled incorrectly
                    if(ptOffset.HasValue)
                        TranslateElementLocation(element, targetContainer.GetDesignerLayer(), _client.CurrentDesignPanel);
                    else
                        ScaleElementLocation(element, targetContainer.GetDesignerLayer(), _client.CurrentDesignPanel);

                    targetContainer.DropControl(element, -1);
                }
                else
                {
                    _client.CurrentDesignPanel.Children.Add(element);

                }

                element.ContextMenu = null; // View won't support context menu functionality, so should be unset
                // Sets the designer-mode flag on the element so IDesignerComponent implementations
                // that check it see design mode.
                DProps.SetIsInDesignMode(element, true); // Force IsInDesignMode for additional checks in IDesignerComponent implementations
                Register(element);
                // Select either adds the element to the selection or makes it the focus when
                // nothing is selected, so pasted elements end up selected.
                Select(element, false);
            }

            if (xmlMappedNodes != null)
            {
                SchemaNode mappedNode;
                SourceMapping mapSource;
                List<SchemaMappingInfo> nodestoMap = new List<SchemaMappingInfo>();

                // Build mapping for nodes
                foreach (XmlElement mapNode in xmlMappedNodes)
                {
                    mappedNode = _client.SchemaMap.FindNode(mapNode.GetAttribute(MAPPING_ELEM_NODEPATH));

                    // A mapping is applied only when the node is found and has no source yet, so
                    // mappings already in place are never overwritten.
                    if (mappedNode != null && !mappedNode.HasSource)
                    {
                        mapSource = SourceMapping.FromXML(mapNode, element);

                        mappedNode.Source = mapSource;
                    }
                }
            }

            return element;
        }

        /// <summary>
        /// Walks up through the node's parents, prepending "/" and each name, until it reaches null
        /// or a node of type None. For example, item under order under a None root gives
        /// "/order/item".
        /// </summary>
        private string BuildSchemaNodePath(SchemaNode schemaNode)
        {
            string path = "";
            while (schemaNode != null && schemaNode.NodeType != ESchemaNodeType.None)
            {
                path = "/" + schemaNode.NodeName + path;
                schemaNode = schemaNode.ParentElement;
            }
            return path;
        }

        /// <summary>
        /// Clears the schema label on each registered element's decorator.
        /// </summary>
        public void UnmapAllControls()
        {
            foreach (SelectDecorator decorator in _itemsAll.Values)
                decorator.SetInfoText(null);
        }

        /// <summary>
        /// Recomputes the decorator label from the schema map's current nodes for the element's
        /// name, so it reflects the map as it stands when called.
        /// </summary>
        public void UnmapControl(FrameworkElement control, SchemaNode node)
        {
            if (_itemsAll.ContainsKey(control))
            {
                SetAdornerInfo(_itemsAll[control], control);
            }
        }

        /// <summary>
        /// Elements with no matching nodes keep whatever label they already had.
        /// </summary>
        public void MapAllControls()
        {
            SchemaNode[] nodes;
            XmlSchemaMap map = _client.SchemaMap;

            foreach (FrameworkElement element in _itemsAll.Keys)
            {
                nodes = map.FindNodes(element.Name);
                if (nodes != null && nodes.Length > 0)
                {
                    SetAdornerInfo(_itemsAll[element], element, nodes);
                }
            }
        }

        /// <summary>
        /// Same refresh as UnmapControl: the label is rebuilt from the map's current lookup by
        /// name.
        /// </summary>
        public void MapControl(FrameworkElement control, SchemaNode node)
        {
            if (_itemsAll.ContainsKey(control))
            {
                SetAdornerInfo(_itemsAll[control], control);
            }
        }

        /// <summary>
        /// Chooses a specialized adorner for data grids, tab controls and repeat sections and the
        /// general one for everything else. Its grid snapping starts from the client's setting and
        /// is kept in step by client_IsGridShownChanged.
        /// </summary>
        private ResizingAdorner CreateResizingAdorner(FrameworkElement element)
        {
            ResizingAdorner adorner = null;

            if (element is Calrerix.Forms.Silverlight.Controls.NDDataGrid)
                adorner = new DataGridResizingAdorner(element, _client);
            else if (element is System.Windows.Controls.TabControl)
                adorner = new TabControlResizingAdorner(element, _client);
            else if (element is Calrerix.Forms.Silverlight.Controls.RepeatSection)
                adorner = new RepeatSectionResizingAdorner(element, _client);
            else
                adorner = new ResizingAdorner(element, _client);

            adorner.SnapToGrid = _client.IsGridShown;
            return adorner;
        }

        /// <summary>
        /// Reuses the element's decorator or creates and stores one, then places it in the
        /// decorator layer of the element's container, or in the client's main layer for top-level
        /// elements. When the container has no decorator layer, the decorator stays where it was.
        /// </summary>
        private SelectDecorator CreateAddSelectDecorator(FrameworkElement element)
        {
            IDesignControlsContainer container = _client.FindParentContainer(element);
            SelectDecorator decorator = null;

            if (_itemsAll.ContainsKey(element))
            {
                decorator = _itemsAll[element];
            }
            else
            {
                decorator = new SelectDecorator(element);
                _itemsAll[element] = decorator;
            }


            Panel parentDecoratorLayer = container != null ? container.GetDecoratorLayer(element) : _client.decoratorLayer;
            if (parentDecoratorLayer != null)
            {
                // A WPF element can have only one parent panel, so the decorator is removed from
                // its old layer before being added to the new one.
                if (decorator.Parent != null) RemoveDecorator(decorator);
                parentDecoratorLayer.Children.Add(decorator);
            }

            decorator.UpdateLayout();
            return decorator;
        }

        /// <summary>
        /// Accepts a null decorator or one without a parent, which is what components and detached
        /// decorators have.
        /// </summary>
        private void RemoveDecorator(SelectDecorator decorator)
        {
            Panel decoratorLayer = decorator?.Parent as Panel;
            if (decoratorLayer != null)
            {
                decoratorLayer.Children.Remove(decorator);
            }
        }

        /// <summary>
        /// Moves focus away from the focused element to another selected item. First it notes the
        /// first selected canvas element other than the focus. With more than one item selected, it
        /// looks for the one following the focus in ClientSelectedItems and falls back to that
        /// noted element. The old focus is removed from the selection, while the other items stay
        /// selected.
        /// </summary>
        private void FocusNextSelectedItem()
        {
            FrameworkElement nextElement = null;
            foreach (FrameworkElement element in _itemsSelected.Keys)
            {
                if (element != _focusItem)
                {
                    nextElement = element;
                    break;
                }
            }

            if (FocusItem == null)
            {
                // With no focus at all, a null nextElement equals the current null focus, so
                // SetFocusItem returns without doing anything.
                SetFocusItem(nextElement, false);
            }
            else
            {
                // Remove from selections
                if (_focusItem != null) _itemsSelected.Remove(_focusItem);


                if (ClientSelectedItemsCount > 1)
                {
                    FrameworkElement nextFocusItem = null;
                    foreach (FrameworkElement element in ClientSelectedItems)
                    {
                        if (nextFocusItem != null)
                        {
                            nextFocusItem = element;
                            break;
                        }

                        if (element == _focusItem)
                        {
                            nextFocusItem = element;
                        }
                    }

                    if (nextFocusItem == null || nextFocusItem == _focusItem)
                    {
                        nextFocusItem = nextElement;
                    }

                    // The new focus is already selected, so SetFocusItem skips DeselectAll, and
                    // ClearFocusItem(false) shows the old focus as unselected.
                    SetFocusItem(nextFocusItem, false);
                }
                else
                {
                    SetFocusItem(nextElement, false);
                }

            }


        }

        /// <summary>
        /// Returns the first non-null child of the page as a panel, or null when the page has no
        /// children.
        /// </summary>
        private Panel FindFirstChildPanel(NDFormPage page)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            foreach (Panel child in page.Children)
            {
                if (child != null) return child;
            }
            return null;
        }

        /// <summary>
        /// The move or copy cursor is shown only during a drag; otherwise the cursor goes back to
        /// the arrow.
        /// </summary>
        private void SetClientCopyCursor(Boolean dragCopy)
        {
            if (_isDragging)
            {
                if (dragCopy) _client.Cursor = Studio.Core.Designers.Cursors.DragCopy;
                else _client.Cursor = Studio.Core.Designers.Cursors.Drag;
            }
            else _client.Cursor = DInput.Cursors.Arrow;
        }

        private void SetAdornerInfo(SelectDecorator decorator, FrameworkElement element)
        {
            SchemaNode[] nodes = _client.SchemaMap.FindNodes(element?.Name);
            SetAdornerInfo(decorator, element, nodes);
        }

        private void SetAdornerInfo(SelectDecorator decorator, FrameworkElement element, SchemaNode[] nodes)
        {
            List<string> nodeNames = new List<string>(nodes.Length);

            foreach (SchemaNode node in nodes)
                nodeNames.Add(((node.NodeType == ESchemaNodeType.Attribute) ? "@" : "") + node.NodeName);

            decorator.SetInfoText(nodeNames);
        }

        /// <summary>
        /// Scans the design panel's children from last to first, which is topmost first. Inside a
        /// container, its children are tested before the container itself, so a control inside a
        /// container wins. HitTest compares Canvas positions and sizes, not rendered shapes.
        /// </summary>
        private FrameworkElement GetTopmostChildFromPosition(Point pt)
        {
            FrameworkElement element = null;
            Panel target = _client.CurrentDesignPanel;

            for (int i = target.Children.Count - 1; i >= 0; i--)
            {
                element = target.Children[i] as FrameworkElement;

                if (element is GridLayer)
                {
                    continue;
                }

                if (element != null)
                {
                    if (element is IDesignControlsContainer)
                    {
                        var container = element as IDesignControlsContainer;
                        Panel layer = container.GetDesignerLayer();
                        // The point is converted into the container layer's coordinates because
                        // the children's Canvas positions are relative to that layer.
                        Point newPt = target.TranslatePoint(pt, layer);
                        for (int j = layer.Children.Count - 1; j >= 0; j--)
                        {
                            FrameworkElement child = layer.Children[j] as FrameworkElement;

                            if (child != null)
                            {
                                if (HitTest(child, newPt))
                                    return child;
                            }
                        }
                    }

                    if (HitTest(element, pt))
                        return element;
                }
            }
            return null;
        }

        /// <summary>
        /// Lets F4 edit the focused control's text: Text is used when the current code framework
        /// allows it, otherwise Content. The value is read and written through reflection, and a
        /// null result from the editor leaves the property unchanged.
        /// </summary>
        private void EditSelectedControlText()
        {
            FrameworkElement element = FocusItem;

            // A null FocusItem is skipped, as there is nothing to edit.
            if (element != null &&
                !(element is IDesignerComponent) && 
                !(element is IDesignControlsContainer))
            {
                Type elementType = element.GetType();
                ECodeFramework frameworkType = _client.DocumentType.CodeFramework;

                var props = _client.StudioSandbox.GetControlEditableProperties(elementType);
                var textProp = props.Where(p => p.Name == "Text").FirstOrDefault();
                var contentProp = props.Where(p => p.Name == "Content").FirstOrDefault();
                PropertyInfo pi = null, pi2 = null;
                
                if (textProp != null && textProp.IsFrameworkAllowed(frameworkType)) {
                    pi = elementType.GetProperty(textProp.Name, BindingFlags.Public | BindingFlags.Instance);
                }

                if (contentProp != null && contentProp.IsFrameworkAllowed(frameworkType)) {
                    pi2 = elementType.GetProperty(contentProp.Name, BindingFlags.Public | BindingFlags.Instance);
                }

                if(pi == null) pi = pi2;

                if (pi != null)
                {
                    string text = _client.StudioSandbox.EditString(element, $"{element.Name}.{pi.Name}", (string)pi.GetValue(element));
                    if (text != null)
                        pi.SetValue(element, text);
                }
            }
        }

        #endregion

        #region Static Helpers

        /// <summary>
        /// Returns the raw Canvas values, which are NaN for an element that never had Left or Top
        /// set; GetElementRect turns those into 0.
        /// </summary>
        public static Point GetElementLocation(FrameworkElement element)
        {
            return new Point(Canvas.GetLeft(element), Canvas.GetTop(element));
        }

        /// <summary>
        /// Returns the element's rectangle in its parent's coordinates. A NaN position counts as 0,
        /// and a size that was never set falls back to the actual rendered size, so Width NaN with
        /// ActualWidth 75 gives 75.
        /// </summary>
        public static Rect GetElementRect(FrameworkElement element)
        {
            double left = Canvas.GetLeft(element);
            double top = Canvas.GetTop(element);

            if (double.IsNaN(left)) left = 0;
            if (double.IsNaN(top)) top = 0;

            double width = GetElementWidth(element);
            double height = GetElementHeight(element);

            return new Rect(left, top, width, height);
        }
        
        /// <summary>
        /// Adds the parent container's position so nested elements share the design-panel
        /// coordinates; one container level is added. An element under a container but not among
        /// its enumerated elements gets Rect.Empty, which never intersects the rubber band.
        /// </summary>
        public Rect GetElementRectAbsolute(FrameworkElement element)
        {
            Point pt = new Point(Canvas.GetLeft(element), Canvas.GetTop(element));

            if (double.IsNaN(pt.X)) pt.X = 0;
            if (double.IsNaN(pt.Y)) pt.Y = 0;

            NDFormPage parentPage = VisualTreeWalker.FindParent<NDFormPage>(element);
            IDesignControlsContainer parentContainer = _client.FindParentContainer<IDesignControlsContainer>(element, parentPage);

            if (parentContainer != null)
            {
                Point ptParent = GetElementLocation(parentContainer as FrameworkElement);
                pt = new Point(ptParent.X + pt.X, ptParent.Y + pt.Y);

                if (!(parentContainer.EnumerateElements(true).Contains(element)))
                    return Rect.Empty;
            }

            Size size = new Size(GetElementWidth(element), GetElementHeight(element));
            return new Rect(pt, size);
        }

        /// <summary>
        /// An explicit Width wins over the laid-out size, so a value just written is seen before
        /// the next layout pass.
        /// </summary>
        public static double GetElementWidth(FrameworkElement element)
        {
            return double.IsNaN(element.Width) ? element.ActualWidth : element.Width;
        }

        public static double GetElementHeight(FrameworkElement element)
        {
            return double.IsNaN(element.Height) ? element.ActualHeight : element.Height;
        }

        /// <summary>
        /// The point must be in the same parent coordinates that GetElementRect uses.
        /// </summary>
        public static Boolean HitTest(FrameworkElement element, Point ptTest)
        {
            return GetElementRect(element).Contains(ptTest);
        }

        /// <summary>
        /// Rounds only when the designer options ask for it. Math.Round with a digit count rounds
        /// halves to even by default, so with 0 decimals 12.6 gives 13 but 12.5 gives 12.
        /// </summary>
        public static double Round(double number)
        {
            if (Options.FormsDesignerOptions.UseCoordinatesRounding)
                return Math.Round(number, Options.FormsDesignerOptions.ControlsCoordsDecimals);

            return number;
        }

        #endregion

        #region EventHandlers

        /// <summary>
        /// Attached only when MouseInteractElement is set. Escape cancels a drag, then a rubber
        /// band, then the selection, in that order. Arrow keys move the selection by 1, or by 10
        /// with Alt, through the client's undo move registration. Shift+arrow resizes instead, and
        /// Shift+Ctrl without Alt does nothing but is still marked handled.
        /// </summary>
        void client_PreviewKeyDown(object sender, DInput.KeyEventArgs e)
        {
            double deltaX = 0, deltaY = 0;
            DInput.ModifierKeys modifiers = e.KeyboardDevice.Modifiers;
            // While Alt is held, WPF reports the key as Key.System and puts the real key in
            // SystemKey, so Alt+arrow is read from there.
            DInput.Key key = e.Key == DInput.Key.System ? e.SystemKey : e.Key;

            // Holding Ctrl during a drag shows the copy cursor, matching DragFinish, which copies
            // when Ctrl is held at release.
            if (_isDragging && (key == DInput.Key.LeftCtrl || key == DInput.Key.RightCtrl))
            {
                SetClientCopyCursor(true);
            }
            else
            {
                // Otherwise offset the selected items
                switch (key)
                {
                    case DInput.Key.Escape:
                        if (_isDragging)
                        {
                            DragFinish(true);
                        }
                        else if (_isSelecting)
                        {
                            DragSelectFinish(true);
                        }
                        else
                        {
                            DeselectAll(null);
                            _client.ShowCurrentPageProperties();
                        }
                        e.Handled = true;
                        return;

                    case DInput.Key.Left:
                        deltaX = -1;
                        break;

                    case DInput.Key.Right:
                        deltaX = 1;
                        break;

                    case DInput.Key.Up:
                        deltaY = -1;
                        break;

                    case DInput.Key.Down:
                        deltaY = 1;
                        break;

                    case DInput.Key.Tab:
                        // Ctrl+Tab is left unhandled so it can reach other handlers.
                        if (!modifiers.HasFlag(DInput.ModifierKeys.Control))
                        {
                            // Shift alone moves backwards; any other modifier combination moves
                            // forward.
                            FocusNextControl(modifiers != DInput.ModifierKeys.Shift, FocusItem);
                            e.Handled = true;
                        }
                        break;

                    case DInput.Key.F4:
                        if (modifiers == DInput.ModifierKeys.None)
                        {
                            EditSelectedControlText();
                            e.Handled = true;
                        }
                        break;

                    case DInput.Key.F2:
                        if (modifiers == DInput.ModifierKeys.None)
                        {
                            _client.StudioSandbox.FocusPropertyGrid(true);
                            e.Handled = true;
                        }
                        break;

                    case DInput.Key.Return:
                        if (modifiers == DInput.ModifierKeys.Alt)
                        {
                            _client.StudioSandbox.FocusPropertyGrid(false);
                            e.Handled = true;
                        }
                        break;
                }

                if (deltaX != 0 || deltaY != 0)
                {
                    bool alt = modifiers.HasFlag(DInput.ModifierKeys.Alt);
                    bool shift = modifiers.HasFlag(DInput.ModifierKeys.Shift);
                    bool ctrl = modifiers.HasFlag(DInput.ModifierKeys.Control);

                    // only allow resuze if ctrl is released, allow moving otherwise
                    if (shift)
                    {
                        // Shift+Alt resizes by 10 whether or not Ctrl is also held.
                        if (alt)
                        {
                            ResizeSelected(deltaX * ResizeAltMultiplier, deltaY * ResizeAltMultiplier);
                            _client.RegisterUndoResizeControls(deltaX * ResizeAltMultiplier, deltaY * ResizeAltMultiplier);
                        }
                        else if (!ctrl)
                        {
                            ResizeSelected(deltaX, deltaY);
                            _client.RegisterUndoResizeControls(deltaX, deltaY);
                        }
                    }
                    else
                    {
                        if (alt)
                        {
                            deltaX *= ResizeAltMultiplier;
                            deltaY *= ResizeAltMultiplier;
                        }
                        // Alt+Right, for example, records a move of (10,0).
                        _client.RegisterUndoMoveControls(deltaX, deltaY);
                    }
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Releasing Ctrl during a drag turns the cursor back into the move cursor.
        /// </summary>
        void client_PreviewKeyUp(object sender, DInput.KeyEventArgs e)
        {
            if (_isDragging && (e.Key == DInput.Key.LeftCtrl || e.Key == DInput.Key.RightCtrl))
            {
                SetClientCopyCursor(false);
            }
        }

        /// <summary>
        /// A null item means the panel was clicked outside any item, and everything is deselected.
        /// With Ctrl or Shift, a focused item gives up focus, a selected item with no focus
        /// anywhere takes focus, and any other item has its selection toggled. A plain click
        /// focuses the item and keeps the rest of the selection only if the item was already
        /// selected.
        /// </summary>
        void clientComponentPanel_ComponentItemClicked(object sender, ComponentClickedEventArgs e)
        {
            if (e.Item == null)
            {
                DeselectAll(null);
            }
            else
            {
                if (e.Control || e.Shift)
                {
                    if (e.Item.IsFocusedItem)
                    {
                        FocusNextSelectedItem();
                    }
                    else if (e.Item.IsSelected && FocusItem == null)
                    {
                        _client.componentPanel.FocusedItem = e.Item;
                    }
                    else
                    {
                        e.Item.IsSelected = !e.Item.IsSelected;
                    }
                }
                else
                {
                    SetFocusItem(e.Item, e.Item.IsSelected);
                }
            }
        }

        void client_PreviewMouseLeftButtonDown(object sender, DInput.MouseButtonEventArgs e)
        {
            // Presses whose Source is MouseInteractElement but which started on something else are
            // ignored. When MouseInteractElement is null, Source is compared with null and nearly
            // every press goes through.
            if (e.Source != _client.MouseInteractElement || e.OriginalSource == _client.MouseInteractElement)
            {
                Point pt = e.GetPosition(_client.CurrentDesignPanel);
                FrameworkElement element = GetTopmostChildFromPosition(pt);

                // Element can be null if element is not inside of design area
                if (element != null)
                {
                    // The mouse left button was probably not pressed on the element itself, simulate element preview call
                    if (!_isSelecting) element_PreviewMouseLeftButtonDown(element, e);
                }
                else
                {
                    // A press on empty space starts a rubber-band selection, not a drag.
                    DragSelectStart(e.GetPosition(_client.CurrentDesignPanel));
                }
            }
        }

        void client_PreviewMouseLeftButtonUp(object sender, DInput.MouseButtonEventArgs e)
        {
            if (_isDragging)
            {
                DragFinish(false);
                e.Handled = true;
            }
            else if (_isSelecting)
            {
                DragSelectFinish(false);
                e.Handled = true;
            }
            else if (_clickItem != null)
            {
                // Without a drag or rubber band, the release is handed to the pressed element's
                // handler, which performs Ctrl and Shift toggling.
                element_PreviewMouseLeftButtonUp(_clickItem, e);
            }

            _isDown = false; // Clear mouse state
        }

        void client_PreviewMouseMove(object sender, DInput.MouseEventArgs e)
        {
            if (_isDown)
            {
                Point pt = e.GetPosition(_client.CurrentDesignPanel);

                // A drag starts only once the pointer moves farther than the system minimum drag
                // distance on either axis. With a minimum of 4, going from (10,10) to (15,11)
                // starts a drag, while (13,12) does not.
                if (!_isDragging &&
                    (Math.Abs(pt.X - _ptDragStart.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(pt.Y - _ptDragStart.Y) > SystemParameters.MinimumVerticalDragDistance))
                {
                    DragStart(e.Source as FrameworkElement);
                }

                if (_isDragging)
                {
                    DragMove(pt);
                    e.Handled = true;
                }
            }
            else if (_isSelecting)
            {
                Point pt = e.GetPosition(_client.CurrentDesignPanel);
                DragSelectMove(pt);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Keeps the focus adorner's snapping in step with the grid being shown or hidden.
        /// </summary>
        void client_IsGridShownChanged(object sender, EventArgs e)
        {
            if (_focusAdorner != null) _focusAdorner.SnapToGrid = _client.IsGridShown;
        }

        /// <summary>
        /// Handles single presses only. Holding Ctrl or Shift defers selection changes to the
        /// button-up handler. A plain press on a selected element that is not focused makes it the
        /// focus while keeping the group, so the whole group can be dragged. A plain press on an
        /// unselected element focuses it alone.
        /// </summary>
        void element_PreviewMouseLeftButtonDown(object sender, DInput.MouseButtonEventArgs e)
        {
            bool ctrlKey = (DInput.Keyboard.Modifiers & (DInput.ModifierKeys.Control | DInput.ModifierKeys.Shift)) != 0;
            FrameworkElement element = sender as FrameworkElement;

            if (e.ClickCount == 1)
            {
                if (element != null)
                {
                    Panel relativeTo = _client.CurrentDesignPanel;

                    _isDown = true;
                    
                    // The point is later translated to the correct container's layer
                    _ptDragStart = e.GetPosition(relativeTo);

                    // If element is an IDesignControlsContainer, replace it with the child element where is - requires element hit testing
                    if (element is IDesignControlsContainer)
                    {
                        IDesignControlsContainer container = element as IDesignControlsContainer;
                        Panel layer = container.GetDesignerLayer();
                        // The press point is converted into the container's own coordinates before
                        // its designer layer is hit-tested.
                        Point newPt = relativeTo.TranslatePoint(_ptDragStart, element);

                        if (GetElementRect(layer).Contains(newPt))
                        {
                            HitTestResult result = VisualTreeHelper.HitTest(layer, newPt);
                            // A child replaces the container only when the visual hit is itself a
                            // registered element; hitting a part inside a child leaves the
                            // container as the target.
                            if (result != null && result.VisualHit != null && _itemsAll.Keys.Contains(result.VisualHit))
                            {
                                // When has IDesignContainer has e.OriginalSource's within its bounds, prefer its child's element as element the e.OriginalSource and its position
                                element = result.VisualHit as FrameworkElement;
                            }
                        }

                    }

                    _clickItem = element;

                    if (_itemsSelected.ContainsKey(element))
                    {
                        if (!ctrlKey && element != _focusItem)
                        {
                            SetFocusItem(element, true);
                        }
                    }
                    else
                    {
                        if (!ctrlKey)
                        {
                            SetFocusItem(element, false);
                        }
                    }
                }
                else
                {
                    DeselectAll(null);
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// A right-click focuses the element so context actions apply to it, keeping the selection
        /// when the element was already selected; no drag state is started.
        /// </summary>
        void element_PreviewMouseRightButtonDown(object sender, DInput.MouseButtonEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;

            if (e.ClickCount == 1)
            {
                if (element != null)
                {
                    _clickItem = element;

                    if (_itemsSelected.ContainsKey(element))
                    {
                        SetFocusItem(element, true);
                    }
                    else
                    {
                        SetFocusItem(element, false);
                    }
                }
                else
                {
                    DeselectAll(null);
                }
            }
        }

        /// <summary>
        /// A Ctrl or Shift click toggles selection on release, but only when the release happens on
        /// the same element that was pressed. The press state is cleared in every case.
        /// </summary>
        void element_PreviewMouseLeftButtonUp(object sender, DInput.MouseButtonEventArgs e)
        {
            bool ctrlKey = (DInput.Keyboard.Modifiers & (DInput.ModifierKeys.Control | DInput.ModifierKeys.Shift)) != 0;
            FrameworkElement element = sender as FrameworkElement;
            if (element != null && element == _clickItem && ctrlKey)
            {
                if (_itemsSelected.ContainsKey(element))
                {
                    Deselect(element);
                }
                else
                {
                    Select(element, false);
                }
                e.Handled = true;
            }


            _isDown = false;
            _clickItem = null;
        }

        /// <summary>
        /// Controls such as buttons capture the mouse when pressed; releasing the capture keeps
        /// mouse input with the design panel and its drag handlers.
        /// </summary>
        void element_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element != null && element.IsMouseCaptured)
            {
                element.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// Runs after the adorner finishes a resize: the property grid shows the new size and undo
        /// records the size before the resize.
        /// </summary>
        void focusAdorner_FinalSizeChanged(object sender, FinalSizeEventArgs e)
        {
            _client.ShowProperties(_focusItem);
            _client.RegisterUndoSetControlSize(_focusItem, e.OldSize);
        }

        #endregion

    }
}
