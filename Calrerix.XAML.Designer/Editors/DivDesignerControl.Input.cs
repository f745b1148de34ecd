/*
 * This partial class is a designer document tab that wraps the top-level selected controls into a
 * new DivPanel or HtmlTag through undo/redo callbacks. It gives drag-over feedback by updating the
 * drop-target rectangle through _services, rebuilds the context menu from the element chain under
 * the mouse and from the current selection, and finishes setup of freshly dropped controls when
 * they load. Both wrap callbacks read one UndoRedoData layout by slot index, so that order must
 * stay in step with RegisterUndoWrapControls. Escape and right-click end rubber-band selection or
 * dragging, and the component splitter is recoloured while it is pressed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using Calrerix.Forms.Silverlight.Controls;
using Calrerix.Studio.Core.Designers;
using Calrerix.Studio.Core.UndoRedo;
using Calrerix.XAML.Designer.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;
using Calrerix.Controls.Design;
using Adospace.AvalonDock;
using System.ServiceModel;
using System.Windows.Media;
using System.Windows.Threading;
using System.Timers;

namespace Calrerix.XAML.Designer.Editors
{
    using Controls = Calrerix.Forms.Silverlight.Controls;

    public partial class DivDesignerControl : DocumentContent, IParentTabDocument, IOutlineSource, ITabDocument
    {
        #region ITabDocument members

        /// <summary>
        /// Forwards to the element's own Tag, so the interface and the control always share one
        /// value.
        /// </summary>
        object ITabDocument.Tag
        {
            get
            {
                return base.Tag;
            }
            set
            {
                base.Tag = value;
            }
        }

        #endregion

        #region Designer operations

        #region Undo support

        /// <summary>
        /// Only a string param does anything, matched case-insensitively. "div" and "HTML_TAG" both
        /// work, and any other string throws. One panel instance is created here and stored in both
        /// data sets, so every redo reinserts the same wrapper that undo removed.
        /// </summary>
        void RegisterUndoWrapControls(object param)
        {
            string type = param as string;
            if (type != null)
            {
                System.Windows.Controls.Panel wp = null;
                string desc = null;
                switch (type?.ToUpperInvariant())
                {
                    case "DIV":
                        wp = new DivPanel();
                        desc = "Div";
                        break;
                    case "HTML_TAG":
                        wp = new HtmlTag();
                        desc = "Html tag";
                        break;
                    default:
                        throw new ArgumentException("Unknown Panel type!", "param");
                }
                if (wp != null)
                {
                    var p = ndPagesContainer.FormPage;
                    var items = _services.GetClientTopSelectedItemsOnly();
                    var selectedItems = _services.SelectedItems.ToArray();
                    var fc = items.FirstOrDefault();
                    // With nothing selected at top level, nothing is registered and the document
                    // is not marked modified.
                    if (fc == null)
                        return;

                    // Example descriptions: three items give "Wrap 3 controls into a Div", and a
                    // single item named btnOk gives "Wrap control "btnOk" into a Html tag".
                    string dsc = items.Length != 1 ? string.Format("Wrap {0} controls into a {1}", items.Length, desc)
                        : "Wrap control \"" + items[0].Element.Name + "\" into a " + desc;  
                    // Both data sets share slots 0–3. Slot 4 differs: redo gets the first item's
                    // location (where the wrapper goes), and undo gets whatever was focused at
                    // registration.
                    RegisterUndo(dsc,
                        OnDoRedoWrapControls, new UndoRedoData(p, wp, items, selectedItems, fc),
                        OnUndoWrapControls, new UndoRedoData(p, wp, items, selectedItems, _services.FocusedItem));
                    IsModified = true;
                }
            }
        }

        /// <summary>
        /// Slot order matches RegisterUndoWrapControls: page, wrapper, item locations, selected
        /// elements, first item's location.
        /// </summary>
        private void OnDoRedoWrapControls(UndoRedoData data)
        {
            var p = data[0] as NDFormPage;
            var wp = data[1] as System.Windows.Controls.Panel;
            var items = data[2] as ControlLocationInfo[];
            var selectedItems = data[3] as FrameworkElement[];
            var fContainer = data[4] as ControlLocationInfo;

            // The page switches first so the edits below act on the page the controls live on.
            if(p != null) //SWITCH page!
                SetCurrentPage(p);

            _services.DeselectAll(null);  //do not want to call service UnselectAll until id finished!
            // The wrapper takes the first item's exact slot. If that item sat at index 2 of its
            // parent, it is removed and the wrapper is inserted at 2. Every item, including the
            // first, is then moved into the wrapper in array order.
            fContainer.Parent.Children.RemoveAt(fContainer.ChildIndex);
            PlaceControlOnForm(wp, fContainer.Parent, true, fContainer.ChildIndex);

            foreach (var item in items) //Remove and place
            {
                item.Parent?.Children.Remove(item.Element);
                PlaceControlOnForm(item.Element, wp); //place
            }

            // The selection was cleared above, so there is nothing to clear before reselecting.
            // The wrapper then becomes the focused item.
            _services.SetSelected(selectedItems, false);
            _services.SetFocusItem(wp, true, true);
            // Restores the modified flag carried in the data rather than forcing it to true.
            IsModified = data.IsModified;
        }

        /// <summary>
        /// Reverses the wrap. Items leave the wrapper, the wrapper leaves its parent if that parent
        /// is a Panel, and each item then returns to its recorded parent and ChildIndex.
        /// </summary>
        private void OnUndoWrapControls(UndoRedoData data)
        {
            var p = data[0] as NDFormPage;
            var wp = data[1] as System.Windows.Controls.Panel;
            var items = data[2] as ControlLocationInfo[];
            var selectedItems = data[3] as FrameworkElement[];
            var focus = data[4] as FrameworkElement;

            if (p != null) //SWITCH page!
                SetCurrentPage(p);

            _services.DeselectAll(null); //do not want to call service UnselectAll until id finished!
            foreach (var item in items)
                wp.Children.Remove(item.Element);

            (wp.Parent as System.Windows.Controls.Panel)?.Children.Remove(wp);

            // Only the element that was focused when the wrap was registered is placed with the
            // focus flag set.
            foreach (var item in items) //Place items
                PlaceControlOnForm(item.Element, item.Parent, focus == item.Element, item.ChildIndex);

            _services.SetSelected(selectedItems, false);
            IsModified = data.IsModified;
        }

        #endregion

        #region Drag & Drop support

        #region Preview methods

        /// <summary>
        /// An effect of None hides the drop rectangle at once. Otherwise the highlight is cleared
        /// only when the container under the pointer differs from the last drop target. Moving
        /// between elements of one container keeps it, and null on both sides counts as equal.
        /// </summary>
        private void DesignerLayer_PreviewDragLeave(object sender, DragEventArgs e)
        {
            if (!e.Handled)
            {
                if (e.Effects == DragDropEffects.None)
                {
                    _services.SetDropTargetRect(null, null);
                    return;
                }

                //Test if target is changed
                Point p = e.GetPosition(sender as FrameworkElement);
                ContainerPanelInfo c = _services.GetTopDesignContainerAtPoint(p);
                if (c?.Panel != _services.LastDragDropTarget?.Panel)
                {
                    //hide drop rect
                    _services.SetDropTargetRect(null, null);
                    _services.LastDragDropTarget = null;
                }
            }
        }

        /// <summary>
        /// Marking the event handled stops it reaching later handlers. The pointer is measured
        /// relative to the sender panel.
        /// </summary>
        private void DesignerLayer_PreviewDragOver(object sender, System.Windows.DragEventArgs e)
        {
            if (!e.Handled)
            {
                e.Handled = true;

                var ourPanel = sender as System.Windows.Controls.Panel;
                Point p = e.GetPosition(ourPanel);
                ContainerPanelInfo cont = _services.GetTopDesignContainerAtPoint(p);

                //Drop location is adjusted to topmost container (if available!
                if (cont?.Panel != sender)
                {
                    // A container without its own panel falls back to its active designer layer
                    // before the point is translated.
                    if (cont != null && cont.Panel == null)
                        cont.Panel = cont.Container?.GetActiveDesignerLayer();
                    // The rectangle is positioned in the coordinates of the topmost container, not
                    // the panel that raised the event.
                    p = ourPanel.TranslatePoint(p, cont?.Panel);  //ev.original container
                    _services.SetDropTargetRect(cont, p);
                }
                else
                {
                    _services.SetDropTargetRect(cont, p);
                }
            }
        }

        #endregion

        #region Local methods

        private void DivDesignerControl_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            Focus();

            // A single right click during rubber-band selection ends that selection and consumes
            // the click.
            if (e.ClickCount == 1 && _services.IsMouseSelecting) //Right click
            {
                _services.DragSelectFinish(true);
                e.Handled = true;
            }
        }

        private void DivDesignerControl_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            System.Windows.Controls.Panel dp = CurrentDesignPanel;
            Point pos = Mouse.GetPosition(dp);

            Focus();
            var fi = _services.FocusedItem;

            // Style store/apply items and their separator are hidden when a component item has
            // focus. Otherwise the store header names the focused control, or the page when
            // nothing has focus.
            if (fi is ComponentItem)
            {
                mnuCtxStoreStyle.Visibility = Visibility.Collapsed;
                mnuCtxApplyStyle.Visibility = Visibility.Collapsed;
                mnuCtxSepar1.Visibility = Visibility.Collapsed;
            }
            else
            {
                if (fi != null)
                    mnuCtxStoreStyle.Header = "Store style of \"" + fi.Name + "\" as default";
                else
                    mnuCtxStoreStyle.Header = "Store page's style as default";

                mnuCtxStoreStyle.Visibility = Visibility.Visible;
                mnuCtxApplyStyle.Visibility = Visibility.Visible;
                mnuCtxSepar1.Visibility = Visibility.Visible;
            }

            mnuCtxSelect.Items.Clear();
            FrameworkElement fe;
            // The walk starts at the deepest design element under the mouse and climbs Parent
            // links until it reaches the design panel or null, so the innermost control is listed
            // first.
            for (fe = _services.GetTopDesignElementAtPoint(dp, pos); fe != null && fe != dp; fe = fe.Parent as FrameworkElement)
            {
                // Underscores are doubled because WPF menu headers treat one underscore as an
                // access-key marker. A control named btn_ok is therefore shown with its name
                // intact.
                System.Windows.Controls.MenuItem mi = new System.Windows.Controls.MenuItem()
                {
                    Header = $"{fe.GetType().Name} \"{fe.Name}\"".Replace("_", "__"),
                    Tag = fe
                };
                mi.Click += mnuSelectControl_Click;
                mnuCtxSelect.Items.Add(mi);
            }
            // Selecting the page is always offered last.
            var itm = new System.Windows.Controls.MenuItem() { Header = Properties.Resources.MnuSelectCurrentPage };
            itm.Click += mnuSelectCurrentPage_Click;
            mnuCtxSelect.Items.Add(itm);

            // The validation items appear if any selected control is an NDTextBox. Setting
            // validations needs every selected control to be a text box, and removing needs every
            // text box to have a ValidationRole. Example: two text boxes plus a button show the
            // items but disable setting. With no selection everything stays collapsed.
            var items = _services.SelectedControls;
            var visibilityVals = Visibility.Collapsed;
            bool enableVals = true, enableDelVals = true;
            foreach (var item in items)
            {
                if (item is Controls.NDTextBox tx)
                {
                    visibilityVals = Visibility.Visible;
                    enableDelVals = enableDelVals && tx.ValidationRole != null; //counts only if all are with validation...
                }
                else
                {
                    enableVals = false;
                }
            }
            mnuCtxSepar3.Visibility = visibilityVals;
            mnuCtxVals.Visibility = visibilityVals;
            mnuCtxVals.IsEnabled = enableVals;
            mnuCtxRemoveVals.Visibility = visibilityVals;
            mnuCtxRemoveVals.IsEnabled = enableDelVals;
        }

        private void mnuSelectCurrentPage_Click(object sender, RoutedEventArgs e)
        {
            _services.DeselectAll(null);
            ShowCurrentPageProperties();
        }

        private void mnuSelectControl_Click(object sender, RoutedEventArgs e)
        {
            // Holding Shift keeps the current selection and adds the chosen element. Without Shift
            // the chosen element replaces the selection.
            bool toggle = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);
            var itm = sender as System.Windows.Controls.MenuItem;
            var fe = itm.Tag as FrameworkElement;
            if (fe != null)
            {
                if(!toggle)
                    _services.DeselectAll(null);
                _services.Select(fe, false);
                _services.SetFocusItem(fe, toggle);
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// The handler detaches itself first, so setup runs only once per element even if Loaded
        /// fires again.
        /// </summary>
        private void newElement_Loaded(object sender, System.EventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;
            if (fe != null)
            {
                fe.Loaded -= newElement_Loaded;
                // A missing resource key yields null, so rename defaults to false.
                bool rename = (bool?)fe.Resources[RenameAfterLoadResKey] ?? false;
                PrepareDesignerControl(fe, true, rename);

                var ie = fe as IDesignNeedInitControl;
                ie?.DesignerDropCreated();

                // The element is prepared first, then children: containers through
                // EnumerateElements, and plain panels through PrepareDesignerControls.
                var c = fe as IDesignControlsContainer;
                if (c != null)
                {
                    //create designer layer!
                    foreach (var e1 in c.EnumerateElements(false, false))
                        PrepareDesignerControl(e1, true, rename);
                }
                else if (fe is System.Windows.Controls.Panel p)
                {
                    PrepareDesignerControls(p, true, rename);
                }
                //explicit focus
                bool? focus = (bool?)fe.Resources[FocusAfterLoadResKey];
                // The focus resource picks the outcome: true focuses the element unless it already
                // has focus, false only selects it, and missing does neither. Only this key is
                // removed afterwards.
                if (focus == true)
                {
                    if (_services.FocusedItem != fe)
                        _services.SetFocusItem(fe, true); //set focus
                }
                else if(focus == false)
                {
                    _services.Select(fe, false); //slect it
                }
                fe.Resources.Remove(FocusAfterLoadResKey);
                ShowProperties(_services.FocusedItem);
            }
        }
        #endregion

        #region Component support

        /// <summary>
        /// While pressed, the splitter uses the brush from its own resources. On release it returns
        /// to the system control brush.
        /// </summary>
        private void ComponentSplitter_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            (sender as System.Windows.Controls.GridSplitter).Background = (sender as System.Windows.Controls.GridSplitter).Resources["PressedSplitterBrush"] as System.Windows.Media.Brush;
        }

        private void ComponentSplitter_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            (sender as System.Windows.Controls.GridSplitter).Background = SystemColors.ControlBrush;
        }

        #endregion

        #region Keyboard support

        private void DivDesignControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Escape first cancels rubber-band selection, then a drag, and otherwise deselects
            // all. Only the first two mark the key handled.
            if (e.Key == Key.Escape)
            {
                if (_services.IsMouseSelecting)
                {
                    _services.DragSelectFinish(true); //escape...
                    e.Handled = true;
                }
                else if(_services.IsMouseDragging)
                {
                    _services.DragFinish(true, false);
                    e.Handled = true;
                }
                else
                {
                    _services.DeselectAll(null);
                }
            }
        }

        #endregion
    }
}
