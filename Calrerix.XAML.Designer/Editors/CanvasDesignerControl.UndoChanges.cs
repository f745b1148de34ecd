/*
 * Records and replays undo/redo for z-order, resizing, page size, moving, swapping and property
 * changes, and supplies the snap action names. Each Register method reads the current page,
 * selection and focus together with the values before and after the change, and packs them into
 * UndoRedoData. The handlers make the recorded page current, restore the selection and focus,
 * apply the change, and copy the modified flag of the data into IsModified. When a Register call
 * passes no do handler, the caller has already made the change and only undo and redo replay it.
 * When it passes a do handler, the change is made through that handler as part of the
 * registration. The property-change Register methods do nothing while _isUndoRedoPropSet is set.
 */
using Calrerix.Controls.Design;
using Calrerix.Forms.Silverlight.Controls;
using Calrerix.Studio.Core;
using Calrerix.Studio.Core.Designers;
using Calrerix.Studio.Core.UndoRedo;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Calrerix.XAML.Designer.Properties;

namespace Calrerix.XAML.Designer.Editors
{
    partial class CanvasDesignerControl
    {
        #region Snap Controls Undo Redo

        private string GetUndoActionNameSnap(SnapMode mode)
        {
            switch (mode)
            {
                case SnapMode.Horizontal:
                    return Properties.Resources.UndoSnapHorz;
                case SnapMode.Vertical:
                    return Properties.Resources.UndoSnapVert;
                // Any snap mode other than Horizontal and Vertical gets the generic snap name.
                default:
                    return Properties.Resources.UndoSnap;
            }
        }

        #endregion

        #region Bring to front Undo Redo support

        private void RegisterUndoBringToFront()
        {
            FrameworkElement[] selectedItems = this._services.SelectedItems.ToArray();
            if (selectedItems.Length == 0)
                return;
            // Indexes are read from CurrentDesignPanel; the undo handler later works on the
            // recorded page's design panel.
            int[] indexes = new int[selectedItems.Length];
            UIElementCollection children = this.CurrentDesignPanel.Children;
            for (int index = 0; index < indexes.Length; ++index)
                indexes[index] = children.IndexOf(selectedItems[index]);
            // The undo puts the items back one at a time in ascending order of their old indexes: the
            // others still lie at the end, so no insert shifts an item already put back.
            FrameworkElement[] undoItems = (FrameworkElement[])selectedItems.Clone();
            // Array.Sort with two arrays orders undoItems together with indexes, so pair i stays
            // matched. selectedItems keeps the original selection order for redo.
            Array.Sort(indexes, undoItems);
            NDFormPage formPage = this.ndPagesContainer.FormPage;
            FrameworkElement focusedItem = _services.FocusedItem;
            // The do handler gets null data: it brings the current selection to front as it
            // stands. Redo data holds the page, selection and focus so that redo can rebuild that
            // selection first. Undo data adds the sorted old indexes.
            this.RegisterUndo(Properties.Resources.UndoBringToFront, new UndoRedoActionHandler(this.OnDoRedoBringToFront), null, new UndoRedoActionHandler(this.OnUndoRedoSetZIndexes),
              new UndoRedoData(new object[4] { formPage, undoItems, indexes, focusedItem }), new UndoRedoActionHandler(this.OnDoRedoBringToFront), new UndoRedoData(new object[3] { formPage, selectedItems, focusedItem }));
            this.IsModified = true;
        }

        private void OnDoRedoBringToFront(UndoRedoData data)
        {
            // Null data is the do call made at registration, where the selection is already
            // current; redo passes data and re-selects the recorded items first.
            if (data != null)
            {
                NDFormPage page = data[0] as NDFormPage;
                FrameworkElement[] selectedItems = data[1] as FrameworkElement[];
                FrameworkElement focusedItem = data[2] as FrameworkElement;

                SetCurrentPage(page);
                _services.SetSelected(selectedItems, false);
                _services.SetFocusItem(focusedItem, true);
            }

            _services.BringFrontSelected();

            // The first run has no data, so it marks the designer modified; later runs copy the
            // flag of the data.
            this.IsModified = data == null || data.IsModified;
        }

        private void OnUndoRedoSetZIndexes(UndoRedoData data)
        {
            NDFormPage page = data[0] as NDFormPage;
            FrameworkElement[] items = data[1] as FrameworkElement[];
            int[] indexes = data[2] as int[];
            FrameworkElement focusedItem = data[3] as FrameworkElement;

            // The panel comes from the recorded page, not from CurrentDesignPanel, because another
            // page may be current when undo runs.
            Panel pagePanel = GetPageDesignPanel(page);
            SetCurrentPage(page);

            // Set indexes
            for (int i = 0; i < items.Length; i++)
            {
                // Each item is taken out and re-inserted at its old index. Example: suppose
                // bring-to-front left [A,C,E,B,D] where B was at 1 and D at 3. B goes to index 1,
                // giving [A,B,C,E,D]. D then goes to index 3, giving [A,B,C,D,E].
                int prevIndex = pagePanel.Children.IndexOf(items[i]);
                pagePanel.Children.RemoveAt(prevIndex);
                pagePanel.Children.Insert(indexes[i], items[i]);

                // The outline is told of each single move, both ends in the same panel.
                ReportOutline(pagePanel, prevIndex, pagePanel, indexes[i]);
            }

            // Undo leaves the moved items selected, with the focus recorded at registration.
            _services.SetSelected(items, false);

            _services.SetFocusItem(focusedItem, true);

            this.IsModified = data.IsModified;
        }

        #endregion

        #region Send to back Undo Redo support

        private void RegisterUndoSendToBack()
        {
            FrameworkElement[] selectedItems = this._services.SelectedItems.ToArray();
            if (selectedItems.Length == 0)
                return;

            int[] indexes = new int[selectedItems.Length];
            UIElementCollection children = this.CurrentDesignPanel.Children;
            for (int index = 0; index < indexes.Length; ++index)
                indexes[index] = children.IndexOf(selectedItems[index]);
            // The undo puts the items back one at a time in descending order of their old indexes: the
            // others still lie at the start, so no insert shifts an item already put back.
            FrameworkElement[] undoItems = (FrameworkElement[])selectedItems.Clone();
            Array.Sort(indexes, undoItems);
            // Both arrays are reversed after the paired sort, so they stay matched and run in
            // descending old index. Example: if send-to-back left [B,D,A,C,E], with D from 3 and B
            // from 1, D goes first and gives [B,A,C,D,E]. B then goes to index 1 and gives
            // [A,B,C,D,E].
            Array.Reverse(indexes);
            Array.Reverse(undoItems);

            NDFormPage formPage = this.ndPagesContainer.FormPage;
            FrameworkElement focusedItem = _services.FocusedItem;

            this.RegisterUndo(Properties.Resources.UndoSendToBack, new UndoRedoActionHandler(this.OnDoRedoSendToBack), null, new UndoRedoActionHandler(this.OnUndoRedoSetZIndexes),
              new UndoRedoData(new object[4] { formPage, undoItems, indexes, focusedItem }),
              new UndoRedoActionHandler(this.OnDoRedoSendToBack), new UndoRedoData(new object[3] { formPage, selectedItems, focusedItem }));
            this.IsModified = true;
        }

        private void OnDoRedoSendToBack(UndoRedoData data)
        {
            // Null data is the call made at registration and acts on the current selection; redo
            // re-selects the recorded items before sending them back.
            if (data != null)
            {
                NDFormPage page = data[0] as NDFormPage;
                FrameworkElement[] selectedItems = data[1] as FrameworkElement[];
                FrameworkElement focusedItem = data[2] as FrameworkElement;

                SetCurrentPage(page);
                _services.SetSelected(selectedItems, false);
                _services.SetFocusItem(focusedItem, true);
            }

            _services.SendBackSelected();

            this.IsModified = data == null || data.IsModified;
        }

        #endregion

        #region Resize Controls Undo Redo

        internal void RegisterUndoResizeControls(double offsetX, double offsetY)
        {
            FrameworkElement[] selectedItems = _services.SelectedItems.ToArray();
            if (selectedItems.Length == 0)
                return;

            NDFormPage formPage = ndPagesContainer.FormPage;
            FrameworkElement focusedItem = _services.FocusedItem;

            string actionName = selectedItems.Length == 1 ? string.Format(Properties.Resources.UndoResizeControl1, selectedItems[0].GetType().Name) : string.Format(Properties.Resources.UndoResizeControls, selectedItems.Length);
            // The resize has already been applied by the caller, so there is no do handler. Undo
            // replays it with negated offsets, so offsets of 10 and -4 are undone with -10 and 4.
            RegisterUndo(actionName, null, null, OnUndoRedoResizeControls,
                new UndoRedoData(formPage, selectedItems, -offsetX, -offsetY, focusedItem), OnUndoRedoResizeControls, new UndoRedoData(formPage, selectedItems, offsetX, offsetY, focusedItem));
            IsModified = true;
        }

        private void OnUndoRedoResizeControls(UndoRedoData data)
        {
            NDFormPage page = data[0] as NDFormPage;
            FrameworkElement[] items = data[1] as FrameworkElement[];
            double offsetX = (double)data[2];
            double offsetY = (double)data[3];
            FrameworkElement focusedItem = data[4] as FrameworkElement;

            SetCurrentPage(page);
            // The items are selected and focused first because ResizeSelected acts on the
            // selection.
            _services.SetSelected(items, false);
            _services.SetFocusItem(focusedItem, true);
            _services.ResizeSelected(offsetX, offsetY);

            this.IsModified = data.IsModified;
        }

        internal void RegisterUndoSetControlSize(FrameworkElement element, Size oldSize)
        {
            // The check is on the selection, but the action records only element. Its new size is
            // read from Width and Height now, so this must be called after the size has changed.
            if (_services.SelectedItems.ToArray().Length == 0)
                return;

            NDFormPage formPage = ndPagesContainer.FormPage;
            FrameworkElement focusedItem = _services.FocusedItem;

            RegisterUndo(string.Format(Properties.Resources.UndoResizeControl1, element.GetType().Name), null, null, OnUndoRedoSetControlSize,
                new UndoRedoData(formPage, element, oldSize), OnUndoRedoSetControlSize, new UndoRedoData(formPage, element, new Size(element.Width, element.Height)));
            IsModified = true;
        }

        private void OnUndoRedoSetControlSize(UndoRedoData data)
        {
            NDFormPage page = data[0] as NDFormPage;
            FrameworkElement item = data[1] as FrameworkElement;
            Size size = (Size)data[2];

            SetCurrentPage(page);

            // Focuses the item without clearing the selection before its Width and Height are set
            // back.
            _services.SetFocusItem(item, false);

            BeginPropsUpdate();
            item.Width = size.Width;
            item.Height = size.Height;
            EndPropsUpdate();

            IsModified = data.IsModified;
        }

        #endregion

        #region Page Format Undo Redo Support

        internal void RegisterUndoSetPagesSize(NDFormPagesContainer.PageFormat newFormat)
        {
            List<NDFormPagesContainer.PageFormat> pageOldFormats = new List<NDFormPagesContainer.PageFormat>(1);
            // One format is recorded per page in container order; the undo handler pairs them with
            // the pages by index.
            foreach (NDFormPage page in ndPagesContainer.Children)
            {
                pageOldFormats.Add(NDFormPagesContainer.PageFormat.FromSize(page.Width, page.Height));
            }
            // With no pages nothing is recorded and IsModified is unchanged; otherwise the do
            // handler applies newFormat immediately.
            if (pageOldFormats.Count > 0)
            {
                RegisterUndo(Properties.Resources.UndoSetPagesSize, OnDoRedoSetPagesSize, new UndoRedoData(newFormat), OnUndoSetPagesSize,
                    new UndoRedoData(pageOldFormats), OnDoRedoSetPagesSize, new UndoRedoData(newFormat));
                IsModified = true;
            }
        }

        private void OnDoRedoSetPagesSize(UndoRedoData data)
        {
            NDFormPagesContainer.PageFormat format = data[0] as NDFormPagesContainer.PageFormat;

            BeginPropsUpdate();
            SetPagesSize(format);
            EndPropsUpdate();
            IsModified = data.IsModified;
        }

        private void OnUndoSetPagesSize(UndoRedoData data)
        {
            List<NDFormPagesContainer.PageFormat> oldFormat = (List<NDFormPagesContainer.PageFormat>)data[0];

            BeginPropsUpdate();

            for (int i = 0; i < ndPagesContainer.Children.Count; i++)
            {
                UIElement pageContainer = ndPagesContainer.Children[i];
                // oldFormat[i] is matched to the page now at position i, so this assumes the page
                // count and order are the same as when the action was recorded.
                NDFormPagesContainer.PageFormat format = oldFormat[i];

                pageContainer.SetValue(FrameworkElement.WidthProperty, format.Width);
                pageContainer.SetValue(FrameworkElement.HeightProperty, format.Height);

                // Only a visible page is prepared for editing again; hidden pages just get their
                // sizes back.
                if (pageContainer.Visibility == Visibility.Visible)
                {
                    PreparePageForEdit((NDFormPage)pageContainer, false);
                }
            }
            EndPropsUpdate();

            IsModified = data.IsModified;
        }

        private void SetPagesSize(NDFormPagesContainer.PageFormat format)
        {
            foreach (FrameworkElement pageContainer in ndPagesContainer.Children)
            {
                pageContainer.Width = format.Width;
                pageContainer.Height = format.Height;
            }

            // Every page gets the same size, but only the current page is prepared for editing
            // again.
            PreparePageForEdit(ndPagesContainer.FormPage, false);
            ShowCurrentPageInfo();

            // The page properties are shown only when no control has focus, so a focused control's
            // property view is left alone.
            if (_services.FocusedItem == null)
                ShowCurrentPageProperties();
        }

        #endregion

        #region Move controls Undo Redo Support

        internal void RegisterUndoMoveControls(double offsetX, double offsetY,
            IDesignControlsContainer newContainer)
        {
            // Each item carries the element's location info, which undo hands to MoveReverse
            // together with the negated offsets.
            IList<ControlLocationInfo> controlOffsets = _services.GetClientSelectedMappedItems(false);
            if (controlOffsets.Count == 0)
                return;

            NDFormPage formPage = ndPagesContainer.FormPage;
            FrameworkElement focusedItem = _services.FocusedItem;

            if (newContainer?.GetActiveDesignerLayer() != null)
            {
                // When the target has a designer layer and every moved item is itself a container,
                // the method returns. No action is recorded and nothing is moved, because the move
                // would only happen in the do handler.
                if (controlOffsets.All(e => e.Element is IDesignControlsContainer))
                {
                    // Нельзя перемещать контейнер с нулевыми смещениями в другой контейнер,
                    // так как на следующей отрисовке между смещаемой и принимающей панелями возникает конфликт.
                    // Причем иногда исключение при этом глотается без вывода сообщения.
                    return;
                }
            }

            string actionName = controlOffsets.Count == 1 ? string.Format(Properties.Resources.UndoMoveControl1, controlOffsets[0].GetType().Name,
                controlOffsets[0]) : string.Format(Properties.Resources.UndoMoveControls, controlOffsets.Count);
            // The do side carries the target container and moves through MoveSelected. The undo
            // side has no container slot and calls MoveReverse with -offsetX and -offsetY.
            RegisterUndo(actionName, OnDoRedoMoveControls, new UndoRedoData(formPage, controlOffsets, focusedItem, offsetX, offsetY, newContainer),
                OnUndoMoveControls, new UndoRedoData(formPage, controlOffsets, focusedItem, -offsetX, -offsetY),
                null, null);
            IsModified = true;
        }

        private void OnDoRedoMoveControls(UndoRedoData data)
        {
            NDFormPage formPage = data[0] as NDFormPage;
            IList<ControlLocationInfo> items = data[1] as IList<ControlLocationInfo>;
            FrameworkElement focusedItem = data[2] as FrameworkElement;
            double offsetX = (double)data[3];
            double offsetY = (double)data[4];
            var newContainer = data[5] as IDesignControlsContainer;

            // The recorded items are re-selected before moving because MoveSelected acts on the
            // current selection.
            if (items != null)
            {
                SetCurrentPage(formPage);
                _services.SetSelected(items.Select(e => e.Element), false);
                _services.SetFocusItem(focusedItem, true);
            }

            _services.MoveSelected(offsetX, offsetY, newContainer);
            this.IsModified = data.IsModified;
        }

        private void OnUndoMoveControls(UndoRedoData data)
        {
            NDFormPage formPage = data[0] as NDFormPage;
            IList<ControlLocationInfo> items = data[1] as IList<ControlLocationInfo>;
            FrameworkElement focusedItem = data[2] as FrameworkElement;
            double offsetX = (double)data[3];
            double offsetY = (double)data[4];

            if (items != null)
            {
                SetCurrentPage(formPage);
                _services.SetSelected(items.Select(e => e.Element), false);
                _services.SetFocusItem(focusedItem, true);
            }

            _services.MoveReverse(items, offsetX, offsetY);
            this.IsModified = data.IsModified;
        }

        #endregion

        #region Swap controls Undo Redo support

        private void RegisterUndoSwapControls(Dictionary<FrameworkElement, FrameworkElement> controlPairs)
        {
            // The loop body runs at most once. It takes the first pair for the type names in the
            // action name and registers one action for every pair, so an empty dictionary
            // registers nothing.
            foreach (KeyValuePair<FrameworkElement, FrameworkElement> pair in controlPairs)
            {
                string sourceTypeName = pair.Key.GetType().Name;
                string newTypeName = pair.Value.GetType().Name;
                string actionName = controlPairs.Count == 1 ? string.Format(Properties.Resources.UndoSwapControl1, pair.Key.Name, sourceTypeName, newTypeName) : string.Format(Properties.Resources.UndoSwapControls, controlPairs.Count, sourceTypeName, newTypeName);

                NDFormPage page = ndPagesContainer.FormPage;
                FrameworkElement[] selectedItems = this._services.SelectedItems.ToArray();
                // Keys and Values of the same Dictionary enumerate in matching order, so
                // sourceItems[i] and newItems[i] form a pair.
                FrameworkElement[] sourceItems = controlPairs.Keys.ToArray();
                FrameworkElement[] newItems = controlPairs.Values.ToArray();
                FrameworkElement nextFocus = _services.FocusedItem;
                FrameworkElement focusedItem;
                // If the focused control is being replaced, the focus moves to its replacement;
                // otherwise it goes to the first new control. Undo gives back the original focus
                // instead.
                if (nextFocus == null || !controlPairs.TryGetValue(nextFocus, out focusedItem))
                {
                    focusedItem = newItems[0];
                }

                // The do data has no page, so it swaps on the page that is current now; undo and
                // redo carry the page. Slot 1 (the selection) is stored but never read by the
                // handler.
                RegisterUndo(actionName, OnDoUndoRedoSwapControls, new UndoRedoData(null, null, sourceItems, newItems, focusedItem),
                    OnDoUndoRedoSwapControls, new UndoRedoData(page, selectedItems, newItems, sourceItems, nextFocus),
                    OnDoUndoRedoSwapControls, new UndoRedoData(page, null, sourceItems, newItems, focusedItem));
                IsModified = true;

                return;
            }
        }

        private void OnDoUndoRedoSwapControls(UndoRedoData data)
        {
            NDFormPage page = data[0] as NDFormPage;
            FrameworkElement[] fromItems = data[2] as FrameworkElement[];
            FrameworkElement[] toItems = data[3] as FrameworkElement[];
            FrameworkElement focusElement = data[4] as FrameworkElement;

            if (page != null)
                SetCurrentPage(page);

            _services.DeselectAll(null);

            // Each old control is unregistered, removed from its panel and replaced at the same
            // index in the same panel by its partner, which gets the focus flag only if it is the
            // recorded focus element.
            for (int i = 0; i < fromItems.Length; i++)
            {
                FrameworkElement item = fromItems[i];
                _services.Unregister(item);

                // Both the old control and its replacement must sit in a Panel for this swap.
                Panel parent = item.Parent as Panel;
                int index = parent.Children.IndexOf(item);
                parent.Children.RemoveAt(index);
                ReportOutlineRemove(parent, index);

                PlaceControlOnForm(toItems[i], parent, focusElement == toItems[i], index);
            }

            this.IsModified = data.IsModified;
        }

        #endregion

        #region Property Changes Undo Redo Support

        internal void RegisterUndoSetProp(object element, string propName, object oldValue)
        {
            // Changes made while _isUndoRedoPropSet is set are ignored, as are null elements.
            if (element == null || _isUndoRedoPropSet)
                return;

            NDFormPage formPage = ndPagesContainer.FormPage;
            string actionName = string.Format(Properties.Resources.UndoSetProp, propName, element.GetType().Name);
            // The new value is read from the element now, so the caller must report the change
            // after setting it, and pass only the old value.
            object newValue = TypeHelper.GetPropertyValue(element, propName);
            RegisterUndo(actionName, null, null, OnUndoRedoSetProperty,
                new UndoRedoData(formPage, element, propName, oldValue), OnUndoRedoSetProperty,
                new UndoRedoData(formPage, element, propName, newValue)
            );

            // The names cache follows a rename at once; the handler below makes the same update on
            // undo and redo.
            if (propName == "Name")
                _services.NamesCache.Change((string)oldValue, (string)newValue);

            IsModified = true;
        }

        private void OnUndoRedoSetProperty(UndoRedoData data)
        {
            NDFormPage page = data[0] as NDFormPage;
            FrameworkElement item = data[1] as FrameworkElement;
            string propName = (string)data[2];

            SetCurrentPage(page);
            _services.DeselectAll(null);
            _services.SetFocusItem(item, false);

            // When slot 1 is not a FrameworkElement, the property is looked up and set on the page
            // property proxy instead.
            PropertyDescriptor prop = item != null ? TypeHelper.GetPropertyDescriptor(item, propName) : TypeHelper.GetPropertyDescriptor(_pagePropsProxy, propName);
            if (prop != null)
            {
                // The cache is moved from the item's current name to the value about to be
                // written, before the value is set.
                if (propName == "Name")
                    _services.NamesCache.Change(item.Name, (string)data[3]);

                BeginPropsUpdate();
                if (item != null)
                    prop.SetValue(item, data[3]);
                else
                    prop.SetValue(_pagePropsProxy, data[3]);
                EndPropsUpdate();

                // IsModified is copied only when the property was found; otherwise the handler
                // changes nothing.
                this.IsModified = data.IsModified;
            }
        }

        internal void RegisterUndoSetPropMulti(string propName, PropertyChange[] propChanges)
        {
            if (propChanges == null || propChanges.Length == 0 || _isUndoRedoPropSet)
                return;

            NDFormPage formPage = ndPagesContainer.FormPage;
            string actionName = string.Format(Properties.Resources.UndoSetPropMulti, propName, propChanges.Length);
            PropertyChange[] newChanges = new PropertyChange[propChanges.Length];
            for (int i = 0; i < propChanges.Length; i++)
            {
                // The redo entries store the current values in the same OldValue field, because
                // the handler writes OldValue for both directions. Undo writes the caller's
                // original values, and redo writes these.
                newChanges[i] = new PropertyChange(propChanges[i].Instance, TypeHelper.GetPropertyValue(propChanges[i].Instance, propName));
            }

            FrameworkElement focusedItem = _services.FocusedItem;
            FrameworkElement[] selectedElements = _services.SelectedItems.ToArray();
            RegisterUndo(actionName, null, null, OnUndoRedoSetPropertyMulti,
                new UndoRedoData(formPage, propName, propChanges, focusedItem, selectedElements), OnUndoRedoSetPropertyMulti,
                new UndoRedoData(formPage, propName, newChanges, focusedItem, selectedElements)
            );
            IsModified = true;
        }

        private void OnUndoRedoSetPropertyMulti(UndoRedoData data)
        {
            NDFormPage page = data[0] as NDFormPage;
            string propName = (string)data[1];
            PropertyChange[] changes = data[2] as PropertyChange[];
            FrameworkElement focusedItem = data[3] as FrameworkElement;
            FrameworkElement[] selectedElements = data[4] as FrameworkElement[];

            SetCurrentPage(page);
            // The selection and focus saved at registration are restored before any value is
            // written.
            _services.SetSelected(selectedElements, false);
            _services.SetFocusItem(focusedItem, true);

            BeginPropsUpdate();
            foreach (PropertyChange change in changes)
            {
                FrameworkElement item = change.Instance as FrameworkElement;
                // Instances that are not FrameworkElements fall back to the page property proxy,
                // as in the single-property handler.
                var prop = item != null ? TypeHelper.GetPropertyDescriptor(item, propName) : TypeHelper.GetPropertyDescriptor(_pagePropsProxy, propName);
                if (prop != null)
                {
                    if (item != null)
                        prop.SetValue(item, change.OldValue);
                    else
                        prop.SetValue(_pagePropsProxy, change.OldValue);
                }
            }
            EndPropsUpdate();
            ShowProperties(focusedItem);
            this.IsModified = data.IsModified;
        }

        internal void RegisterUndoSetPropMultiEx(string propertyTitle, PropertyChangeEx[] changes)
        {
            if (changes == null || changes.Length == 0 || _isUndoRedoPropSet)
                return;

            NDFormPage formPage = ndPagesContainer.FormPage;
            FrameworkElement focusedItem = _services.FocusedItem;
            string actionName = string.Format(Properties.Resources.UndoSetPropMulti, propertyTitle, changes.Length);
            PropertyChangeEx[] newChanges = new PropertyChangeEx[changes.Length];
            for (int i = 0; i < changes.Length; i++)
            {
                // Each redo entry comes from PropertyChangeEx.FromChangeEx; like the multi
                // version, the handler writes each entry's OldValue under its own PropertyName.
                newChanges[i] = PropertyChangeEx.FromChangeEx(changes[i]);
            }
            RegisterUndo(actionName, null, null, OnUndoRedoSetPropertyMultiEx,
                new UndoRedoData(formPage, focusedItem, changes), OnUndoRedoSetPropertyMultiEx,
                new UndoRedoData(formPage, focusedItem, newChanges)
            );
            IsModified = true;
        }

        private void OnUndoRedoSetPropertyMultiEx(UndoRedoData data)
        {
            NDFormPage page = data[0] as NDFormPage;
            FrameworkElement focusedItem = data[1] as FrameworkElement;
            var changes = data[2] as PropertyChangeEx[];

            SetCurrentPage(page);
            // The selection is rebuilt from the changed instances, and the focus comes from the
            // recorded control.
            _services.SetSelected(changes.Select(p => p.Instance as FrameworkElement), false);
            _services.SetFocusItem(focusedItem, true);

            BeginPropsUpdate();
            foreach (PropertyChangeEx change in changes)
            {
                FrameworkElement item = change.Instance as FrameworkElement;
                PropertyDescriptor prop = TypeHelper.GetPropertyDescriptor(item, change.PropertyName);
                if (prop != null)
                {
                    // Unlike the multi version there is no page-proxy fallback: a change whose
                    // instance is not a FrameworkElement is skipped.
                    if (item != null)
                        prop.SetValue(item, change.OldValue);
                }
            }
            EndPropsUpdate();
            ShowProperties(focusedItem);
            this.IsModified = data.IsModified;
        }

        #endregion
    }
}
