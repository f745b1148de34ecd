/*
 * Records every designer edit as a pair of undo and redo handlers, and replays that edit when the
 * user steps through the history. Each RegisterUndo* method reads the current page, selection and
 * focus, and for some edits applies the change itself. It then packs the values a handler needs
 * into UndoRedoData, in a fixed positional order that the matching On* handler reads back by
 * index. Every handler first makes the recorded page current, then changes controls or pages, then
 * restores selection and focus. Each handler ends by copying the modified flag stored with the
 * data back into IsModified.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Adospace.AvalonDock;
using Calrerix.Forms.Silverlight.Controls;
using Calrerix.Studio.Core.Designers;
using Calrerix.Studio.Core.UndoRedo;
using Calrerix.XAML.Designer.Properties;

namespace Calrerix.XAML.Designer.Editors
{
    public partial class DivDesignerControl : DocumentContent, IFormDesigner
    {
        #region undo/redo

        // new control
        public void OnDoNewControls(UndoRedoData data)
        {
            // The slots are page, controls, selection, parent, start index and focus; a creator
            // must fill them in this order because the casts below depend on it.
            var copies = data[0] as FrameworkElement[];
            var NDPage = data[1] as NDFormPage;
            var selected = data[2] as FrameworkElement[];
            var newParent = data[3] as ContainerPanelInfo;
            int startIndex = (int)data[4];
            var focus = data[5] as FrameworkElement;
            SetCurrentPage(NDPage);
            // The target panel is chosen in order: the recorded panel, then the container's active
            // designer layer, then the current page's design panel when no parent was recorded.
            Panel newP = newParent?.Panel ?? newParent?.Container?.GetActiveDesignerLayer() ?? CurrentDesignPanel;
            foreach (FrameworkElement copy in copies)
            {
                // Only the copy that equals the recorded focus element is passed true for the
                // focus flag.
                PlaceControlOnForm(copy, newP, copy == focus, startIndex);
                // A negative start index is passed through unchanged for every copy. Otherwise it
                // advances so the copies keep their order: starting at 3, three copies go to 3, 4
                // and 5.
                if (startIndex > -1)
                    startIndex++;
            }
            // Selection and focus are deferred to ContextIdle priority, which is below layout and
            // render, so they run after the placed controls have been processed.
            Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    if (selected != null)
                        _services.SetSelected(selected, false);
                    if (focus != null)
                        _services.SetFocusItem(focus, true);
                }
                ), DispatcherPriority.ContextIdle);
            IsModified = data.IsModified;
        }

        /// <summary>
        /// Reads a different layout from the do data: page, controls, selection, focus. It removes
        /// the created controls before switching page, then restores the selection and focus
        /// recorded with the data.
        /// </summary>
        public void OnUndoNewControls(UndoRedoData data)
        {
            var copies = data[0] as FrameworkElement[];
            var NDPage = data[1] as NDFormPage;
            var selected = data[2] as FrameworkElement[];
            var focus = data[3] as FrameworkElement;
            _services.Delete(copies);
            SetCurrentPage(NDPage);
            _services.SetSelected(selected, false);
            _services.SetFocusItem(focus, true);
            IsModified = data.IsModified;
        }

        internal void RegisterUndoDeleteControls()
        {
            // A null result means there is nothing to delete, so no action is registered. The
            // locations are captured here, so this must run before the controls are removed.
            var items = _services.GetDeleteSelectedInfo();
            if (items != null)
            {
                var NDPage = ndPagesContainer.FormPage;
                // One item names its element type in the action text; several items give a count
                // instead.
                string actionName = items.Count == 1
                                        ? string.Format(Properties.Resources.UndoDelete1, items[0].Element.GetType().Name)
                                        : string.Format(Properties.Resources.UndoDeleteN, items.Count);
                // The do data has no focus, while the undo data keeps the focus from before the
                // delete so it can be restored.
                RegisterUndo(actionName,
                             OnDoDeleteControls, new UndoRedoData(NDPage, items, null),
                             OnUndoDeleteControls, new UndoRedoData(NDPage, items, _services.FocusedItem));
            }
        }

        public void OnDoDeleteControls(UndoRedoData data)
        {
            var NDPage = data[0] as NDFormPage;
            var items = data[1] as IList<ControlLocationInfo>;
            SetCurrentPage(NDPage);
            if (items != null)
                _services.Delete(items.Select(ci => ci.Element));
            IsModified = data.IsModified;
        }

        /// <summary>
        /// Rebuilds deleted controls from their recorded parent and child index. Both delete and
        /// cut use it as their undo handler, so both store page, items and focus in this order.
        /// </summary>
        public void OnUndoDeleteControls(UndoRedoData data)
        {
            var NDPage = data[0] as NDFormPage;
            var items = data[1] as IList<ControlLocationInfo>;
            var focus = data[2] as FrameworkElement;
            // This starts as the page's design panel. Once an item brings its own parent, later
            // items without one reuse that parent rather than the page panel.
            Panel activeParent = GetPageDesignPanel(NDPage);
            bool focusFirst = false;

            // Deselecting before switching page keeps the old selection from surviving onto the
            // restored page.
            _services.DeselectAll(null);
            SetCurrentPage(NDPage);
            if (items != null)
            {
                // Items are reinserted by ascending child index so each recorded index is valid
                // when it is used. For example, controls removed from indexes 1 and 3 return to 1
                // first, then to 3.
                foreach (var ci in items.OrderBy(e => e.ChildIndex))
                {
                    // Components go through PlaceControlOnForm with no panel; visual elements are
                    // inserted into a panel directly.
                    if (ci.IsComponent)
                        PlaceControlOnForm(ci.Element, null, false, ci.ChildIndex);
                    else
                    {
                        // An element that still has a parent skips insertion, but it is still
                        // prepared and remapped below.
                        if (ci.Element.Parent == null)
                        {
                            if (ci.Parent != null)
                                activeParent = ci.Parent;
                            activeParent.Children.Insert(ci.ChildIndex, ci.Element);
                            ReportOutlineAdd(activeParent, ci.Element, null, ci.ChildIndex);
                        }
                        PrepareDesignerControl(ci.Element, true, false);
                        RemapElementSchema(ci.Element, ci.SchemaMappings);
                    }
                }
                _services.SetSelected(items.Select(c => c.Element), false);
                // When items were restored, the focus call is told to favour the first item; with
                // no items the flag stays false.
                focusFirst = true;
            }
            _services.SetFocusItem(focus, focusFirst);
            IsModified = data.IsModified;
        }

        /// <summary>
        /// Adding and deleting a page are each other's inverse, so the undo handler for a new page
        /// is the delete handler.
        /// </summary>
        private void RegisterUndoNewPage(NDFormPage page, int index)
        {
            RegisterUndo(Properties.Resources.UndoNewPage,
                         OnDoNewPage, new UndoRedoData(page, index),
                         OnDoDeletePage, new UndoRedoData(page));
        }

        private void OnDoNewPage(UndoRedoData data)
        {
            var page = data[0] as NDFormPage;
            int index = (int)data[1];
            // A negative index appends the page at the end; otherwise it is inserted at the
            // recorded position.
            if (index < 0)
                ndPagesContainer.Children.Add(page);
            else
                ndPagesContainer.Children.Insert(index, page);
            // Pages are renamed after the insert so their names follow the new order. The page
            // then becomes current and is reported to the outline.
            _services.RenamePages(ndPagesContainer, _outlineListener);
            SetCurrentPage(page);
            ReportOutlineAdd(page, index);
            IsModified = data.IsModified;
        }

        /// <summary>
        /// With the default of -1, the index of the current form page is used. The index is stored
        /// with the undo data so undo puts the page back in the same slot. The page is returned
        /// without being deleted.
        /// </summary>
        private NDFormPage RegisterUndoDeletePage(int index = -1)
        {
            if (index == -1)
                index = ndPagesContainer.Children.IndexOf(ndPagesContainer.FormPage);
            var page = ndPagesContainer.Children[index] as NDFormPage;
            RegisterUndo(Properties.Resources.UndoDeletePage,
                         OnDoDeletePage, new UndoRedoData(page),
                         OnDoNewPage, new UndoRedoData(page, index));
            return page;
        }

        private void OnDoDeletePage(UndoRedoData data)
        {
            var page = data[0] as NDFormPage;
            DeletePage(page);
            IsModified = data.IsModified;
        }

        /// <summary>
        /// Records a paste whose copies the caller has already created. Selection and focus are
        /// read before the copies are placed, so undo can restore the state from before the paste.
        /// </summary>
        internal void RegisterUndoPasteControls(IList<FrameworkElement> copies, ContainerPanelInfo newParent, int startIndex)
        {
            FrameworkElement focus = _services.FocusedItem;
            var selected = _services.SelectedControls;
            // Nothing is registered for a null or empty list.
            if (copies != null && copies.Count > 0)
            {
                var NDPage = ndPagesContainer.FormPage;
                string actionName = copies.Count == 1
                                        ? string.Format(Properties.Resources.UndoPasteControl1, copies[0].GetType().Name)
                                        : string.Format(Properties.Resources.UndoPasteControls, copies.Count);

                RegisterUndo(
                    actionName,
                    OnDoRedoPasteControls, new UndoRedoData(NDPage, copies, newParent, startIndex),
                    OnUndoPasteControls,
                    new UndoRedoData(
                        NDPage, copies, selected, focus));
                IsModified = true;
            }
        }

        public void OnDoRedoPasteControls(UndoRedoData data)
        {
            var NDPage = data[0] as NDFormPage;
            var copies = data[1] as IList<FrameworkElement>;
            var newParent = data[2] as ContainerPanelInfo;
            int startIndex = (int)data[3];
            SetCurrentPage(NDPage);
            Panel newP;
            if (newParent != null)
            {
                // When a parent was recorded but gives neither a panel nor a container, newP ends
                // up null; it does not fall back to the current design panel.
                newP = newParent?.Panel ?? newParent?.Container?.GetActiveDesignerLayer();
            }
            else
            {
                newP = CurrentDesignPanel;
            }
            // Only the first copy gets the focus flag. The last argument, true, is passed only on
            // this paste path.
            bool focusFirst = true;
            foreach (FrameworkElement copy in copies)
            {
                PlaceControlOnForm(copy, newP, focusFirst, startIndex, true);
                focusFirst = false;
                // Same rule as for new controls: a start index of 0 or more advances once per
                // copy, and a negative index stays as it is.
                if (startIndex >= 0)
                    startIndex++;
            }
            IsModified = data.IsModified;
        }

        /// <summary>
        /// Deletes the pasted copies on their page, then restores the selection and focus recorded
        /// at registration.
        /// </summary>
        private void OnUndoPasteControls(UndoRedoData data)
        {
            var NDPage = data[0] as NDFormPage;
            var copies = data[1] as IList<FrameworkElement>;
            var selected = data[2] as IList<FrameworkElement>;
            var focus = data[3] as FrameworkElement;
            SetCurrentPage(NDPage);
            _services.Delete(copies);
            _services.SetSelected(selected, false);
            _services.SetFocusItem(focus, true);
            IsModified = data.IsModified;
        }

        private void RegisterUndoCutControls()
        {
            // Focus and the delete info are read before anything is removed. Undo reuses
            // OnUndoDeleteControls, so the undo data follows its page, items and focus layout.
            FrameworkElement focus = _services.FocusedItem;
            var items = _services.GetDeleteSelectedInfo();
            if (items != null && items.Count > 0)
            {
                // Unlike delete and paste, the single-item text uses the element's Name rather
                // than its type name.
                string actionName = items.Count == 1
                                        ? string.Format(Properties.Resources.UndoCut1, items[0].Element.Name)
                                        : string.Format(Properties.Resources.UndoCutN, items.Count);

                var NDPage = ndPagesContainer.FormPage;
                // Only the top-level selected items are kept for the clipboard, while all items in
                // the delete info are removed.
                var clientTopSelected = _services.GetClientTopSelectedItemsOnly();
                RegisterUndo(
                    actionName,
                    OnDoCutControls, new UndoRedoData(NDPage, items, clientTopSelected, focus),
                    OnUndoDeleteControls, new UndoRedoData(NDPage, items, focus));
                IsModified = true;
            }
        }

        /// <summary>
        /// Copies the top-level selection to the clipboard before deleting, so redoing a cut also
        /// refills the clipboard.
        /// </summary>
        public void OnDoCutControls(UndoRedoData data)
        {
            var NDPage = data[0] as NDFormPage;
            var items = data[1] as IList<ControlLocationInfo>;
            var clientTopSelected = data[2] as ControlLocationInfo[];
            SetCurrentPage(NDPage);
            GetPageDesignPanel(NDPage);
            if (items != null)
            {
                _services.CopyToClipboard(clientTopSelected.Select(cli => cli.Element));
                _services.Delete(items.Select(cli => cli.Element));
            }
            IsModified = data.IsModified;
        }

        /// <summary>
        /// Applies the alignment immediately and records positions on both sides of it. The do slot
        /// is null because the change is already made here; undo and redo each write back one
        /// recorded set of positions.
        /// </summary>
        private void RegisterUndoAlignControls(AlignMode mode)
        {
            var components = _services.SelectedControls;
            int count = components.Length;
            if (count != 0)
            {
                // capture positions before
                var posBefore = new Dictionary<FrameworkElement,Point>(count);
                // Both maps are keyed by element, so every selected control gets exactly one
                // before position and one after position.
                var posAfter = new Dictionary<FrameworkElement, Point>(count);
                for (int i =0; i < count; i++)
                    posBefore[components[i]] = DivDesignerServices.GetElementLocation(components[i]);

                _services.AlignSelected(mode);

                // capture positions after
                for (int i = 0; i < count; i++)
                    posAfter[components[i]] = DivDesignerServices.GetElementLocation(components[i]);

                string actionName = GetUndoActionNameAlign(mode);
                var NDPage = ndPagesContainer.FormPage;
                var focus = _services.FocusedItem;
                RegisterUndo(
                    actionName,
                    null, null,
                    OnUndoRedoAlignControls, new UndoRedoData(NDPage, posBefore, focus),
                    OnUndoRedoAlignControls, new UndoRedoData(NDPage, posAfter, focus));
                IsModified = true;
            }
        }

        /// <summary>
        /// Shared by align and snap, because both change only the Canvas position of controls. Each
        /// control is moved to its stored point and reselected. The selection is rebuilt from the
        /// map keys, so it always matches the controls that moved.
        /// </summary>
        private void OnUndoRedoAlignControls(UndoRedoData data)
        {
            var NDPage = data[0] as NDFormPage;
            var compLoc = data[1] as Dictionary<FrameworkElement, Point>;
            var focus = data[2] as FrameworkElement;
            SetCurrentPage(NDPage);
            _services.DeselectAll(null);
            // The position writes and reselection sit between BeginPropsUpdate and EndPropsUpdate,
            // the pairing the other size handlers also use.
            BeginPropsUpdate();
            foreach (var comp in compLoc)
            {
                Canvas.SetLeft(comp.Key, comp.Value.X);
                Canvas.SetTop(comp.Key, comp.Value.Y);
                _services.Select(comp.Key, false);
            }
            EndPropsUpdate();
            _services.SetFocusItem(focus, true);
            IsModified = data.IsModified;
        }

        /// <summary>
        /// Any AlignMode without its own case gets the generic align text.
        /// </summary>
        private string GetUndoActionNameAlign(AlignMode mode)
        {
            switch (mode)
            {
                case AlignMode.Left: return Properties.Resources.UndoAlignLeft;
                case AlignMode.Right: return Properties.Resources.UndoAlignRight;
                case AlignMode.Center: return Properties.Resources.UndoAlignCenter;
                case AlignMode.Top: return Properties.Resources.UndoAlignTop;
                case AlignMode.Bottom: return Properties.Resources.UndoAlignBottom;
                case AlignMode.Middle: return Properties.Resources.UndoAlignMiddle;
            }
            return Properties.Resources.UndoAlign;
        }

        /// <summary>
        /// Resizes at once and records both states, the same pattern as alignment. The before sizes
        /// come from RenderSize, and the after sizes from the Width and Height properties.
        /// </summary>
        private void RegisterUndoSizeControls(SizeMode mode)
        {
            var components = _services.SelectedControls;
            int count = components.Length;
            if (count != 0)
            {
                // capture sizes before
                var sizeBefore = new Size[count];
                var sizeAfter = new Size[count];
                for (int i = 0; i < count; i++)
                    sizeBefore[i] = components[i].RenderSize;

                // Undo restores a before size that came from RenderSize and writes it to Width and
                // Height. A control measured at 80 by 20 therefore ends up with an explicit Width
                // of 80 and Height of 20.
                _services.SizeSelected(mode);

                // capture sizes after
                for (int i = 0; i < count; i++)
                    sizeAfter[i] = new Size(components[i].Width, components[i].Height);

                string actionName = GetUndoActionNameResize(mode);
                var NDPage = ndPagesContainer.FormPage;
                var focus = _services.FocusedItem;
                RegisterUndo(
                    actionName,
                    null, null,
                    OnUndoRedoSizeControls, new UndoRedoData(NDPage, components, sizeBefore, focus),
                    OnUndoRedoSizeControls, new UndoRedoData(NDPage, components, sizeAfter, focus));
                IsModified = true;
            }
        }

        /// <summary>
        /// The element array and size array are parallel: size i belongs to control i. That holds
        /// because both were filled in the same loop order over the selection.
        /// </summary>
        private void OnUndoRedoSizeControls(UndoRedoData data)
        {
            var NDPage = data[0] as NDFormPage;
            var compLoc = data[1] as FrameworkElement[];
            var compSizes = data[2] as Size[];
            var focus = data[3] as FrameworkElement;
            SetCurrentPage(NDPage);
            _services.DeselectAll(null);
            for (int i=0;i<compLoc.Length;i++)
            {
                compLoc[i].Width = compSizes[i].Width;
                compLoc[i].Height = compSizes[i].Height;
                _services.Select(compLoc[i], false);
            }
            _services.SetFocusItem(focus, true);
            IsModified = data.IsModified;
        }

        /// <summary>
        /// Both flags together get their own text, for example Horizontal | Vertical gives
        /// UndoSizeBoth; any other combination gets the generic resize text.
        /// </summary>
        private string GetUndoActionNameResize(SizeMode mode)
        {
            switch (mode)
            {
                case SizeMode.Horizontal: return Properties.Resources.UndoSizeHorz;
                case SizeMode.Vertical: return Properties.Resources.UndoSizeVert;
                case SizeMode.Horizontal | SizeMode.Vertical: return Properties.Resources.UndoSizeBoth;
            }
            return Properties.Resources.UndoResize;
        }

        /// <summary>
        /// Same capture-apply-capture steps as alignment, around SnapSelected. The handler is
        /// reused from alignment because snapping only moves controls.
        /// </summary>
        private void RegisterUndoSnapControls(SnapMode mode)
        {
            var components = _services.SelectedControls;
            int count = components.Length;
            if (count != 0)
            {
                // capture positions before
                var posBefore = new Dictionary<FrameworkElement, Point>(count);
                var posAfter = new Dictionary<FrameworkElement, Point>(count);
                for (int i = 0; i < count; i++)
                    posBefore[components[i]] = DivDesignerServices.GetElementLocation(components[i]);

                _services.SnapSelected(mode);

                // capture positions after
                for (int i = 0; i < count; i++)
                    posAfter[components[i]] = DivDesignerServices.GetElementLocation(components[i]);

                string actionName = GetUndoActionNameSnap(mode);
                var NDPage = ndPagesContainer.FormPage;
                var focus = _services.FocusedItem;
                RegisterUndo(
                    actionName,
                    null, null,
                    OnUndoRedoAlignControls, new UndoRedoData(NDPage, posBefore, focus),
                    OnUndoRedoAlignControls, new UndoRedoData(NDPage, posAfter, focus));
                IsModified = true;
            }
        }

        private string GetUndoActionNameSnap(SnapMode mode)
        {
            switch (mode)
            {
                case SnapMode.Horizontal: return Properties.Resources.UndoSnapHorz;
                case SnapMode.Vertical: return Properties.Resources.UndoSnapVert;
            }
            return Properties.Resources.UndoSnap;
        }

        /// <summary>
        /// Stores the offsets rather than absolute sizes: undo applies the negated offsets and redo
        /// the original ones. A drag of (10, -5) is undone with (-10, 5) and redone with (10, -5).
        /// </summary>
        internal void RegisterUndoResizeControls(double offsetX, double offsetY)
        {
            var controls = _services.SelectedControls;
            if (controls.Length != 0)
            {
                var NDPage = ndPagesContainer.FormPage;
                var focus = _services.FocusedItem;
                string actionName = controls.Length == 1
                                        ? string.Format(Properties.Resources.UndoResizeControl1, controls[0].GetType().Name)
                                        : string.Format(Properties.Resources.UndoResizeControls, controls.Length);
                RegisterUndo(
                    actionName, null, null,
                    OnUndoRedoResizeControls, new UndoRedoData(NDPage, controls, -offsetX, -offsetY, focus),
                    OnUndoRedoResizeControls, new UndoRedoData(NDPage, controls, offsetX, offsetY, focus));
                IsModified = true;
            }
        }

        private void OnUndoRedoResizeControls(UndoRedoData data)
        {
            var NDPage = data[0] as NDFormPage;
            var controls = data[1] as FrameworkElement[];
            double x = (double)data[2];
            double y = (double)data[3];
            var focus = data[4] as FrameworkElement;
            SetCurrentPage(NDPage);
            // ResizeSelected acts on the current selection, so the recorded controls must be
            // selected before the offsets are applied.
            _services.SetSelected(controls, false);
            _services.SetFocusItem(focus, true);
            _services.ResizeSelected(x, y);
            IsModified = data.IsModified;
        }

        /// <summary>
        /// The caller passes the size from before the change. The new size is read from Width and
        /// Height at registration, so this must be called after the element was resized. The guard
        /// checks the selection even though the element is passed in.
        /// </summary>
        internal void RegisterUndoSetControlSize(FrameworkElement element, Size oldSize)
        {
            if (_services.SelectedControls.Length != 0)
            {
                var NDPage = ndPagesContainer.FormPage;
                RegisterUndo(string.Format(Properties.Resources.UndoResizeControl1, element.GetType().Name), null, null,
                    OnUndoRedoSetControlSize, new UndoRedoData(NDPage, element, oldSize),
                    OnUndoRedoSetControlSize, new UndoRedoData(NDPage, element, new Size(element.Width, element.Height)));
                IsModified = true;
            }
        }

        private void OnUndoRedoSetControlSize(UndoRedoData data)
        {
            var NDPage = data[0] as NDFormPage;
            var element = data[1] as FrameworkElement;
            var size = (Size)data[2];
            SetCurrentPage(NDPage);
            // Focus is set on the element itself, with false as the second argument, before its
            // size is written.
            _services.SetFocusItem(element, false);
            BeginPropsUpdate();
            element.Width = size.Width;
            element.Height = size.Height;
            EndPropsUpdate();
            IsModified = data.IsModified;
        }

        internal void RegisterUndoSetPagesSize(NDFormPagesContainer.PageFormat newFormat)
        {
            // Records one format per page from its current width and height, in child order, as
            // the undo data. A container with no pages registers nothing.
            var list = new List<NDFormPagesContainer.PageFormat>(1);
            foreach (NDFormPage page in ndPagesContainer.Children)
                list.Add(NDFormPagesContainer.PageFormat.FromSize(page.Width, page.Height));
            if (list.Count > 0)
            {
                // Both the do and the redo slots get the same new format; only undo carries the
                // per-page list.
                RegisterUndo(Properties.Resources.UndoSetPagesSize,
                    OnDoRedoSetPagesSize, new UndoRedoData(newFormat),
                    OnUndoSetPagesSize, new UndoRedoData(list),
                    OnDoRedoSetPagesSize, new UndoRedoData(newFormat));
                IsModified = true;
            }
        }

        /// <summary>
        /// Applies one format to the pages, between BeginPropsUpdate and EndPropsUpdate.
        /// </summary>
        private void OnDoRedoSetPagesSize(UndoRedoData data)
        {
            var newFormat = data[0] as NDFormPagesContainer.PageFormat;
            BeginPropsUpdate();
            SetPagesSize(newFormat);
            EndPropsUpdate();
            IsModified = data.IsModified;
        }

        #endregion undo/redo
    }
}
