/*
 * Tracks selection, focus, highlight and mouse-gesture state for a canvas form designer, and turns
 * mouse and keyboard input on the design grid into moves, resizes, alignment, clipboard copy and
 * paste, and deletes of the controls on it. Registered elements are keys in _itemsAll mapped to a
 * SelectAdorner, or to null for designer components, while _itemsSelected holds the selected
 * subset and the focused control shows a ResizingAdorner in place of its SelectAdorner. Designer
 * components live in the client's component panel and are merged into the selection enumerations
 * and counts after the canvas controls. A mouse gesture runs press, then movement past the system
 * drag distance, then either a drag of the selection or a rubber-band selection, then release,
 * with MouseStatus carrying state between these handlers. Most edits are wrapped in
 * BeginPropsUpdate/EndPropsUpdate and reported to the client for undo and outline updates.
 */
using Calrerix.Controls.Design;
using Calrerix.Forms.Silverlight.Controls;
using Calrerix.Studio.Core;
using Calrerix.Studio.Core.Configuration;
using Calrerix.Studio.Core.Designers;
using Calrerix.Studio.Core.UndoRedo;
using Calrerix.Studio.Core.XAML;
using Calrerix.Studio.Core.XmlSchema;
using Calrerix.XAML.Designer.Controls;
using Calrerix.XAML.Designer.Editors.Adorners;
using Calrerix.XAML.Designer.Options;
using System;
using System.Linq;
using System.Xml;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Documents;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Xml.Serialization;
using System.ComponentModel;

namespace Calrerix.XAML.Designer.Editors
{
	public class CanvasDesignerServices : CommonDesignerServices
	{
		/// <summary>
		/// Factor applied to arrow-key moves, and to Shift+Arrow resizes, when Alt is also held, so
		/// Alt+Right moves the selection 10 units instead of 1.
		/// </summary>
		const int ResizeAltMultiplier = 10;
		/// <summary>
		/// Clipboard format under which CopyToClipboard and CopySelectedToClipboard store a string
		/// array of XAML fragments, and which Paste reads back.
		/// </summary>
		internal const string CLIPBOARD_ELEMENT_LIST = "CALRERIX.XAML_Designer.ElementList";
		internal const string CLIPBOARD_METADATA_LIST = "CALRERIX.XAML_Designer.MetadataList";
		/// <summary>
		/// Name of the extra child element that CopyElement appends under a control's XAML root for
		/// each schema mapping; PasteElement removes these children again before the XAML is
		/// parsed.
		/// </summary>
		internal const string MAPPING_ELEM = "CALRERIX.XAML_Designer.ElementMapping";
		/// <summary>
		/// Attribute on each mapping element that holds the slash-separated schema node path built
		/// by BuildSchemaNodePath, used on paste to find the node again.
		/// </summary>
		internal const string MAPPING_ELEM_NODEPATH = "NodePath";

		/// <summary>
		/// Rubber-band rectangle, created once and added to the current design panel only while a
		/// drag-select is in progress.
		/// </summary>
		Rectangle _rectDragSelect;
		FrameworkElement _hilightedItem;
		/// <summary>
		/// Adorner drawn on the focused canvas control; while it is shown, that control's
		/// SelectAdorner is taken off the adorner layer.
		/// </summary>
		ResizingAdorner _focusAdorner;

		CanvasDesignerControl _client;
		/// <summary>
		/// Every registered element with its SelectAdorner; designer components are stored with a
		/// null adorner, so code reading values from this map must allow for null.
		/// </summary>
		Dictionary<FrameworkElement, SelectAdorner> _itemsAll;
		/// <summary>
		/// Selected canvas elements with the adorner that is offset during drags; component-panel
		/// selections are kept by the panel itself, not here.
		/// </summary>
		Dictionary<FrameworkElement, SelectAdorner> _itemsSelected;

		/// <summary>
		/// Mouse state shared between the press, move and release handlers and the keyboard
		/// handlers that cancel or modify a drag.
		/// </summary>
		MouseStatus _ms = new MouseStatus();

		/// <summary>
		/// State of the current left-button gesture: whether the button is down, whether a drag or
		/// rubber band is running, the control pressed on and the start point, plus the last press
		/// time and source for double-click detection.
		/// </summary>
		class MouseStatus
		{
			public bool IsDown;
			public bool IsSelecting;
			public FrameworkElement ClickItem;

			public bool IsDragging;
			public FrameworkElement DragItem;
			public Point DragStart;

			public DateTime? LastClick;
			public object LastSource;
			/// <summary>
			/// Compares this press with the previous one on the same source against the system
			/// double-click time, then always records this press as the last one. Three quick
			/// presses on one source therefore report the second and the third as double clicks.
			/// </summary>
			internal bool IsDoubleClick(object source)
			{
				DateTime now = DateTime.Now;
				bool doubleClick = LastClick.HasValue &&
					(now - LastClick.Value).TotalMilliseconds <= WindowsApi.GetDoubleClickTime() &&
					LastSource == source;
				LastClick = now;
				LastSource = source;

				return doubleClick;
			}
		}

		/// <summary>
		/// Counts _itemsSelected only, so unlike SelectedItemsCount it leaves out items selected in
		/// the component panel.
		/// </summary>
		public int SelectedCount { get { return _itemsSelected.Count; } }

		/// <summary>
		/// Lazily yields selected canvas controls except any GridLayer, then the Element of each
		/// selected component-panel item; callers that change the selection while iterating must
		/// copy it first, as CopyPasteSelected does with ToArray.
		/// </summary>
		public override IEnumerable<FrameworkElement> SelectedItems
		{
			get
			{
				foreach (var selected in _itemsSelected.Keys)
				{
					if (!(selected is GridLayer))
						yield return selected;
				}

				foreach (ComponentItem comp in _client.componentPanel.Items)
				{
					if (comp.IsSelected)
						yield return comp.Element;
				}
			}
		}

		public bool IsMouseDragging
		{
			get { return _ms.IsDragging; }
		}

		public bool IsMouseSelecting
		{
			get { return _ms.IsSelecting; }
		}

		/// <summary>
		/// A focused canvas control takes priority; only when none has focus is the component
		/// panel's focused item returned.
		/// </summary>
		public FrameworkElement FocusedItem
		{
			get
			{
				return _focusItem ?? _client.componentPanel.FocusedItem;
			}
		}

		/// <summary>
		/// The setter first removes the highlight from the previous item's adorner (the resizing
		/// adorner if it is the focused item), then highlights and scrolls the new one into view. A
		/// value that is not registered is still stored, but it gets no highlight and no scroll.
		/// </summary>
		public FrameworkElement HilightedItem
		{
			get { return _hilightedItem; }
			set
			{
				if (_hilightedItem != null)
				{
					if (_hilightedItem == _focusItem)
						_focusAdorner.IsHilighted = false;
					else
					{
						SelectAdorner add;
						if (_itemsAll.TryGetValue(_hilightedItem, out add) && add != null) add.IsHilighted = false;
					}
				}

				if (value != null && _itemsAll.ContainsKey(value))
				{
					if (value == _focusItem)
						_focusAdorner.IsHilighted = true;
					else
						_itemsAll[value].IsHilighted = true;

					value.BringIntoView();
				}

				_hilightedItem = value;
			}
		}

		public UniqueNamesCache NamesCache { get; set; }

		/// <summary>
		/// Yields each top-level child of the current design panel except the grid layer, followed
		/// right after every container by the elements it reports with EnumerateElements(true),
		/// then all component-panel items. FocusNextControl uses this order as the tab order.
		/// </summary>
		public IEnumerable<FrameworkElement> ClientItems
		{
			get
			{
				foreach (FrameworkElement item in _client.CurrentDesignPanel.Children)
				{
					if (!(item is GridLayer))
					{
						yield return item;

						var container = item as IDesignControlsContainer;
						if (container != null)
						{
							foreach (FrameworkElement child in container.EnumerateElements(true))
							{
								yield return child;
							}
						}
					}
				}

				foreach (FrameworkElement item in _client.componentPanel.Items)
				{
					yield return item;
				}
			}
		}

		public int ClientItemsCount
		{
			get { return _itemsAll.Count + _client.componentPanel.ItemsCount; }
		}

		public int SelectedItemsCount
		{
			get { return _itemsSelected.Count + _client.componentPanel.SelectedItemsCount; }
		}

		public IEnumerable<FrameworkElement> ClientSelectedItems
		{
			get
			{
				foreach (var selected in _itemsSelected.Keys)
				{
					if (!(selected is GridLayer))
						yield return selected;
				}

				foreach (ComponentItem comp in _client.componentPanel.Items)
				{
					if (comp.IsSelected)
						yield return comp.Element;
				}
			}
		}

		/// <summary>
		/// Builds the records needed to restore a delete: one per selected item with its schema
		/// mappings and, for components, its component-panel index, plus an unselected record for
		/// each child from EnumerateChildren that is not itself selected, so children that go with
		/// their parent can be restored as well. Returns null, not an empty list, when nothing is
		/// selected.
		/// </summary>
		public IList<ControlLocationInfo> GetDeleteSelectedInfo()
		{
			if (this.SelectedItemsCount > 0)
			{
				List<ControlLocationInfo> deleted = new List<ControlLocationInfo>();
				// ToArray takes a snapshot of the lazy selection, so the loop works on a fixed
				// list.
				foreach (FrameworkElement item in this.ClientSelectedItems.ToArray())
				{
					ControlLocationInfo info = new ControlLocationInfo(item)
					{
						IsSelected = true,
						SchemaMappings = _client.SchemaMap.FindMappings(item)
					};

					var component = item as IDesignerComponent;
					if (component != null)
					{
						info.ChildIndex = _client.componentPanel.GetComponentIndex(component);
					}

					deleted.Add(info);

					var children = item.EnumerateChildren();
					if (children != null)
					{
						foreach (FrameworkElement child in children)
						{
							if (!IsElementSelected(child))
							{
								info = new ControlLocationInfo(child) { IsSelected = false };
								deleted.Add(info);
							}
						}
					}
				}
				return deleted;
			}
			else
				return null;
		}

		/// <summary>
		/// Like GetDeleteSelectedInfo but without child records. For components, ChildIndex counts
		/// every item in the component panel, selected or not: a component at panel position 2 gets
		/// ChildIndex 2 even when it is the only one selected.
		/// </summary>
		public IList<ControlLocationInfo> GetClientSelectedMappedItems(bool withComponents = true)
		{
			List<ControlLocationInfo> ctls = new List<ControlLocationInfo>(this.ClientSelectedItemsCount);
			foreach (var selected in _itemsSelected.Keys)
			{
				if (!(selected is GridLayer))
					ctls.Add(new ControlLocationInfo(selected) { SchemaMappings = _client.SchemaMap.FindMappings(selected) });
			}

			if (withComponents)
			{
				int childIndex = 0;
				foreach (ComponentItem comp in _client.componentPanel.Items)
				{
					if (comp.IsSelected)
						ctls.Add(new ControlLocationInfo(comp.Element) { ChildIndex = childIndex });

					childIndex++;
				}
			}

			return ctls;
		}

		public int ClientSelectedItemsCount
		{
			get { return _itemsSelected.Count + _client.componentPanel.SelectedItemsCount; }
		}

		/// <summary>
		/// Wires keyboard events on the client and left-button events on its design grid. The
		/// grid's parent also gets press and release handlers, so presses outside the grid can be
		/// rerouted to it. A null client throws ArgumentNullException.
		/// </summary>
		public CanvasDesignerServices(CanvasDesignerControl clientControl)
		{
			if (clientControl == null)
				throw new ArgumentNullException("clientControl");
			_client = clientControl;
			// Clearing FocusVisualStyle stops WPF from drawing its keyboard focus rectangle around
			// the designer control.
			_client.FocusVisualStyle = null;
			_itemsAll = new Dictionary<FrameworkElement, SelectAdorner>();
			_itemsSelected = new Dictionary<FrameworkElement, SelectAdorner>();
			_client.PreviewKeyUp += client_PreviewKeyUp;
			_client.IsGridShownChanged += client_IsGridShownChanged;
			_client.componentPanel.ComponentItemClicked += clientComponentPanel_ComponentItemClicked;

			FrameworkElement net = _client.MouseInteractElement;
			FrameworkElement el = _client.designGrid;

			_client.PreviewKeyDown += client_PreviewKeyDown;
			el.PreviewMouseLeftButtonDown += client_PreviewMouseLeftButtonDown;
			el.PreviewMouseLeftButtonUp += client_PreviewMouseLeftButtonUp;
			el.PreviewMouseMove += client_PreviewMouseMove;
			if (el.Parent != null)
			{
				var parent = el.Parent as FrameworkElement;
				parent.PreviewMouseLeftButtonDown += clientParent_PreviewMouseLeftButtonDown;
				parent.PreviewMouseLeftButtonUp += clientParent_PreviewMouseLeftButtonUp;
			}

			// A single rectangle is reused for every rubber-band selection; DragSelectStart resets
			// its size each time.
			_rectDragSelect = SelectRectangle.Create();
			NamesCache = new UniqueNamesCache("base");
		}

		/// <summary>
		/// Re-attaches a registered element's SelectAdorner if it has come off its adorner layer;
		/// for an element that is not loaded yet, attaching waits for Element_Loaded. Unregistered
		/// elements are ignored.
		/// </summary>
		public void RefreshAdorner(FrameworkElement element)
		{
			SelectAdorner add;
			if (_itemsAll.TryGetValue(element, out add))
			{
				if (element.IsLoaded)
				{
					if (add.Parent == null)
					{
						AddAdornerToLayer(element, add);
					}
				}
				else
					element.Loaded += Element_Loaded;
			}
		}

		/// <summary>
		/// Adds an element to _itemsAll once; null, already registered and GridLayer elements are
		/// ignored. Components get a null adorner. Other controls get a SelectAdorner, attached now
		/// or when loaded, a handler that drops any mouse capture they take, and info text listing
		/// the schema nodes mapped to their name.
		/// </summary>
		public void Register(FrameworkElement element)
		{
			if (element == null) return;

			if (_itemsAll.ContainsKey(element) || element is GridLayer)
				return;

			if (element is IDesignerComponent)
				_itemsAll[element] = null;
			else
			{
				var add = CreateAddSelectAdorner(element);
				element.IsMouseCapturedChanged += element_IsMouseCapturedChanged;

				SetAdornerInfo(add, element);
			}
		}

		public void RegisterPage(NDFormPage page)
		{
			RegisterPanel(_client.GetPageDesignPanel(page));
		}

		/// <summary>
		/// Registers the children of each container before the container itself, then updates the
		/// panel's adorner layer so the new adorners get laid out. Children come from
		/// EnumerateElements() without the true argument that ClientItems passes.
		/// </summary>
		public void RegisterPanel(Panel panel)
		{
			if (panel != null)
			{
				foreach (FrameworkElement fe in panel.Children)
				{
					var container = fe as IDesignControlsContainer;
					if (container != null)
					{
						foreach (FrameworkElement child in container.EnumerateElements())
						{
							Register(child);
						}
					}

					Register(fe);
				}
				AdornerLayer al = AdornerLayer.GetAdornerLayer(panel);
				al.Update();
			}
		}

		/// <summary>
		/// Removes the element, and recursively the elements of a container, from both maps and
		/// detaches their adorners. If the element had focus, the resizing adorner is removed too
		/// and the property grid is cleared. The names-cache entry is removed even for an element
		/// that was never registered.
		/// </summary>
		public void Unregister(FrameworkElement element)
		{
			if (element == null) return;

			if (_itemsAll.ContainsKey(element))
			{
				var container = element as IDesignControlsContainer;
				if (container != null)
				{
					foreach (FrameworkElement child in container.EnumerateElements())
						Unregister(child);
				}

				RemoveAdorner(_itemsAll[element]);
				_itemsSelected.Remove(element);
				_itemsAll.Remove(element);
				if (element == _focusItem)
				{
					RemoveAdorner(_focusAdorner);
					_focusItem = null;
					_focusAdorner = null;
					_client.ShowProperties(null);
				}
			}

			NamesCache.Remove(element);
		}

		/// <summary>
		/// The highlight is cleared first, because the HilightedItem setter looks up the old
		/// adorner in _itemsAll, which is emptied below.
		/// </summary>
		public void UnregisterAll()
		{
			HilightedItem = null;
			_itemsSelected.Clear();
			foreach (var add in _itemsAll)
			{
				if (add.Value != null)
					RemoveAdorner(add.Value);
			}
			_itemsAll.Clear();

			if (_focusAdorner != null)
			{
				RemoveAdorner(_focusAdorner);
				_focusAdorner = null;
			}
			_focusItem = null;
		}

		/// <summary>
		/// Moves focus to newFocus, which may be a canvas control, a ComponentItem or a designer
		/// component; null only clears focus. If newFocus was not already selected, everything else
		/// is deselected first, and keepSelected decides whether the old canvas focus stays
		/// selected. For a canvas control the SelectAdorner is replaced by a resizing adorner.
		/// Properties are shown when focus changed or the number of selected items changed.
		/// </summary>
		internal override void SetFocusItem(FrameworkElement newFocus, bool keepSelected, bool allowShowProperties = true)
		{
			// Returning early when the target already has focus keeps repeated clicks on the
			// focused control from rebuilding its adorner.
			if (newFocus == FocusedItem)
				return;

			var componentItem = newFocus as ComponentItem;

			int previousSelected = _itemsSelected.Count;
			bool wasSelected =
				(((componentItem != null) && componentItem.IsSelected) ||
				((newFocus != null) && _itemsSelected.ContainsKey(newFocus)));

			bool raiseShow = false;
			// The new focus is passed as the exclusion only when properties may be shown;
			// otherwise DeselectAll clears everything.
			if (!wasSelected && (newFocus != null))
			{
				DeselectAll(allowShowProperties ? newFocus : null);
				raiseShow = true;
			}

			if (FocusedItem != null)
			{
				// Older was designtime component
				if ((componentItem = FocusedItem as ComponentItem) != null)
					componentItem.IsFocusedItem = false;
				else
					ClearFocusItem(keepSelected);
			}

			if (newFocus != null)
			{
				raiseShow = true;

				// New is designtime component
				if ((componentItem = newFocus as ComponentItem) != null)
					_client.componentPanel.SetFocusItem(componentItem.Element as IDesignerComponent);
				else
				{
					var component = newFocus as IDesignerComponent;
					if (component != null)
						_client.componentPanel.SetFocusItem(component);
					else
					{
						// Select new item
						SelectAdorner add;
						// The SelectAdorner comes off the layer while the resizing adorner is
						// shown; ClearFocusItem puts it back when focus moves on.
						if (_itemsAll.TryGetValue(newFocus, out add))
						{
							RemoveAdorner(add);
						}

						// A control that is not visible inside a container gets that container's
						// layer holding it activated before the adorner is built.
						if (!newFocus.IsVisible)
						{
							var parentContainer = _client.FindParentContainer(newFocus);
							if (parentContainer != null)
								parentContainer.ActivateLayerWith(newFocus);
						}

						// The layout is brought up to date so the resizing adorner is created from
						// the control's current size and position.
						newFocus.UpdateLayout();

						_focusAdorner = CreateAddResizingAdorner(newFocus);
						// This overwrites the entry CreateAddResizingAdorner just stored with the
						// element's SelectAdorner, which is null if the element was never
						// registered.
						_itemsSelected[newFocus] = add;
						_focusItem = newFocus;
					}
				}
			}
			_client.Activate();
			if (allowShowProperties)
			{
				if (raiseShow || (previousSelected != _itemsSelected.Count))
					_client.ShowProperties(newFocus);
			}
		}

		/// <summary>
		/// Detaches the resizing adorner and re-attaches the SelectAdorner, creating and
		/// registering one if needed. With keepSelected the element stays in _itemsSelected and its
		/// adorner shows as selected; otherwise only the adorner's flag is cleared, and any
		/// existing entry in _itemsSelected is left for the caller to remove, as DeselectAll does.
		/// </summary>
		public void ClearFocusItem(bool keepSelected)
		{
			if (_focusItem != null)
			{
				RemoveAdorner(_focusAdorner);
				var add = CreateAddSelectAdorner(_focusItem);
				if (keepSelected)
					_itemsSelected[_focusItem] = add;
				add.IsSelected = keepSelected;
			}
			_focusAdorner = null;
			_focusItem = null;
		}

		/// <summary>
		/// Adds an element to the selection without changing focus, except that when nothing is
		/// selected and allowFocus is true the element becomes the focused item instead.
		/// ComponentItems and designer components are selected through the component panel;
		/// unregistered canvas elements are ignored.
		/// </summary>
		internal override void Select(FrameworkElement element, bool allowFocus)
		{
			if (element == null)
				return;

			var componentItem = element as ComponentItem;

			if (componentItem != null)
				componentItem.IsSelected = true;
			else
			{
				if (!_itemsSelected.ContainsKey(element))
				{
					var component = element as IDesignerComponent;
					if (component != null)
						_client.componentPanel.SelectItem(component);
					else
					{
						if (_itemsAll.ContainsKey(element))
						{
							// With nothing selected and allowFocus true, Select(a) focuses a; a
							// later Select(b) only marks b as selected. Drag-select passes false,
							// so none of the selected elements gets focus here.
							if ((ClientSelectedItemsCount > 0) || !allowFocus)
							{
								var add = _itemsAll[element];
								add.IsSelected = true;
								_itemsSelected[element] = add;
							}
							else
								SetFocusItem(element, false, true);
						}
					}
				}
			}
		}

		/// <summary>
		/// Deselecting the focused item hands focus to another selected item instead of only
		/// dropping it. Afterwards the properties of the canvas focus item are shown, which is null
		/// when a component has focus.
		/// </summary>
		public void Deselect(FrameworkElement element)
		{
			if (element != null)
			{
				if (element == FocusedItem)
				{
					FocusNextSelectedItem();
				}
				else
				{
					if (_itemsSelected.ContainsKey(element))
					{
						_itemsSelected[element].IsSelected = false;
						_itemsSelected.Remove(element);
					}
					else
					{
						var componentItem = element as ComponentItem;
						if (componentItem != null)
						{
							componentItem.IsSelected = false;
							componentItem.IsFocusedItem = false;
						}
					}
				}
				_client.ShowProperties(_focusItem);
			}
		}

		/// <summary>
		/// Marks every registered canvas control as selected (components, which have null adorners,
		/// are skipped) and then focuses the first key in _itemsSelected if nothing had focus. That
		/// first key follows dictionary order, not position on the canvas.
		/// </summary>
		public void SelectAll()
		{
			foreach (var add in _itemsAll)
			{
				if ((add.Value != null) && !add.Value.IsSelected)
				{
					add.Value.IsSelected = true;
					_itemsSelected[add.Key] = add.Value;
				}
			}
			if (_focusItem == null)
			{
				foreach (var add in _itemsSelected.Keys)
				{
					SetFocusItem(add, false, true);
					break;
				}
			}
		}

		/// <summary>
		/// Clears the canvas selection and the component-panel selection except excludeElement. The
		/// excluded canvas element keeps its selected flag and goes back into _itemsSelected if
		/// registered; an excluded ComponentItem becomes the panel's focused and selected item.
		/// With no exclusion and something previously selected, the client is activated.
		/// </summary>
		internal override void DeselectAll(FrameworkElement excludeElement)
		{
			var excludeComponent = excludeElement as ComponentItem;

			if (_itemsSelected.Count > 0)
			{
				foreach (var s in _itemsSelected)
				{
					if ((s.Key != excludeElement) && (s.Value != null))
						s.Value.IsSelected = false;
				}
				// The focused control gets its plain adorner back before the map is cleared, so no
				// resizing adorner is left attached.
				ClearFocusItem(false);
				_itemsSelected.Clear();

				if (excludeComponent == null)
				{
					if (excludeElement != null)
					{
						if (_itemsAll.ContainsKey(excludeElement))
							_itemsSelected[excludeElement] = _itemsAll[excludeElement];
					}
					else
						_client.Activate();
				}
			}
			_client.componentPanel.SelectAll(false);

			_client.componentPanel.FocusedItem = excludeComponent;
			if (excludeComponent != null)
				excludeComponent.IsSelected = true;
		}

		/// <summary>
		/// Grows or shrinks every selected element from its rendered size and writes the result
		/// into Width and Height, so auto-sized elements become fixed-size. A 100-wide element with
		/// offsetX -5 becomes 95, unless its MinWidth is larger.
		/// </summary>
		public void ResizeSelected(double offsetX, double offsetY)
		{
			if ((offsetX != 0) || (offsetY != 0))
			{
				_client.BeginPropsUpdate();
				foreach (var selected in _itemsSelected)
				{
					var el = selected.Key;
					if (el != null)
					{
						double w = el.RenderSize.Width + offsetX;
						double h = el.RenderSize.Height + offsetY;

						el.Width = CalculateRealSize(w, offsetX, el.MaxWidth, el.MinWidth);
						el.Height = CalculateRealSize(h, offsetY, el.MaxHeight, el.MinHeight);
					}
				}
				_client.EndPropsUpdate();
				_client.ShowProperties(_focusItem);
			}
		}

		/// <summary>
		/// Clamps only in the direction of change: growing (lastOffset above 0) is capped at
		/// maxSize, while shrinking or no change is held at minSize unless minSize is NaN. With
		/// defaultSize 95, minSize 100 and lastOffset -5 the result is 100; with defaultSize 120,
		/// maxSize 110 and lastOffset 5 it is 110.
		/// </summary>
		private double CalculateRealSize(double defaultSize, double lastOffset, double maxSize, double minSize)
		{
			if (lastOffset > 0)
			{
				if (defaultSize > maxSize)
					return maxSize;
			}
			else
			{
				if (!double.IsNaN(minSize))
				{
					if (defaultSize < minSize)
						return minSize;
				}
			}
			return defaultSize;
		}

		/// <summary>
		/// Shifts each selected element by the offset and, when its parent container differs from
		/// newContainer, moves it between the design panel and a container's active layer and
		/// reports the change to the outline. A container being dropped into another container is
		/// skipped completely and is not moved at all.
		/// </summary>
		internal void MoveSelected(double offsetX, double offsetY, IDesignControlsContainer newContainer)
		{
			if ((offsetX != 0) || (offsetY != 0))
			{
				if (_itemsSelected.Count > 0)
				{
					Panel designPanel = _client.CurrentDesignPanel;
					Panel newParent = (newContainer != null) ? newContainer.GetActiveDesignerLayer() : null;
					Point pt;
					double left, top;

					_client.BeginPropsUpdate();
					foreach (var selected in _itemsSelected)
					{
						// An unset Canvas position reads as NaN and is treated as 0, so an element
						// with no Left and offsetX 5 lands at 5.
						left = Canvas.GetLeft(selected.Key);
						top = Canvas.GetTop(selected.Key);
						pt = new Point(((double.IsNaN(left)) ? 0 : left) + offsetX,
							((double.IsNaN(top)) ? 0 : top) + offsetY);

						var container = _client.FindParentContainer(selected.Key);
						if (container != newContainer)
						{
							// Skip container without focus && container
							if ((newContainer != null) && (selected.Key is IDesignControlsContainer))
								continue;

							int oldIndex = -1;
							int newIndex = -1;
							var parent = selected.Key.Parent as Panel;

							if (container != null)
							{
								oldIndex = container.RemoveControl(selected.Key);
								// The position is relative to the old container's layer, so it is
								// first converted to design-panel coordinates and later, for a new
								// container, into that container's layer.
								pt = parent.TranslatePoint(pt, designPanel);
							}
							else
							{
								oldIndex = designPanel.Children.IndexOf(selected.Key);
								designPanel.Children.RemoveAt(oldIndex);
							}

							RemoveAdorner(selected.Value);

							if (newContainer != null)
							{
								newIndex = newContainer.AddControl(selected.Key, -1);
								pt = designPanel.TranslatePoint(pt, newParent);
							}
							else
								newIndex = designPanel.Children.Add(selected.Key);

							_client.ReportOutline(parent, oldIndex, newParent ?? designPanel, newIndex);
						}

						// The new position is written even when the parent did not change, which
						// makes this the plain move path too.
						Canvas.SetLeft(selected.Key, pt.X);
						Canvas.SetTop(selected.Key, pt.Y);
					}
					_client.EndPropsUpdate();
				}
			}
		}

		/// <summary>
		/// Restores moved elements for undo: applies the offset to each listed element and, when
		/// its container differs from the one owning info.Parent, puts it back under info.Parent at
		/// info.ChildIndex. Containers heading into a container are skipped, as in MoveSelected.
		/// </summary>
		internal void MoveReverse(IList<ControlLocationInfo> elements, double offsetX, double offsetY)
		{
			if ((offsetX != 0) || (offsetY != 0))
			{
				Panel designPanel = _client.CurrentDesignPanel;
				Point pt;
				double left, top;
				_client.BeginPropsUpdate();

				foreach (ControlLocationInfo info in elements)
				{
					left = Canvas.GetLeft(info.Element);
					top = Canvas.GetTop(info.Element);
					pt = new Point(((double.IsNaN(left)) ? 0 : left) + offsetX,
						((double.IsNaN(top)) ? 0 : top) + offsetY);

					var oldContainer = _client.FindParentContainer(info.Element);
					// The target container is found from the recorded parent, not from the
					// element's current position.
					var newContainer = _client.FindParentContainer(info.Parent);

					if (oldContainer != newContainer)
					{
						// Skip container without focus && container
						if ((newContainer != null) && (info.Element is IDesignControlsContainer))
							continue;

						int oldIndex = -1;
						var parent = info.Element.Parent as Panel;

						if (oldContainer != null)
						{
							oldIndex = oldContainer.RemoveControl(info.Element);
							pt = parent.TranslatePoint(pt, designPanel);
						}
						else
						{
							oldIndex = designPanel.Children.IndexOf(info.Element);
							designPanel.Children.RemoveAt(oldIndex);
						}

						if (newContainer != null)
						{
							newContainer.AddControl(info.Element, info.ChildIndex);
							pt = designPanel.TranslatePoint(pt, info.Parent);
						}
						else
						{
							// A negative ChildIndex while returning to the design panel means
							// append; the index the element lands at is written back into info and
							// passed on to ReportOutline.
							if (info.ChildIndex < 0)
								info.ChildIndex = designPanel.Children.Add(info.Element);
							else
								designPanel.Children.Insert(info.ChildIndex, info.Element);
						}

						_client.ReportOutline(parent, oldIndex, info.Parent, info.ChildIndex);
					}

					Canvas.SetLeft(info.Element, pt.X);
					Canvas.SetTop(info.Element, pt.Y);
				}
				_client.EndPropsUpdate();
			}
		}

		/// <summary>
		/// Lines up all selected elements with an edge or centre line of the focused element;
		/// elements whose Parent differs from the focused one's are left alone. With the focus at
		/// Left 20 and width 100, Right mode uses 120 and Center mode uses 70. Nothing happens
		/// without a canvas focus.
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
					case AlignMode.Left: CoreAlignLeft(_itemsSelected.Keys, left); break;
					case AlignMode.Top: CoreAlignTop(_itemsSelected.Keys, top); break;
					case AlignMode.Right: CoreAlignRight(_itemsSelected.Keys, left + width); break;
					case AlignMode.Bottom: CoreAlignBottom(_itemsSelected.Keys, top + height); break;
					case AlignMode.Center: CoreAlignCenter(_itemsSelected.Keys, left + (width / 2)); break;
					case AlignMode.Middle: CoreAlignMiddle(_itemsSelected.Keys, top + (height / 2)); break;
				}
				_client.EndPropsUpdate();
				_client.ShowProperties(this.FocusedItem);
			}
		}

		/// <summary>
		/// Reads the size from _focusItem, so a canvas control must have focus; its rendered width
		/// or height is written as an explicit Width or Height on every selected element, the
		/// focused one included.
		/// </summary>
		public void SizeSelected(SizeMode sizeMode)
		{
			_client.BeginPropsUpdate();
			switch (sizeMode)
			{
				case SizeMode.Horizontal: CoreSizeHorz(_itemsSelected.Keys, _focusItem.RenderSize.Width); break;
				case SizeMode.Vertical: CoreSizeVert(_itemsSelected.Keys, _focusItem.RenderSize.Height); break;
				case SizeMode.Both: CoreSizeBoth(_itemsSelected.Keys, _focusItem.RenderSize); break;
			}
			_client.EndPropsUpdate();
			_client.ShowProperties(this.FocusedItem);
		}

		/// <summary>
		/// Spaces the selected elements of each parent in a row or column, with the configured gap
		/// between them, while the focused element keeps its position.
		/// </summary>
		public void SnapSelected(SnapMode mode, int snapByPixels = 0)
		{
			_client.BeginPropsUpdate();
			switch (mode)
			{
				case SnapMode.Horizontal: CoreSnapHorz(_itemsSelected.Keys, _focusItem, snapByPixels); break;
				case SnapMode.Vertical: CoreSnapVert(_itemsSelected.Keys, _focusItem, snapByPixels); break;
			}
			_client.EndPropsUpdate();
		}

		/// <summary>
		/// Moving an element to the end of its parent's Children draws it above its siblings;
		/// elements without a Panel parent are looked up in the current design panel.
		/// </summary>
		public void BringFrontSelected()
		{
			foreach (var alt in _itemsSelected)
			{
				Panel parent = alt.Key.Parent as Panel;
				if (parent == null)
					parent = _client.CurrentDesignPanel;
				int oldIndex = parent.Children.IndexOf(alt.Key);
				int newIndex = parent.Children.Count - 1;
				parent.Children.RemoveAt(oldIndex);
				parent.Children.Add(alt.Key);
				_client.ReportOutline(parent, oldIndex, parent, newIndex);
			}
		}

		/// <summary>
		/// Moves each selected element to the start of its parent's Children, but after a GridLayer
		/// at index 0 so the grid stays behind every control.
		/// </summary>
		public void SendBackSelected()
		{
			foreach (var alt in _itemsSelected)
			{
				Panel parent = alt.Key.Parent as Panel;
				if (parent == null)
					parent = _client.CurrentDesignPanel;
				int oldIndex = parent.Children.IndexOf(alt.Key);
				int newIndex = 0;
				parent.Children.RemoveAt(oldIndex);
				if ((parent.Children.Count > 0) && (parent.Children[0] is GridLayer))
					newIndex = 1;
				parent.Children.Insert(newIndex, alt.Key);
				_client.ReportOutline(parent, oldIndex, null, 0);
			}
		}

		/// <summary>
		/// Cycles focus through the non-collapsed ClientItems in their order, one step forward or
		/// back from focusItem and wrapping at both ends; with no focus it starts at the first
		/// item. With 3 items, next from index 2 goes to 0 and previous from 0 goes to 2. An item
		/// that is not in the list has IndexOf -1, so next gives 0 and previous gives -2, which
		/// wraps to the last item.
		/// </summary>
		public void FocusNextControl(bool next, FrameworkElement focusItem)
		{
			var items = this.ClientItems.Where(e => e.Visibility != Visibility.Collapsed).ToList();
			if (items.Count > 0)
			{
				int index = 0;
				if (FocusedItem == null)
					focusItem = null;
				if (focusItem != null)
				{
					index = items.IndexOf(focusItem) + (next ? 1 : -1);
					if (index < 0)
						index = items.Count - 1;
					else if (index >= items.Count)
						index = 0;
				}

				var item = items[index];
				DeselectAll(null);

				var componentItem = item as ComponentItem;
				if (componentItem != null)
					_client.componentPanel.FocusedItem = componentItem;
				else
					SetFocusItem(item, false, true);

			}
		}

		/// <summary>
		/// Switches every selected adorner and the focus adorner into or out of drag-copy display
		/// and resets their drag offsets to zero.
		/// </summary>
		public void SetDragMode(bool dragMode)
		{
			foreach (var item in _itemsSelected.Values)
			{
				item.IsCopyMode = dragMode;
				item.SetOffset(0, 0);
			}

			if (_focusAdorner != null)
			{
				_focusAdorner.IsCopyMode = dragMode;
				_focusAdorner.SetOffset(0, 0);
			}
		}

		/// <summary>
		/// Positions go through Round, so they follow the designer's coordinate rounding option.
		/// </summary>
		public void PlaceControl(FrameworkElement control, double x, double y)
		{
			Canvas.SetLeft(control, Round(x));
			Canvas.SetTop(control, Round(y));
		}

		/// <summary>
		/// Each CoreAlign method writes the Canvas position on the element and on its adorner from
		/// _itemsAll, so the adorner is positioned together with the element; only elements sharing
		/// the focused element's Parent are touched.
		/// </summary>
		void CoreAlignLeft(ICollection<FrameworkElement> elements, double coord)
		{
			foreach (var item in elements)
			{
				if (item.Parent == _focusItem.Parent)
				{
					Canvas.SetLeft(item, coord);
					Canvas.SetLeft(_itemsAll[item], coord);
				}
			}
		}

		void CoreAlignTop(ICollection<FrameworkElement> elements, double coord)
		{
			foreach (var item in elements)
			{
				if (item.Parent == _focusItem.Parent)
				{
					Canvas.SetTop(item, coord);
					Canvas.SetTop(_itemsAll[item], coord);
				}
			}
		}

		void CoreAlignRight(ICollection<FrameworkElement> elements, double coord)
		{
			foreach (var item in elements)
			{
				if (item.Parent == _focusItem.Parent)
				{
					// Right alignment puts each element's right edge on coord: with coord 120 and
					// width 30, Left becomes 90.
					double left = coord - item.RenderSize.Width;
					Canvas.SetLeft(item, left);
					Canvas.SetLeft(_itemsAll[item], left);
				}
			}
		}

		void CoreAlignBottom(ICollection<FrameworkElement> elements, double coord)
		{
			foreach (var item in elements)
			{
				if (item.Parent == _focusItem.Parent)
				{
					double top = coord - item.RenderSize.Height;
					Canvas.SetTop(item, top);
					Canvas.SetTop(_itemsAll[item], top);
				}
			}
		}

		void CoreAlignCenter(ICollection<FrameworkElement> elements, double coord)
		{
			foreach (var item in elements)
			{
				if (item.Parent == _focusItem.Parent)
				{
					// Centre alignment puts each element's middle on coord: with coord 70 and
					// width 40, Left becomes 50.
					double left = coord - (item.RenderSize.Width / 2);
					Canvas.SetLeft(item, left);
					Canvas.SetLeft(_itemsAll[item], left);
				}
			}
		}

		void CoreAlignMiddle(ICollection<FrameworkElement> elements, double coord)
		{
			foreach (var item in elements)
			{
				if (item.Parent == _focusItem.Parent)
				{
					double top = coord - (item.RenderSize.Height / 2);
					Canvas.SetTop(item, top);
					Canvas.SetTop(_itemsAll[item], top);
				}
			}
		}

		/// <summary>
		/// Explicit sizes are written, so the elements stop sizing themselves to their content.
		/// </summary>
		void CoreSizeHorz(ICollection<FrameworkElement> elements, double width)
		{
			foreach (var item in elements)
			{
				item.Width = width;
			}
		}

		void CoreSizeVert(ICollection<FrameworkElement> elements, double height)
		{
			foreach (var item in elements)
			{
				item.Height = height;
			}
		}

		void CoreSizeBoth(ICollection<FrameworkElement> elements, Size size)
		{
			foreach (var item in elements)
			{
				item.Width = size.Width;
				item.Height = size.Height;
			}
		}

		/// <summary>
		/// Groups the elements by parent, orders each group by Canvas.Left and keeps the anchor
		/// fixed: elements before it are placed backwards by their own widths, and elements after
		/// it forwards by the width of the element before them, each with snapSpacePoints between.
		/// With the anchor at 100 and width 50, a gap of 5 and a next element 30 wide, the next two
		/// go to 155 and 190; an element before it that is 40 wide goes to 55.
		/// </summary>
		void CoreSnapHorz(IEnumerable<FrameworkElement> elements, FrameworkElement snapTo, int snapByPixels)
		{
			List<FrameworkElement> parentElements;
			Dictionary<DependencyObject, List<FrameworkElement>> elementsByParent = new Dictionary<DependencyObject, List<FrameworkElement>>();
			foreach (var element in elements)
			{
				if (element.Parent != null)
				{
					if (!elementsByParent.TryGetValue(element.Parent, out parentElements))
					{
						parentElements = new List<FrameworkElement>();
						elementsByParent[element.Parent] = parentElements;
					}
					parentElements.Add(element);
				}
			}

			double snapSpacePoints = GetOptionSnapSpacePoints();
			foreach (var pair in elementsByParent)
			{
				List<FrameworkElement> orderedElements = pair.Value.OrderBy(e => Canvas.GetLeft(e)).ToList();
				if (orderedElements.Count > 1)
				{
					int indexSnap = orderedElements.IndexOf(snapTo);
					FrameworkElement alt;
					// When snapTo is not in the group, its leftmost element is the anchor; with
					// indexSnap -1 the backward loop does not run and the forward loop starts
					// after index 0.
					FrameworkElement elementAtSnap = indexSnap == -1 ? orderedElements[0] : snapTo;

					// Pre-Calculate after-snap coords
					double leftPre = Canvas.GetLeft(elementAtSnap);
					double leftPost = leftPre;

					for (int n = indexSnap - 1; n >= 0; n--)
					{
						alt = orderedElements[n];
						leftPre -= (GetElementWidth(alt) + snapSpacePoints);
						Canvas.SetLeft(alt, leftPre);
						Canvas.SetLeft(_itemsAll[alt], leftPre);
					}

					FrameworkElement altAfter = elementAtSnap;
					if (indexSnap == -1)
						indexSnap = 0;
					for (int n = indexSnap + 1; n < orderedElements.Count; n++)
					{
						alt = orderedElements[n];
						leftPost += (GetElementWidth(altAfter) + snapSpacePoints);
						Canvas.SetLeft(alt, leftPost);
						Canvas.SetLeft(_itemsAll[alt], leftPost);
						altAfter = alt;
					}
				}
			}
		}

		/// <summary>
		/// Vertical counterpart of CoreSnapHorz, using Canvas.Top and element heights in place of
		/// Left and widths.
		/// </summary>
		void CoreSnapVert(IEnumerable<FrameworkElement> elements, FrameworkElement snapTo, int snapByPixels)
		{
			List<FrameworkElement> parentElements;
			Dictionary<DependencyObject, List<FrameworkElement>> elementsByParent = new Dictionary<DependencyObject, List<FrameworkElement>>();
			foreach (var element in elements)
			{
				if (element.Parent != null)
				{
					if (!elementsByParent.TryGetValue(element.Parent, out parentElements))
					{
						parentElements = new List<FrameworkElement>();
						elementsByParent[element.Parent] = parentElements;
					}
					parentElements.Add(element);
				}
			}

			double snapSpacePoints = GetOptionSnapSpacePoints();
			foreach (var pair in elementsByParent)
			{
				List<FrameworkElement> orderedElements = pair.Value.OrderBy(e => Canvas.GetTop(e)).ToList();
				if (orderedElements.Count > 1)
				{
					int indexSnap = orderedElements.IndexOf(snapTo);
					FrameworkElement alt;
					FrameworkElement elementAtSnap = indexSnap == -1 ? orderedElements[0] : snapTo;

					// Pre-Calculate after-snap coords
					double topPre = Canvas.GetTop(elementAtSnap);
					double topPost = topPre;

					for (int n = indexSnap - 1; n >= 0; n--)
					{
						alt = orderedElements[n];
						topPre -= (GetElementHeight(alt) + snapSpacePoints);
						Canvas.SetTop(alt, topPre);
						Canvas.SetTop(_itemsAll[alt], topPre);
					}

					FrameworkElement altAfter = elementAtSnap;
					if (indexSnap == -1)
						indexSnap = 0;
					for (int n = indexSnap + 1; n < orderedElements.Count; n++)
					{
						alt = orderedElements[n];
						topPost += (GetElementHeight(altAfter) + snapSpacePoints);
						Canvas.SetTop(alt, topPost);
						Canvas.SetTop(_itemsAll[alt], topPost);
						altAfter = alt;
					}
				}
			}
		}

		/// <summary>
		/// Gap in points placed between elements by the snap commands, read from the studio
		/// settings with 0 as the default.
		/// </summary>
		double GetOptionSnapSpacePoints()
		{
			return StudioConfig.GetDouble("Calrerix.Forms.Designer.Settings", "SnapSpacePoints", 0).Value;
		}

		/// <summary>
		/// Converts an element's position from oldParent coordinates to newParent coordinates and
		/// writes it back; when pt is omitted, the element's current Canvas position is used.
		/// </summary>
		void TranslateElementLocation(FrameworkElement element, Panel newParent, Panel oldParent, Point? pt = null)
		{
			if (pt == null)
				pt = GetElementLocation(element);

			pt = oldParent.TranslatePoint(pt.Value, newParent);
			Canvas.SetLeft(element, pt.Value.X);
			Canvas.SetTop(element, pt.Value.Y);
		}

		/// <summary>
		/// Only when the element's rectangle no longer overlaps the new parent's does this scale
		/// its position by the size ratio of the new parent to the old parent minus 10. With an old
		/// width of 510 and a new width of 250, rX is 0.5, so X 200 becomes 100.
		/// </summary>
		void ScaleElementLocation(FrameworkElement element, Panel newParent, Panel oldParent)
		{
			Rect rectElement = GetElementRect(element);
			Rect rectOldParent = GetElementRect(oldParent);
			Rect rectNewParent = GetElementRect(newParent);

			if (rectNewParent.IntersectsWith(rectElement) == false)
			{
				double rX = rectNewParent.Width / (rectOldParent.Width - 10);
				double rY = rectNewParent.Height / (rectOldParent.Height - 10);
				Canvas.SetLeft(element, Round(rectElement.X * rX));
				Canvas.SetTop(element, Round(rectElement.Y * rY));
			}
		}

		/// <summary>
		/// Picks a resizing adorner by element type, testing the more specific types first; a
		/// TabControl is also an ItemsControl, so its test must come before the ItemsControl test.
		/// The adorner snaps to the grid when the grid is shown and reports finished resizes.
		/// </summary>
		ResizingAdorner CreateAddResizingAdorner(FrameworkElement element)
		{
			ResizingAdorner decorator;
			if (element is NDDataGrid)
				decorator = new DataGridResizingAdorner(element, _client);
			else if (element is TabControl)
				decorator = new TabControlResizingAdorner(element, _client);
			else if (element is RepeatSection)
				decorator = new RepeatSectionResizingAdorner(element, _client);
			else if (element is ItemsControl)
				decorator = new ItemsControlResizingAdorner(element, _client);
			else if (element is UserControl)
				decorator = new ItemsControlResizingAdorner(element, _client);
			else
				decorator = new ResizingAdorner(element, _client);

			decorator.SnapToGrid = _client.IsGridShown;
			decorator.FinalSizeChanged += focusAdorner_FinalSizeChanged;

			_itemsSelected[element] = decorator;

			// If the element is not loaded yet, FocusElement_Loaded attaches _focusAdorner later,
			// which depends on the caller storing the returned adorner in that field, as
			// SetFocusItem does.
			if (element.IsLoaded)
			{
				AdornerLayer layer = AdornerLayer.GetAdornerLayer(element);
				if (layer != null)
					layer.Add(decorator);
			}
			else
				element.Loaded += FocusElement_Loaded;
			return decorator;
		}

		/// <summary>
		/// Returns the element's existing SelectAdorner, or creates and registers a new one, and
		/// attaches it to the element's adorner layer if it is not in one. When no layer is found
		/// yet the element is only re-laid out; for an unloaded element, attaching waits for
		/// Element_Loaded.
		/// </summary>
		SelectAdorner CreateAddSelectAdorner(FrameworkElement element)
		{
			SelectAdorner decorator = null;
			if (_itemsAll.ContainsKey(element))
			{
				decorator = _itemsAll[element];
			}
			else
			{
				decorator = new SelectAdorner(element);
				_itemsAll[element] = decorator;
			}

			if (element.IsLoaded)
			{
				if (decorator.Parent == null)
				{
					var layer = AdornerLayer.GetAdornerLayer(element);
					if (layer != null)
						layer.Add(decorator);
					else
					{
						element.InvalidateVisual();
						element.UpdateLayout();
					}

				}
			}
			else
				element.Loaded += Element_Loaded;
			return decorator;
		}

		/// <summary>
		/// One-shot Loaded handler: it unsubscribes itself, then adds the registered adorner to the
		/// client's current adorner layer if it is detached, or redraws it if it is already
		/// attached.
		/// </summary>
		void Element_Loaded(object sender, RoutedEventArgs e)
		{
			var elem = sender as FrameworkElement;
			elem.Loaded -= Element_Loaded;
			var add = _itemsAll[elem];
			if (add.Parent == null)
			{
				var layer = _client.CurrentAdornerLayer;
				if (layer != null)
					layer.Add(add);
			}
			else
			{
				add.InvalidateVisual();
				add.UpdateLayout();
			}
		}

		/// <summary>
		/// One-shot handler that attaches whatever _focusAdorner holds at the moment the element
		/// finishes loading.
		/// </summary>
		void FocusElement_Loaded(object sender, RoutedEventArgs e)
		{
			(sender as FrameworkElement).Loaded -= FocusElement_Loaded;
			AdornerLayer.GetAdornerLayer(sender as FrameworkElement).Add(_focusAdorner);
			_focusAdorner.UpdateLayout();
		}

		/// <summary>
		/// Only adorners that are currently in a layer are removed, so removing an adorner that is
		/// already detached does nothing.
		/// </summary>
		void RemoveAdorner(SelectAdorner decorator)
		{
			var layer = decorator.Parent as AdornerLayer;
			if (layer != null)
				layer.Remove(decorator);
		}

		/// <summary>
		/// Picks the next focus after the focused item is deselected; nextFocus is the first
		/// selected key other than the canvas focus. Without a canvas or component focus, that key
		/// is focused. Otherwise the old focus leaves _itemsSelected and, when more than one item
		/// stays selected, the item following it in ClientSelectedItems is used, falling back to
		/// nextFocus, which may be null and then just clears focus.
		/// </summary>
		void FocusNextSelectedItem()
		{
			FrameworkElement nextFocus = null;
			foreach (var add in _itemsSelected.Keys)
			{
				if (add != _focusItem)
				{
					nextFocus = add;
					break;
				}
			}
			if (FocusedItem == null)
			{
				SetFocusItem(nextFocus, false, true);
			}
			else
			{
				if (_focusItem != null)
					_itemsSelected.Remove(_focusItem);

				if (ClientSelectedItemsCount > 1)
				{
					FrameworkElement focItem = null;
					foreach (FrameworkElement elem in ClientSelectedItems)
					{
						if (focItem != null)
						{
							focItem = elem;
							break;
						}
						if (elem == _focusItem)
							focItem = elem;
					}

					if ((focItem == null) || (focItem == _focusItem))
						focItem = nextFocus;

					SetFocusItem(focItem, false, true);
				}
				else
					SetFocusItem(nextFocus, false, true);
			}
		}

		/// <summary>
		/// The drag or drag-copy cursor is shown only while a drag runs; at any other time the
		/// arrow cursor is restored.
		/// </summary>
		void SetClientCopyCursor(bool dragCopy)
		{
			if (_ms.IsDragging)
			{
				if (dragCopy)
					_client.Cursor = Studio.Core.Designers.Cursors.DragCopy;
				else
					_client.Cursor = Studio.Core.Designers.Cursors.Drag;
			}
			else
				_client.Cursor = System.Windows.Input.Cursors.Arrow;
		}

		void SetAdornerInfo(SelectAdorner decorator, FrameworkElement element)
		{
			SchemaNode[] nodes = _client.SchemaMap.FindNodes(element?.Name);

			SetAdornerInfo(decorator, element, nodes);
		}

		void SetAdornerInfo(SelectAdorner decorator, FrameworkElement element, SchemaNode[] nodes)
		{
			List<string> nodelist = new List<string>(nodes.Length);
			foreach (var n in nodes)
			{
				nodelist.Add((n.NodeType == ESchemaNodeType.Attribute ? "@" : "") + n.NodeName);
			}
			decorator?.SetInfoText(nodelist);
		}

		/// <summary>
		/// Walks ParentElement up to, but not including, the document node and prepends each name,
		/// so an attribute id under a root element order gives "/order/id"; a null node gives an
		/// empty string.
		/// </summary>
		string BuildSchemaNodePath(SchemaNode schemaNode)
		{
			string path = "";
			while (schemaNode != null && schemaNode.NodeType != ESchemaNodeType.Document)
			{
				path = "/" + schemaNode.NodeName + path;
				schemaNode = schemaNode.ParentElement;
			}
			return path;
		}

		/// <summary>
		/// True only for the focused element while its resizing adorner is in the middle of a
		/// resize.
		/// </summary>
		public bool IsElementResizing(FrameworkElement element)
		{
			return (element != null) ? (element == _focusItem) && _focusAdorner.IsResizing : false;
		}

		internal override bool IsElementRegistered(FrameworkElement element, out Adorner adorner)
		{
			SelectAdorner add;
			if (_itemsAll.TryGetValue(element, out add))
			{
				adorner = add;
				return true;
			}
			else
			{
				adorner = null;
				return false;
			}
		}

		/// <summary>
		/// An element counts as selected only if it is in _itemsSelected and the adorner stored for
		/// it reports IsSelected.
		/// </summary>
		internal override bool IsElementSelected(FrameworkElement element)
		{
			return _itemsSelected.ContainsKey(element) && _itemsSelected[element].IsSelected;
		}

		/// <summary>
		/// Returns the raw attached Canvas position, which is NaN for unset values, unlike
		/// GetElementRect.
		/// </summary>
		public static Point GetElementLocation(FrameworkElement element)
		{
			var point = new Point(Canvas.GetLeft(element), Canvas.GetTop(element));
			return point;
		}

		/// <summary>
		/// Unset Left or Top becomes 0, and an auto (NaN) Width or Height falls back to the
		/// rendered size: with Left unset and ActualWidth 80, the rectangle starts at X 0 and is 80
		/// wide.
		/// </summary>
		public static Rect GetElementRect(FrameworkElement element)
		{
			double left = Canvas.GetLeft(element);
			double top = Canvas.GetTop(element);
			if (double.IsNaN(left))
				left = 0;
			if (double.IsNaN(top))
				top = 0;

			double width = element.Width;
			double height = element.Height;
			if (double.IsNaN(width))
				width = element.ActualWidth;
			if (double.IsNaN(height))
				height = element.ActualHeight;
			var rect = new Rect(left, top, width, height);
			return rect;
		}

		/// <summary>
		/// Gives the element's rectangle in design-panel coordinates by adding the Canvas position
		/// of its parent container. It returns Rect.Empty when that container does not list the
		/// element, and Rect.Empty never intersects another rectangle, so drag-select passes over
		/// such elements.
		/// </summary>
		public Rect GetElementRectAbsolute(FrameworkElement element)
		{
			var pt = new Point(Canvas.GetLeft(element), Canvas.GetTop(element));
			if (double.IsNaN(pt.X)) pt.X = 0;
			if (double.IsNaN(pt.Y)) pt.Y = 0;

			var page = VisualTreeWalker.FindParent<NDFormPage>(element);
			var container = _client.FindParentContainer<IDesignControlsContainer>(element, page);

			if (container != null)
			{
				var maskPt = GetElementLocation(container as FrameworkElement);
				pt = new Point(maskPt.X + pt.X, maskPt.Y + pt.Y);

				if (container.EnumerateElements(true).Contains(element) == false)
				{
					// control is not in this container
					return Rect.Empty;
				}
			}

			Size size = new Size(GetElementWidth(element), GetElementHeight(element));
			var rect = new Rect(pt, size);
			return rect;
		}

		public static double GetElementWidth(FrameworkElement element)
		{
			if (double.IsNaN(element.Width))
				return element.ActualWidth;
			else
				return element.Width;
		}

		public static double GetElementHeight(FrameworkElement element)
		{
			if (double.IsNaN(element.Height))
				return element.ActualHeight;
			else
				return element.Height;
		}

		/// <summary>
		/// Collapsed elements never hit; ptTest must be in the parent's coordinates because the
		/// rectangle comes from the element's Canvas position.
		/// </summary>
		public static bool HitTest(FrameworkElement element, Point ptTest)
		{
			if (element.Visibility == Visibility.Collapsed)
				return false;
			else
			{
				Rect rect = GetElementRect(element);
				return rect.Contains(ptTest);
			}
		}

		/// <summary>
		/// Rounds only when the designer option is on, to the configured number of decimals; with 2
		/// decimals, 10.256 becomes 10.26.
		/// </summary>
		public static double Round(double number)
		{
			if (FormsDesignerOptions.UseCoordinatesRounding)
				return Math.Round(number, FormsDesignerOptions.ControlsCoordsDecimals);
			else
				return number;
		}

		void client_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			double offsetX = 0;
			double offsetY = 0;
			var modifiers = e.KeyboardDevice.Modifiers;
			// While Alt is held WPF reports Key.System and puts the real key in SystemKey, so
			// Alt+Arrow is recognised as an arrow key.
			Key key = (e.Key == Key.System) ? e.SystemKey : e.Key;

			// During a drag, Ctrl only switches the cursor to copy; the copy itself is decided by
			// the Ctrl state in DragFinish at release.
			if (_ms.IsDragging)
			{
				if ((key == Key.LeftCtrl) || (key == Key.RightCtrl))
				{
					SetClientCopyCursor(true);
					return;
				}
			}

			switch (key)
			{
				// Escape cancels the innermost running operation in order: a drag, then a rubber
				// band, then a resize; only with none of these running does it deselect everything
				// and show the page properties.
				case Key.Escape:
					if (_ms.IsDragging)
						DragFinish(true, null);
					else if (_ms.IsSelecting)
						DragSelectFinish(true);
					else if ((_focusAdorner != null) && (_focusAdorner.IsResizing))
						_focusAdorner.CancelResize();
					else
					{
						DeselectAll(null);
						_client.ShowCurrentPageProperties();
					}
					e.Handled = true;
					break;

				// Arrow keys only set a one-unit offset here; moving or resizing follows the
				// switch, depending on the modifiers.
				case Key.Left: offsetX = -1; break;
				case Key.Right: offsetX = +1; break;
				case Key.Up: offsetY = -1; break;
				case Key.Down: offsetY = +1; break;

				case Key.Tab:
					// Ctrl+Tab is left unhandled; Shift alone moves backwards, and any other
					// modifier set moves forwards.
					if (!modifiers.HasFlag(ModifierKeys.Control))
					{
						FocusNextControl(modifiers != ModifierKeys.Shift, FocusedItem);
						e.Handled = true;
					}
					break;

				case Key.F4:
					if (modifiers == ModifierKeys.None) // Edit text
					{
						EditSelectedControlsText();
						e.Handled = true;
					}
					break;

				case Key.F2:
					if (modifiers == ModifierKeys.None)
					{
						_client.StudioSandbox.FocusPropertyGrid(true);
						e.Handled = true;
					}
					break;

				case Key.Return:
					if (modifiers == ModifierKeys.Alt)
					{
						_client.StudioSandbox.FocusPropertyGrid(false);
						e.Handled = true;
					}
					break;
				case Key.B:

					if (modifiers == ModifierKeys.Control)
					{
						SetSelectedControlsProperty("FontWeight", typeof(FontWeight), FontWeights.Bold, FontWeights.Normal);
						e.Handled = true;
					}
					break;

				case Key.I:

					if (modifiers == ModifierKeys.Control)
					{
						SetSelectedControlsProperty("FontStyle", typeof(FontStyle), FontStyles.Italic, FontStyles.Normal);
						e.Handled = true;
					}
					break;

				case Key.U:

					if (modifiers == ModifierKeys.Control)
					{
						SetSelectedControlsProperty("TextDecorations", typeof(TextDecorationCollection), TextDecorations.Underline, null);
						e.Handled = true;
					}
					break;
			}

			// Shift+Alt resizes by 10 and Shift alone by 1, applying the resize here before
			// registering it for undo; Shift+Ctrl does nothing. Plain or Alt arrows hand the
			// offset to RegisterUndoMoveControls with no container and do not move anything
			// themselves.
			if ((offsetX != 0) || (offsetY != 0))
			{
				bool alt = modifiers.HasFlag(ModifierKeys.Alt);
				bool shift = modifiers.HasFlag(ModifierKeys.Shift);
				bool control = modifiers.HasFlag(ModifierKeys.Control);
				
				if (shift)
				{
					if (alt)
					{
						ResizeSelected(offsetX * ResizeAltMultiplier, offsetY * ResizeAltMultiplier); // <Shift>+<Alt>+<Arrow>
						_client.RegisterUndoResizeControls(offsetX * ResizeAltMultiplier, offsetY * ResizeAltMultiplier);
					}
					else if (control) // <Shift>+<Ctrl>+<Arrow>
					{
						// Do nothing, reserved
					}
					else // <Shift>+<Arrow>
					{
						ResizeSelected(offsetX, offsetY);
						_client.RegisterUndoResizeControls(offsetX, offsetY);
					}
				}
				else // <Arrow>
				{
					if (alt)
					{
						offsetX *= ResizeAltMultiplier;
						offsetY *= ResizeAltMultiplier;
					}

					_client.RegisterUndoMoveControls(offsetX, offsetY, null);
				}
				
				
				// The key is marked handled even for the reserved Shift+Ctrl combination, so WPF
				// does not also use the arrow for its own focus navigation.
				e.Handled = true;
			}
		}

		/// <summary>
		/// Releasing Ctrl in the middle of a drag switches the cursor back from copy to move.
		/// </summary>
		void client_PreviewKeyUp(object sender, KeyEventArgs e)
		{
			if (_ms.IsDragging)
			{
				if ((e.Key == Key.LeftCtrl) || (e.Key == Key.RightCtrl))
				{
					SetClientCopyCursor(false);
				}
			}
		}

		/// <summary>
		/// A click on empty panel space clears the selection. With Ctrl or Shift, clicking the
		/// focused item hands focus on, a selected item gets focus when nothing has it, and any
		/// other item has its selection toggled. A plain click focuses the item, keeping the
		/// earlier selection only if the item was already selected.
		/// </summary>
		void clientComponentPanel_ComponentItemClicked(object sender, ComponentClickedEventArgs e)
		{
			if (e.Item == null)
				DeselectAll(null);
			else
			{
				if (e.Control || e.Shift)
				{
					if (e.Item.IsFocusedItem)
						FocusNextSelectedItem();
					else
					{
						if ((e.Item.IsSelected) && (FocusedItem == null))
							_client.componentPanel.FocusedItem = e.Item;
						else
						{
							e.Item.IsSelected = !e.Item.IsSelected;
							_client.ShowProperties(FocusedItem);
						}
					}
				}
				else
					SetFocusItem(e.Item, e.Item.IsSelected, true);
			}
		}

		/// <summary>
		/// Handles left presses on the design grid. Presses on adorner thumbs are left to the
		/// thumb. Otherwise the topmost control under the pointer handles the press, unless Alt is
		/// held or no control is there, in which case the press point is stored as the start of a
		/// possible rubber band. IsDown lets the move handler start a drag or rubber band.
		/// </summary>
		void client_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			_client.Activate();

			if (_ms.IsDoubleClick(e.Source))
			{
				// The second press of a double click is swallowed and IsDown is not set, so it
				// starts nothing.
				e.Handled = true;
			}
			else if (IsAdornerThumbClick(e))
			{
				// Clicked on inside thumb
			}
			else
			{
				bool forceReceive = System.Windows.Input.Keyboard.Modifiers == ModifierKeys.Alt;
				Point pt = e.GetPosition(_client.CurrentDesignPanel);
				var fe = GetTopmostChildAtPosition(pt);
				if ((fe != null) && !forceReceive)
				{
					if (!_ms.IsSelecting)
						element_PreviewMouseLeftButtonDown(fe, e);
				}
				else
				{
					_ms.ClickItem = null;
					_ms.DragStart = pt;
				}

				_ms.IsDown = true;
			}
		}

		/// <summary>
		/// A release ends a running drag or rubber band; a plain click on empty space (no
		/// ClickItem) deselects everything and shows the page properties. IsDown is reset in every
		/// case, including thumb releases.
		/// </summary>
		void client_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (IsAdornerThumbClick(e) == false)
			{
				if (_ms.IsDragging)
				{
					DragFinish(false, e.GetPosition(_client.CurrentDesignPanel));
					e.Handled = true;
				}
				else if (_ms.IsSelecting)
				{
					DragSelectFinish(false);
					e.Handled = true;
				}
				else if (_ms.ClickItem == null)
				{
					DeselectAll(null);
					_client.ShowCurrentPageProperties();
				}
			}
			_ms.IsDown = false;
		}

		/// <summary>
		/// Once the pointer has moved past the system minimum drag distance from DragStart, a press
		/// on a control starts a drag of the selection and a press on empty space starts a rubber
		/// band. If that distance were 4, a 5-pixel move would start one.
		/// </summary>
		void client_PreviewMouseMove(object sender, MouseEventArgs e)
		{
			if (_ms.IsDown)
			{
				Point pt = e.GetPosition(_client.CurrentDesignPanel);
				if (_ms.IsDragging)
				{
					DragMove(pt);
					e.Handled = true;
				}
				else
				{
					if ((_ms.IsSelecting))
					{
						DragSelectMove(pt);
						e.Handled = true;
					}
					else if ((Math.Abs(pt.X - _ms.DragStart.X) > SystemParameters.MinimumHorizontalDragDistance) ||
							(Math.Abs(pt.Y - _ms.DragStart.Y) > SystemParameters.MinimumVerticalDragDistance))
					{
						// The drag item passed on is the event source, not the stored ClickItem.
						if (_ms.ClickItem != null)
							DragStart(e.Source as FrameworkElement);
						else
							DragSelectStart(_ms.DragStart);
						e.Handled = true;
					}
				}
			}
		}

		/// <summary>
		/// Reroutes presses that land on the grid's parent: a press on the parent itself makes the
		/// grid capture the mouse and raises the same event on the grid, so the grid handlers run;
		/// presses on other elements are raised again on their source. Presses judged to be
		/// scrollbar clicks pass through untouched.
		/// </summary>
		void clientParent_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (!IsScrollbarClick(e))
			{
				var el = _client.designGrid;
				if (e.Source == el.Parent)
				{
					el.CaptureMouse();
					el.RaiseEvent(e);
				}
				else
				{
					var u = e.Source as UIElement;
					if (u != null) u.RaiseEvent(e);
				}
			}
		}

		/// <summary>
		/// Releases the capture taken by the parent press handler when the button comes up.
		/// </summary>
		void clientParent_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			var el = _client.designGrid;
			if (Mouse.Captured == el)
			{
				el.ReleaseMouseCapture();
			}
		}

		/// <summary>
		/// Handles a press on a control. Modifiers are compared exactly, so Ctrl+Shift counts as
		/// neither and acts like a plain click. A plain click focuses the control, keeping the
		/// selection if it was selected; Shift on a selected control deselects it and Ctrl on an
		/// unselected one adds it, while Shift on an unselected control and Ctrl on a selected one
		/// change nothing.
		/// </summary>
		void element_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			bool isControlDown = System.Windows.Input.Keyboard.Modifiers == ModifierKeys.Control;
			bool isShiftDown = System.Windows.Input.Keyboard.Modifiers == ModifierKeys.Shift;
			var control = sender as FrameworkElement;

			if (!IsAdornerThumbClick(e))
			{
				if (control != null)
				{
					var el = _client.CurrentDesignPanel;

					_ms.IsDown = true;
					_ms.DragStart = e.GetPosition(el);

					var container = control as IDesignControlsContainer;
					if (container != null)
					{
						var layer = container.GetActiveDesignerLayer();
						// For a container, the press point is converted into the container's
						// coordinates; a press on its active layer that hits a registered element
						// makes that inner element the clicked item instead of the container.
						var startOffset = el.TranslatePoint(_ms.DragStart, control);
						if (GetElementRect(layer).Contains(startOffset))
						{
							var hitResult = VisualTreeHelper.HitTest(layer, startOffset);
							if ((hitResult != null) && (hitResult.VisualHit != null) && _itemsAll.Keys.Contains(hitResult.VisualHit))
								control = hitResult.VisualHit as FrameworkElement;
						}
					}

					_ms.ClickItem = control;

					bool isSelected = _itemsSelected.ContainsKey(control);
					if (!isControlDown && !isShiftDown)
					{
						SetFocusItem(control, isSelected, true);
					}
					else
					{
						if (isSelected)
						{
							if (isShiftDown)
							{
								Deselect(control);
								_client.ShowProperties(FocusedItem);
							}
						}
						else if (isControlDown)
						{
							Select(control, true);
							_client.ShowProperties(FocusedItem);
						}
					}
				}
				else
					DeselectAll(null);
			}
		}
		/// <summary>
		/// A single right-click focuses the clicked control, keeping it selected if it already was;
		/// a right-click without a control clears the selection.
		/// </summary>
		void element_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			var control = sender as FrameworkElement;
			if (e.ClickCount == 1)
			{
				if (control != null)
				{
					_ms.ClickItem = control;
					if (_itemsSelected.ContainsKey(control))
					{
						SetFocusItem(control, true, true);
					}
					else
					{
						SetFocusItem(control, false, true);
					}
				}
				else
					DeselectAll(null);
			}
		}

		/// <summary>
		/// Clears the clicked item and marks the event handled only when the release comes from the
		/// control that was pressed.
		/// </summary>
		void element_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			_ms.IsDown = false;
			if (_ms.ClickItem == sender)
			{
				_ms.ClickItem = null;
				e.Handled = true;
			}
		}

		/// <summary>
		/// The design panel captures the mouse so move and release events keep arriving while the
		/// pointer leaves the controls or the panel.
		/// </summary>
		void DragStart(FrameworkElement element)
		{
			_ms.IsDragging = true;
			_ms.DragItem = element;
			SetDragMode(true);
			_client.CurrentDesignPanel.CaptureMouse();
			SetClientCopyCursor(false);
		}

		/// <summary>
		/// Offsets are measured from DragStart, with X mirrored in right-to-left flow: start X 100
		/// and pointer X 80 give offsetX 20. Every selected adorner gets the raw offset; with the
		/// grid shown, the focus adorner gets an offset snapped from the focused element's Left. A
		/// pressed control that is not selected yet is selected here.
		/// </summary>
		void DragMove(Point pt)
		{
			double offsetY = pt.Y - _ms.DragStart.Y;
			double offsetX = (this._client.CurrentDesignPanel.FlowDirection == FlowDirection.LeftToRight) ? 
				(pt.X - _ms.DragStart.X) : (_ms.DragStart.X - pt.X);
			
			foreach (SelectAdorner add in _itemsSelected.Values)
			{
				add.SetOffset(offsetX, offsetY);
			}
			if (_client.IsGridShown && _focusItem != null)
			{
				offsetX = GridLayer.SnapToGrid(Canvas.GetLeft(_focusItem), offsetX);
				offsetY = GridLayer.SnapToGrid(Canvas.GetTop(_focusItem), offsetY);
			}

			if (!IsElementSelected(_ms.ClickItem))
				this.Select(_ms.ClickItem, true);

			_focusAdorner.SetOffset(offsetX, offsetY);
		}

		/// <summary>
		/// Ends a drag; capture is released and the mouse flags are reset in every case. Ctrl at
		/// release duplicates the selection at the drag offset instead of moving it. Otherwise the
		/// focus adorner's offset, mirrored back for right-to-left flow, goes to
		/// RegisterUndoMoveControls along with the container under the release point. Cancelling
		/// only resets the adorners.
		/// </summary>
		void DragFinish(bool cancel, Point? pt)
		{
			_client.CurrentDesignPanel.ReleaseMouseCapture();
			if (_ms.IsDragging)
			{
				if (!cancel)
				{
					// CopyPasteSelected turns drag mode off itself, so this branch does not call
					// SetDragMode.
					if (System.Windows.Input.Keyboard.Modifiers == ModifierKeys.Control)
						CopyPasteSelected();
					else
					{
						double offsetX = _client.CurrentDesignPanel.FlowDirection == FlowDirection.LeftToRight ? _focusAdorner.LeftOffset : -_focusAdorner.LeftOffset;
						IDesignControlsContainer newContainer = null;
						if (pt != null)
						{
							newContainer = _client.GetTopContainerAtPoint(pt.Value);
						}
						_client.RegisterUndoMoveControls(offsetX, _focusAdorner.TopOffset, newContainer);
						SetDragMode(false);
						_client.ShowProperties(_focusItem);
					}
				}
				else
					SetDragMode(false);
			}
			_ms.DragItem = null;
			_ms.IsDown = false;
			_ms.IsDragging = false;
			SetClientCopyCursor(false);
		}

		/// <summary>
		/// Starts a rubber band from the stored press point with a zero-size rectangle and captures
		/// the mouse on the design panel.
		/// </summary>
		void DragSelectStart(Point pt)
		{
			_ms.DragStart = pt;
			_ms.IsSelecting = true;
			_rectDragSelect.Width = 0;
			_rectDragSelect.Height = 0;
			_client.CurrentDesignPanel.Children.Add(_rectDragSelect);
			_client.CurrentDesignPanel.CaptureMouse();
		}

		/// <summary>
		/// Normalises the rectangle so a drag in any direction gives a positive size: start (50,50)
		/// and pointer (20,80) give x 20, y 50, width 30, height 30.
		/// </summary>
		void DragSelectMove(Point pt)
		{
			double x = Math.Min(pt.X, _ms.DragStart.X);
			double y = Math.Min(pt.Y, _ms.DragStart.Y);
			double w = Math.Abs(pt.X - _ms.DragStart.X);
			double h = Math.Abs(pt.Y - _ms.DragStart.Y);

			Canvas.SetLeft(_rectDragSelect, x);
			Canvas.SetTop(_rectDragSelect, y);
			_rectDragSelect.Width = w;
			_rectDragSelect.Height = h;
		}

		/// <summary>
		/// Ends a rubber band. Only a rectangle larger than 2 units in either direction counts as a
		/// selection; a smaller one acts like a click on empty space and shows the page properties.
		/// Without modifiers the selection is cleared first; Shift removes intersecting elements,
		/// anything else adds them, compared in design-panel coordinates. Keyboard focus returns to
		/// the interaction element even after a cancel.
		/// </summary>
		internal void DragSelectFinish(bool cancel)
		{
			_client.CurrentDesignPanel.ReleaseMouseCapture();
			if (_ms.IsSelecting)
			{
				bool isControlDown = System.Windows.Input.Keyboard.Modifiers == ModifierKeys.Control;
				bool isShiftDown = System.Windows.Input.Keyboard.Modifiers == ModifierKeys.Shift;
				bool wasSelected = !_rectDragSelect.RenderSize.IsEmpty &&
					((_rectDragSelect.RenderSize.Height > 2) || (_rectDragSelect.RenderSize.Width > 2));

				Rect nr;
				// The rectangle's bounds are read before it is taken off the panel.
				var rr = GetElementRect(_rectDragSelect);
				_client.CurrentDesignPanel.Children.Remove(_rectDragSelect);
				if (!cancel)
				{
					if (!isControlDown && !isShiftDown)
						DeselectAll(null);
					if (wasSelected)
					{
						if (isShiftDown)
						{
							// Remove from selection
							foreach (FrameworkElement rect in _itemsAll.Keys)
							{
								nr = GetElementRectAbsolute(rect);
								if (nr.IntersectsWith(rr))
									Deselect(rect);
							}
						}
						else
						{
							// Elements are added with allowFocus false, so none takes focus in the
							// loop; afterwards the first selected key is focused if nothing had
							// focus.
							foreach (FrameworkElement rect in _itemsAll.Keys)
							{
								nr = GetElementRectAbsolute(rect);
								if (nr.IntersectsWith(rr))
									Select(rect, false);
							}
							if (_focusItem == null)
							{
								// NOTE: We cannot focus control from other parent
								foreach (var add in _itemsSelected.Keys)
								{
									SetFocusItem(add, true, true);
									break;
								}
							}
							_client.ShowProperties(_focusItem);
						}
					}
					else
						_client.ShowCurrentPageProperties();
				}
			}
			_ms.IsDown = false;
			_ms.IsSelecting = false;
			_client.MouseInteractElement.Focus();
		}

		void DebugLog(string method, object source)
		{
		}

		/// <summary>
		/// Writes the given elements as XAML strings to the clipboard in three passes: containers,
		/// then other controls that are not inside a copied container, so these are not copied a
		/// second time on their own, each pass in order of position in its parent; then the
		/// component-panel selection, which comes from the panel and not from elements. Only the
		/// second pass includes schema mappings. Each element must have a Panel parent for the
		/// ordering cast.
		/// </summary>
		public void CopyToClipboard(IEnumerable<FrameworkElement> elements)
		{
			if ((elements != null) && (elements.Count() > 0))
			{
				List<string> xmls = new List<string>();
				List<IDesignControlsContainer> copiedContainers = new List<IDesignControlsContainer>();
				var ctrls = elements.Where(c => !(c is IDesignerComponent));
				foreach (FrameworkElement elem in ctrls.OrderBy(c => ((Panel)c.Parent).Children.IndexOf(c)))
				{
					IDesignControlsContainer container = elem as IDesignControlsContainer;
					if (container != null)
					{
						copiedContainers.Add(container);
						xmls.Add(CopyElement(elem, false));
					}
				}

				foreach (FrameworkElement elem in ctrls.OrderBy(c => ((Panel)c.Parent).Children.IndexOf(c)))
				{
					if (!(elem is IDesignControlsContainer))
					{
						var container = PanelWrapper.FindParentContainer(elem);
						if ((container == null) || (copiedContainers.Contains(container) == false))
						{
							xmls.Add(CopyElement(elem, true));
						}
					}
				}

				foreach (ComponentItem comp in _client.componentPanel.SelectedItems)
				{
					xmls.Add(CopyElement(comp.Element, false));
				}

				Clipboard.SetData(CLIPBOARD_ELEMENT_LIST, xmls.ToArray());
			}
		}

		/// <summary>
		/// Same three passes as CopyToClipboard but over the current canvas selection; containers
		/// here also carry schema mappings, and parent containers are found through the client
		/// instead of PanelWrapper.
		/// </summary>
		public void CopySelectedToClipboard()
		{
			if (this.ClientSelectedItemsCount > 0)
			{
				List<string> xmls = new List<string>();
				List<IDesignControlsContainer> copiedContainers = new List<IDesignControlsContainer>();
				foreach (FrameworkElement elem in _itemsSelected.Keys.OrderBy(c => ((Panel)c.Parent).Children.IndexOf(c)))
				{
					IDesignControlsContainer container = elem as IDesignControlsContainer;
					if (container != null)
					{
						copiedContainers.Add(container);
						xmls.Add(CopyElement(elem, true));
					}
				}

				foreach (FrameworkElement elem in _itemsSelected.Keys.OrderBy(c => ((Panel)c.Parent).Children.IndexOf(c)))
				{
					if (!(elem is IDesignControlsContainer))
					{
						var container = _client.FindParentContainer(elem);
						if ((container == null) || (copiedContainers.Contains(container) == false))
						{
							xmls.Add(CopyElement(elem, true));
						}
					}
				}

				foreach (ComponentItem comp in _client.componentPanel.SelectedItems)
				{
					xmls.Add(CopyElement(comp.Element, false));
				}

				Clipboard.SetData(CLIPBOARD_ELEMENT_LIST, xmls.ToArray());
			}
		}

		/// <summary>
		/// Duplicates the selection after a Ctrl-drag: each copy goes to its original position plus
		/// the focus adorner's offset, converted to design-panel coordinates, and into the
		/// container under that point. Containers landing on another container are not duplicated.
		/// The copy of the old focused item takes focus, and undo is registered with the originals
		/// and the last container found.
		/// </summary>
		public void CopyPasteSelected()
		{
			if ((_itemsSelected.Count > 0) && (_focusAdorner != null))
			{
				if ((_focusAdorner.LeftOffset != 0) || (_focusAdorner.TopOffset != 0))
				{
					Point pt;
					Point offset = new Point(_focusAdorner.LeftOffset, _focusAdorner.TopOffset);
					FrameworkElement focusItem = FocusedItem;
					FrameworkElement newFocusItem = null;
					// The selection is copied to an array before DeselectAll empties it.
					var copiedItems = SelectedItems.ToArray();

					SetDragMode(false);
					DeselectAll(null);
					FrameworkElement newElem = null;
					IDesignControlsContainer newContainer = null;

					var designer = _client.CurrentDesignPanel;

					foreach (FrameworkElement oldElem in copiedItems)
					{
						pt = GetElementLocation(oldElem);
						pt.Offset(offset.X, offset.Y);

						if (oldElem.Parent != designer)
							pt = (oldElem.Parent as UIElement).TranslatePoint(pt, designer);

						newContainer = _client.GetTopContainerAtPoint(pt);

						if ((newContainer == null) || !(oldElem is IDesignControlsContainer))
						{
							// Each copy is made by serializing the original without mappings and
							// parsing it back into a new instance; PasteElement gets a zero offset
							// so the copy stays at the point just set.
							newElem = System.Windows.Markup.XamlReader.Parse(CopyElement(oldElem, false)) as FrameworkElement;
							Canvas.SetLeft(newElem, pt.X);
							Canvas.SetTop(newElem, pt.Y);
							newElem = PasteElement(null, newElem, newContainer, new Point(0, 0));

							if (oldElem == focusItem)
								newFocusItem = newElem;
						}
					}
					if (newFocusItem != null)
						SetFocusItem(newFocusItem, true, true);

					_client.RegisterUndoPasteControls(false, copiedItems, focusItem, newContainer);
				}
			}
		}

		/// <summary>
		/// Deletes the given elements. For each one, IsElementAnyParentSelected is evaluated before
		/// anything is removed; elements for which it is true are unregistered but not taken out of
		/// their parent. Components leave the component panel and the names cache, and the client
		/// is activated once the panel is empty. Every element is unmapped from the schema, and
		/// focus can then move on from the earlier focus.
		/// </summary>
		public void Delete(IEnumerable<FrameworkElement> elements, bool allowFocusNext)
		{
			if (elements != null)
			{
				FrameworkElement[] items = elements.ToArray();
				if (items.Length > 0)
				{
					FrameworkElement elem;
					FrameworkElement focus = this.FocusedItem;
					var designer = _client.CurrentDesignPanel;
					bool[] parentsSelected = new bool[items.Length];
					for (int n = 0; n < items.Length; n++)
					{
						elem = items[n];
						parentsSelected[n] = IsElementAnyParentSelected(elem, designer);
					}

					_client.BeginPropsUpdate();

					for (int n = 0; n < items.Length; n++)
					{
						elem = items[n];
						var parent = elem.Parent as Panel;

						var component = elem as IDesignerComponent;
						if (component != null)
						{
							_client.componentPanel.RemoveComponent(component);
							NamesCache.Remove(elem);
							if (_client.componentPanel.ItemsCount == 0)
								_client.Activate();
						}
						else if (_itemsAll.ContainsKey(elem))
						{
							// The outline is told about the removal while the element is still in
							// its parent, so the index reported matches its old position.
							int index = parent.Children.IndexOf(elem);
							_client.ReportOutlineRemove(parent, index);
							Unregister(elem);
							if ((parent != null) && (parentsSelected[n] == false))
								parent.Children.RemoveAt(index);
						}

						_client.SchemaMap.UnmapNodes(elem);
					}

					_client.EndPropsUpdate();

					if (allowFocusNext)
						FocusNextControl(true, focus);
				}
			}
		}

		/// <summary>
		/// Pastes every XAML string from the clipboard, with a zero offset when nothing is
		/// registered yet and PasteElement's default offset otherwise. Afterwards the new selection
		/// is copied back to the clipboard, so a repeated paste duplicates the pasted controls
		/// rather than the originals, and the first pasted control gets focus. Returns null when
		/// the clipboard lacks this format.
		/// </summary>
		internal IList<ControlLocationInfo> Paste(IDesignControlsContainer container)
		{
			if (Clipboard.ContainsData(CLIPBOARD_ELEMENT_LIST))
			{
				string[] controls = Clipboard.GetData(CLIPBOARD_ELEMENT_LIST) as string[];
				var pastedControls = new List<ControlLocationInfo>(controls.Length);
				this.DeselectAll(null);

				Panel designer = _client.CurrentDesignPanel;
				Point? ptOffset = null;
				if (_itemsAll.Count == 0)
				{
					ptOffset = new Point?(new Point(0, 0));
				}
				Panel targetLayer = (container == null) ? designer : container.GetActiveDesignerLayer();
				foreach (string xaml in controls)
				{
					var el = PasteElement(xaml, null, container, ptOffset);
					pastedControls.Add(new ControlLocationInfo(el));
				}

				CopySelectedToClipboard();

				SetFocusItem(pastedControls[0].Element, true, true);

				return pastedControls;
			}
			else
				return null;
		}

		/// <summary>
		/// Serializes a control to XAML. Its context menu is cleared during serialization and put
		/// back afterwards, so the menu is not written. Custom controls are written through the
		/// object from CreateSerializedObject after their editable properties are copied and
		/// ConfigureForSave runs. With includeSchemaMapping, each mapping becomes a MAPPING_ELEM
		/// child of the root carrying its node path.
		/// </summary>
		internal string CopyElement(FrameworkElement element, bool includeSchemaMapping)
		{
			if (element == null)
				throw new ArgumentNullException("element");

			var menu = element.ContextMenu;
			element.ClearValue(FrameworkElement.ContextMenuProperty);
			var source = element;

			var qualifier = element as IDesignCustomControl;
			if (qualifier != null)
			{
				element = qualifier.CreateSerializedObject();
				_client.CopyEditableProperties(qualifier as FrameworkElement, element, true);
				_client.InitDesignControl(element);
				qualifier.ConfigureForSave(element);
			}

			string s = SerializeElementToXaml(element);

			source.ContextMenu = menu;

			if (includeSchemaMapping)
			{
				var mappings = _client.SchemaMap.FindMappings(source);
				if (mappings.Count > 0)
				{
					XmlElement map;
					XmlDocument xml = new XmlDocument();
					xml.LoadXml(s);

					foreach (SchemaMappingInfo info in mappings)
					{
						map = xml.CreateElement(MAPPING_ELEM);
						info.Mapping.ToXml(map);
						map.SetAttribute(MAPPING_ELEM_NODEPATH, BuildSchemaNodePath(info.Node));
						xml.DocumentElement.AppendChild(map);
					}

					s = xml.OuterXml;
				}
			}

			return s;
		}

		/// <summary>
		/// Writes the XAML and then flattens TextDecoration Location attributes into the
		/// TextDecorations attribute; XPath needs a prefix for the default presentation namespace,
		/// hence the "wpf" mapping.
		/// </summary>
		private string SerializeElementToXaml(FrameworkElement element)
		{
			var xaml = XamlSerializer.Write(element);
			XmlDocument xml = new XmlDocument();
			xml.LoadXml(xaml);

			// KNOWN OLD_ISSUE_2: TextDecoration Location, BaselineAlignment, Origin, PenOffsetUnit
			// They are readonly! .NET problem?
			XmlElement el = xml.DocumentElement;
			XmlNamespaceManager nm = new XmlNamespaceManager(xml.NameTable);
			nm.AddNamespace("wpf", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
			_client.XamlFlattenAttributesEx(el, "//wpf:TextDecoration/@Location", "TextDecorations", true, nm);
			return xml.OuterXml;
		}

		/// <summary>
		/// Takes exactly one of a XAML string or an already built element. Mapping children are
		/// removed before parsing, the control may be swapped by TryDeconfigureControl, and a
		/// clashing name is replaced with a new unique one. Components go to the component panel.
		/// Controls are offset, added to the target container or design panel, reported to the
		/// outline, put into design mode, registered and selected. Saved mappings are then applied
		/// only to schema nodes that still have no source.
		/// </summary>
		private FrameworkElement PasteElement(string xamlElement, FrameworkElement element, 
			IDesignControlsContainer targetContainer, Point? ptOffset)
		{
			List<XmlElement> mappingsxml = null;

			if (!string.IsNullOrEmpty(xamlElement))
			{
				if (element != null)
					throw new ArgumentException("Only one of the parameters 'xamlElement' and 'element' can be specified!");

				XmlDocument xml = new XmlDocument();
				mappingsxml = new List<XmlElement>();

				xml.LoadXml(xamlElement);

				foreach (XmlElement map in xml.DocumentElement.SelectNodes(MAPPING_ELEM))
				{
					mappingsxml.Add(map);
					xml.DocumentElement.RemoveChild(map);
				}

				if (mappingsxml.Count > 0)
					xamlElement = xml.OuterXml;
			}

			if (element == null)
				element = System.Windows.Markup.XamlReader.Parse(xamlElement) as FrameworkElement;

			FrameworkElement conf;
			if (_client.TryDeconfigureControl(element, out conf))
				element = conf;

			if (NamesCache.Exists(element.Name))
				_client.SetControlNameSafe(element, NamesCache.New(element.GetType()));
			else
				NamesCache.Add(element.Name);

			var component = element as IDesignerComponent;
			if (component != null)
			{
				_client.componentPanel.AddComponent(element, true);
				component.InitComponent(_client.CurrentDesignPanel, _client);
			}
			else
			{
				// Without an explicit offset a paste shifts by (10,10), so a control copied at
				// 40,40 is pasted at 50,50.
				var offset = ptOffset.HasValue ? new Point(ptOffset.Value.X, ptOffset.Value.Y) : new Point(10, 10);
				Canvas.SetLeft(element, Round(Canvas.GetLeft(element) + offset.X));
				Canvas.SetTop(element, Round(Canvas.GetTop(element) + offset.Y));
				var container = element as IDesignControlsContainer;

				if (container != null)
				{
					container.InitDesign(_client, typeof(Canvas));

					if (targetContainer != null)
					{
						// A pasted container always goes onto the design panel, never into another
						// container, matching the rule in MoveSelected.
						targetContainer = null;
					}

					foreach (FrameworkElement child in container.EnumerateElements().ToArray())
					{
						FrameworkElement conf2 = null;
						if (_client.TryDeconfigureControl(child, out conf2))
						{
							var childParent = child.Parent as Panel;
							// A deconfigured child replaces the original at the same index,
							// keeping the child order.
							int indexChild = childParent.Children.IndexOf(child);
							childParent.Children.RemoveAt(indexChild);
							childParent.Children.Insert(indexChild, conf2);
						}
						else
						{
							conf2 = child;
						}

						if (NamesCache.Exists(conf2.Name))
							_client.SetControlNameSafe(conf2, NamesCache.New(conf2.GetType()));
						else
							NamesCache.Add(conf2.Name);
						this.Register(conf2);
					}
				}
				else if (element is IDesignCustomControl)
				{
					((IDesignCustomControl)element).InitDesign(_client.ndPagesContainer);
				}

				if (targetContainer != null)
				{
					if (ptOffset != null)
						TranslateElementLocation(element, targetContainer.GetActiveDesignerLayer(), _client.CurrentDesignPanel);
					else
						ScaleElementLocation(element, targetContainer.GetActiveDesignerLayer(), _client.CurrentDesignPanel);

					int index = targetContainer.AddControl(element, -1);
					_client.ReportOutlineAdd(targetContainer.GetActiveDesignerLayer(), element, null, index);
				}
				else
				{
					var designPanel = _client.CurrentDesignPanel;
					int index = designPanel.Children.Add(element);
					_client.ReportOutlineAdd(designPanel, element, null, index);
				}

				element.ContextMenu = null;
				DesignerProperties.SetIsInDesignMode(element, true);
				this.Register(element);
				Select(element, false);
			}

			if (mappingsxml != null)
			{
				SchemaNode node;
				SourceMapping map;
				foreach (XmlElement xml in mappingsxml)
				{
					node = _client.SchemaMap.FindNode(xml.GetAttribute(MAPPING_ELEM_NODEPATH));
					// A node that already has a source keeps it, so pasted copies do not take over
					// existing mappings.
					if ((node != null) && (node.HasSource == false))
					{
						map = SourceMapping.FromXML(xml, element);
						node.Source = map;
					}
				}
			}
			return element;
		}

		/// <summary>
		/// Presses on adorner thumbs or on an AdornerDecorator belong to resize handles and are
		/// skipped by the selection logic.
		/// </summary>
		private bool IsAdornerThumbClick(MouseButtonEventArgs e)
		{
			return ((e.Source is AdornerDecorator) || (e.OriginalSource is System.Windows.Controls.Primitives.Thumb));
		}

		/// <summary>
		/// Keeps the focus adorner's grid snapping in step with whether the grid is shown.
		/// </summary>
		void client_IsGridShownChanged(object sender, EventArgs e)
		{
			if (_focusAdorner != null)
				_focusAdorner.SnapToGrid = _client.IsGridShown;
		}

		/// <summary>
		/// After a resize finishes, the properties are refreshed and undo is registered with the
		/// size before the resize.
		/// </summary>
		void focusAdorner_FinalSizeChanged(object sender, FinalSizeEventArgs e)
		{
			_client.ShowProperties(_focusItem);
			_client.RegisterUndoSetControlSize(_focusItem, e.OldSize);
		}

		/// <summary>
		/// Registered controls give up mouse capture as soon as they take it, so mouse input keeps
		/// reaching the designer's own handlers.
		/// </summary>
		void element_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			var control = sender as FrameworkElement;
			if ((control != null) && control.IsMouseCaptured)
				control.ReleaseMouseCapture();
		}

		/// <summary>
		/// Clears the info text on every adorner; null adorners of components are skipped.
		/// </summary>
		public void UnmapAllControls()
		{
			foreach (var decor in _itemsAll.Values)
			{
				decor?.SetInfoText(null);
			}
		}

		/// <summary>
		/// UnmapControl and MapControl both rebuild the adorner text from the schema map's current
		/// state, so the map must already be updated when they are called.
		/// </summary>
		public void UnmapControl(FrameworkElement control)
		{
			if (_itemsAll.ContainsKey(control))
				SetAdornerInfo(_itemsAll[control], control);
		}

		/// <summary>
		/// Elements with no mapped nodes are skipped, so any text they already show is kept.
		/// </summary>
		public void MapAllControls()
		{
			XmlSchemaMap map = _client.SchemaMap;
			SchemaNode[] nodes;

			foreach (var alt in _itemsAll)
			{
				nodes = map.FindNodes(alt.Key.Name);
				if ((nodes != null) && (nodes.Length > 0))
					SetAdornerInfo(alt.Value, alt.Key, nodes);
			}
		}

		public void MapControl(FrameworkElement control, SchemaNode node)
		{
			if (_itemsAll.ContainsKey(control))
				SetAdornerInfo(_itemsAll[control], control);
		}

		/// <summary>
		/// Searches the design panel's children from last to first, which is topmost first. For a
		/// container, the children of its active layer are tested first, in layer coordinates, so
		/// an inner control wins over the container around it; the grid layer is skipped.
		/// </summary>
		FrameworkElement GetTopmostChildAtPosition(Point pt)
		{
			FrameworkElement child = null;
			var board = _client.CurrentDesignPanel;
			for (int n = board.Children.Count - 1; n >= 0; n--)
			{
				child = board.Children[n] as FrameworkElement;
				if (!(child is GridLayer) && (child != null))
				{
					if (child is IDesignControlsContainer)
					{
						var active = ((IDesignControlsContainer)child).GetActiveDesignerLayer();
						var ptActive = board.TranslatePoint(pt, active);
						for (int m = active.Children.Count - 1; m >= 0; m--)
						{
							var innerChild = active.Children[m] as FrameworkElement;
							if ((innerChild != null) && HitTest(innerChild, ptActive))
								return innerChild;
						}
					}

					if (HitTest(child, pt))
						return child;
				}
			}
			return null;
		}

		/// <summary>
		/// F4 text edit: every selected non-component control must have an editable Text or Content
		/// property, with Text preferred; otherwise nothing happens. A single control is set
		/// directly, while several controls are set together with a multi-property undo entry. A
		/// null result from EditString leaves everything unchanged.
		/// </summary>
		void EditSelectedControlsText()
		{
			IStudioSandbox sandbox = _client.StudioSandbox;
			ECodeFramework framework = _client.DocumentType.CodeFramework;
			FrameworkElement[] ctrls = this.SelectedItems.Where(e => !(e is IDesignerComponent)).ToArray();

			if ((ctrls != null) && (ctrls.Length > 0))
			{
				FrameworkElement[] textCtrls = ctrls.Where(f => sandbox.HasControlEditableProperty(default(Guid?), f.GetType(), "Text", framework)).ToArray();
				FrameworkElement[] contentCtrls = ctrls.Except(textCtrls).Where(f => sandbox.HasControlEditableProperty(default(Guid?), f.GetType(), "Content", framework)).ToArray();
				if ((textCtrls.Length + contentCtrls.Length) == ctrls.Length)
				{
					string[] initialText = textCtrls.Select(e => TypeHelper.GetPropertyValue(e, "Text") as string ?? "").ToArray();
					string[] initialContent = contentCtrls.Select(e => TypeHelper.GetPropertyValue(e, "Content") as string ?? "").ToArray();

					// Same-value check
					string currentValue = (textCtrls.Length > 0) ? initialText[0] : initialContent[0];
					foreach (string val in initialText)
					{
						if (currentValue != val)
						{
							currentValue = null;
							break;
						}
					}
					foreach (string val in initialContent)
					{
						if (currentValue != val)
						{
							currentValue = null;
							break;
						}
					}

					// Query edit
					bool isElemText = (textCtrls.Length == 1) && (contentCtrls.Length == 0);
					bool isElemContent = (textCtrls.Length == 0) && (contentCtrls.Length == 1);
					var title = (isElemText) ?
						textCtrls[0].Name + ".Text" :
						((isElemContent) ? contentCtrls[0].Name + ".Content" : "<multiple> Text/Content");

					currentValue = sandbox.EditString(_client, title, currentValue);

					if (currentValue != null)
					{
						if (isElemText)
						{
							TypeHelper.SetPropertyValue(textCtrls[0], "Text", currentValue);
						}
						else if (isElemContent)
						{
							TypeHelper.SetPropertyValue(contentCtrls[0], "Content", currentValue);
						}
						else
						{
							int x = textCtrls.Length;
							PropertyChangeEx[] items = new PropertyChangeEx[ctrls.Length];
							for (int n = 0; n < textCtrls.Length; n++)
							{
								items[n] = new PropertyChangeEx("Text", textCtrls[n], initialText[n]);
								TypeHelper.SetPropertyValue(textCtrls[n], "Text", currentValue);
							}
							for (int n = 0; n < contentCtrls.Length; n++)
							{
								items[x + n] = new PropertyChangeEx("Content", contentCtrls[n], initialContent[n]);
								TypeHelper.SetPropertyValue(contentCtrls[n], "Content", currentValue);
							}
							_client.RegisterUndoSetPropMultiEx("Text/Content", items);
						}
					}
				}
			}
		}

		/// <summary>
		/// Toggles a property on the selected controls that have it, judged from the first one: if
		/// its value equals value1, all get value2, otherwise all get value1, so a Bold first
		/// control makes every control Normal. With several controls, each old value is recorded
		/// for undo; a single control is set directly.
		/// </summary>
		void SetSelectedControlsProperty(string propertyName, Type propertyType, object value1, object value2)
		{
			FrameworkElement[] items = this.SelectedItems.Where(c => TypeHelper.HasProperty(c, propertyName, propertyType)).ToArray();
			if (items.Length > 0)
			{
				object val = TypeHelper.GetPropertyValue(items[0], propertyName);
				if (object.Equals(val, value1))
					val = value2;
				else
					val = value1;

				if (items.Length == 1)
				{
					TypeHelper.SetPropertyValue(items[0], propertyName, val);
				}
				else
				{
					PropertyChange[] undoEach = new PropertyChange[items.Length];
					_client.BeginPropsUpdate();
					for (int n = 0; n < items.Length; n++)
					{
						var item = items[n];
						PropertyDescriptor dsc = TypeHelper.GetPropertyDescriptor(item, propertyName);
						undoEach[n] = new PropertyChange(item, dsc.GetValue(item));
						dsc.SetValue(item, val);
					}
					_client.EndPropsUpdate();

					_client.RegisterUndoSetPropMulti(propertyName, undoEach);
				}
			}
		}
	}
}
