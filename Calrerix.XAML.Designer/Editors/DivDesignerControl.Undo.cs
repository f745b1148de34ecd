/*
 * Implements the designer's undo and redo handlers. Each Register method captures what a step
 * needs into UndoRedoData, such as the current page, selection, focus, old and new values or
 * positions, and passes it to RegisterUndo with one handler per direction. Each handler reads back
 * the same positional slots by index. Handlers first switch to the recorded page and restore
 * selection and focus through _services, then apply the change between BeginPropsUpdate and
 * EndPropsUpdate. Registration sets IsModified to true, while most handlers copy the modified
 * state stored in the step's data. The forward handler is null when the caller has already applied
 * the change, as with property edits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.ComponentModel;

using Calrerix.Forms.Silverlight.Controls;
using Calrerix.Controls.Design;
using Calrerix.Studio.Core;
using Calrerix.Studio.Core.Designers;
using Calrerix.Studio.Core.UndoRedo;
using Calrerix.XAML.Designer.Properties;

namespace Calrerix.XAML.Designer.Editors
{
    public partial class DivDesignerControl
    {
        #region Undo: Set Pages Size
        /// <summary>
        /// Restores a per-page size list: formats is indexed in step with
        /// ndPagesContainer.Children, so it must hold at least one entry per page. Sizes are
        /// applied with SetValue on WidthProperty and HeightProperty. Only pages that are currently
        /// visible are prepared for editing again; hidden pages just take the new size.
        /// </summary>
        private void OnUndoSetPagesSize(UndoRedoData data)
        {
            List<NDFormPagesContainer.PageFormat> formats = (List<NDFormPagesContainer.PageFormat>)data[0];
            BeginPropsUpdate();
            for (int i = 0; i < ndPagesContainer.Children.Count; i++)
            {
                UIElement pageElement = ndPagesContainer.Children[i];
                NDFormPagesContainer.PageFormat format = formats[i];
                pageElement.SetValue(WidthProperty, format.Width);
                pageElement.SetValue(HeightProperty, format.Height);

                if (pageElement.Visibility == Visibility.Visible)
                {
                    PreparePageForEdit((NDFormPage)pageElement, false);
                }
            }
            EndPropsUpdate();

            // Copies the modified flag stored with the step rather than setting it to true, so the
            // flag follows the state recorded for this step.
            IsModified = data.IsModified;
        }

        /// <summary>
        /// Applies one format to every page in the container but prepares only the current FormPage
        /// for editing, then refreshes the page info. Page properties are shown only when no
        /// control has focus, so a focused control keeps its property view.
        /// </summary>
        private void SetPagesSize(NDFormPagesContainer.PageFormat format)
        {
            foreach (FrameworkElement pageElement in ndPagesContainer.Children)
            {
                pageElement.Width = format.Width;
                pageElement.Height = format.Height;
            }
            PreparePageForEdit(ndPagesContainer.FormPage, false);

            ShowCurrentPageInfo();
            if (_services.FocusedItem == null)
            {
                ShowCurrentPageProperties();
            }
        }

        /// <summary>
        /// Must be called before the page size changes: format is read from the current page's size
        /// and becomes the undo target, while newFormat is the forward and redo value. Both steps
        /// target only the current FormPage, even though SetPagesSize resizes every page.
        /// </summary>
        internal void RegisterUndoSetPageSize(NDFormPagesContainer.PageFormat newFormat)
        {
            NDFormPagesContainer.PageFormat format = NDFormPagesContainer.PageFormat.FromSize(ndPagesContainer.FormPage.Width, ndPagesContainer.FormPage.Height);
            RegisterUndo(Properties.Resources.UndoSetPagesSize,
                OnDoUndoRedoSetPageSize, new UndoRedoData(ndPagesContainer.FormPage, newFormat),
                OnDoUndoRedoSetPageSize, new UndoRedoData(ndPagesContainer.FormPage, format));

            IsModified = true;
        }

        /// <summary>
        /// Shared by both directions: slot 0 is the page and slot 1 the format to apply. The page
        /// is resized and prepared inside a props update and then made current, so the view lands
        /// on the page that changed.
        /// </summary>
        protected void OnDoUndoRedoSetPageSize(UndoRedoData data)
        {
            NDFormPage page = data[0] as NDFormPage;
            NDFormPagesContainer.PageFormat format = data[1] as NDFormPagesContainer.PageFormat;
            BeginPropsUpdate();
            page.Width = format.Width;
            page.Height = format.Height;
            PreparePageForEdit(page, false);
            SetCurrentPage(page);
            EndPropsUpdate();
        }
        #endregion

        #region Undo: Move Controls
        /// <summary>
        /// Registers moving the selected controls into newParent, starting at startIndex. The
        /// target container and panel are dropped from the selection so a control is never moved
        /// into itself. If nothing remains, no step is registered and IsModified is left untouched.
        /// </summary>
        internal void RegisterUndoMoveControls(ContainerPanelInfo newParent, int startIndex)
        {
            if (newParent == null)
            {
                throw new ArgumentNullException("newParent");
            }
            IList<ControlLocationInfo> controlsToMove = _services.GetClientSelectedItemsWithMapping(false);
            // Walks backwards so RemoveAt does not shift entries that are still to be checked.
            for (int i = controlsToMove.Count - 1; i >= 0; i--)
            {
                if (controlsToMove[i].Element == newParent.Container || controlsToMove[i].Element == newParent.Panel)
                {
                    controlsToMove.RemoveAt(i);
                }
            }

            if (controlsToMove.Count > 0)
            {
                // Sorts by ChildIndex, then groups by Parent, so each parent's controls stay
                // together in ascending child order. Example: A in P at 3, B in Q at 0 and C in P
                // at 1 give P: C, A and Q: B. Undo reinserts in this order, so each control goes
                // back to its recorded index after its lower-indexed siblings are already back.
                var treeOrderedControls = controlsToMove.OrderBy(cli => cli.ChildIndex).GroupBy(cli => cli.Parent).ToDictionary(g => g.Key, g2 => g2.Select(ci => ci)).SelectMany(p => p.Value).ToList();
                FrameworkElement focusedElement = _services.FocusedItem;
                NDFormPage page = ndPagesContainer.FormPage;
                // A single-control title names the type and the control; otherwise the title uses
                // the count.
                string undoTitle = (treeOrderedControls.Count == 1) ? 
                    String.Format(Properties.Resources.UndoMoveControl1, treeOrderedControls[0].Element.GetType().Name, treeOrderedControls[0].Element.Name) :
                    String.Format(Properties.Resources.UndoMoveControls, treeOrderedControls.Count);
                // The forward data holds the page, target, controls, start index and focus. The
                // undo data reuses the same ControlLocationInfo list, whose Parent and ChildIndex
                // are the positions recorded before the move.
                RegisterUndo(undoTitle,
                    OnDoRedoMoveControls, new UndoRedoData(page, newParent, treeOrderedControls, startIndex, focusedElement),
                    OnUndoMoveControls, new UndoRedoData(page, treeOrderedControls, focusedElement));
                IsModified = true;
            }
        }

        /// <summary>
        /// Slot order: page, target ContainerPanelInfo, controls, start index, focused element.
        /// newParent is not null-checked here because registration rejects null.
        /// </summary>
        private void OnDoRedoMoveControls(UndoRedoData data)
        {
            NDFormPage page = data[0] as NDFormPage;
            ContainerPanelInfo newParent = data[1] as ContainerPanelInfo;
            IEnumerable<ControlLocationInfo> controlsToMove = data[2] as IEnumerable<ControlLocationInfo>;
            int startIndex = (int)data[3];
            FrameworkElement focusedElement = data[4] as FrameworkElement;
            if (page != null)
            {
                SetCurrentPage(page);
            }
            _services.DeselectAll(null);
            if (controlsToMove != null)
            {
                BeginPropsUpdate();
                foreach (ControlLocationInfo cli in controlsToMove)
                {
                    _services.MoveControl(newParent.Container, newParent.Panel, cli.Element, startIndex);
                    _services.Select(cli.Element, false);
                    // A non-negative startIndex is advanced after each move so the controls land
                    // on consecutive positions in list order; for example, 2 gives 2, 3, 4 for
                    // three controls. A negative value is passed unchanged to every move.
                    if (startIndex >= 0)
                    {
                        ++startIndex;
                    }
                }
                EndPropsUpdate();
                // Focus returns to the element that was focused at registration, whether or not it
                // was among the moved controls.
                _services.SetFocusItem(focusedElement, true, true);
            }

            IsModified = data.IsModified;
        }

        /// <summary>
        /// Puts every control back under its recorded Parent at its recorded ChildIndex, passing no
        /// container, then reselects the moved set and restores focus. With no control list it only
        /// clears the selection.
        /// </summary>
        private void OnUndoMoveControls(UndoRedoData data)
        {
            NDFormPage page = data[0] as NDFormPage;
            IList<ControlLocationInfo> controlsToMove = data[1] as IList<ControlLocationInfo>;
            FrameworkElement focusedElement = data[2] as FrameworkElement;
            if (page != null)
            {
                SetCurrentPage(page);
            }
            if (controlsToMove != null)
            {
                _services.DeselectAll(null);
                BeginPropsUpdate();
                foreach (ControlLocationInfo cli in controlsToMove)
                {
                    _services.MoveControl(null, cli.Parent, cli.Element, cli.ChildIndex);
                }
                EndPropsUpdate();
                _services.SetSelected(controlsToMove.Select(e => e.Element), false);
                _services.SetFocusItem(focusedElement, true, true);
            }
            else
            {
                _services.DeselectAll(null);
            }

            IsModified = data.IsModified;
        }
        #endregion

        #region Undo: Shift Controls
        /// <summary>
        /// Registers shifting selected siblings by offset positions within one panel. Only selected
        /// controls whose parent is the focused item's Panel take part, and nothing is registered
        /// if that parent is not a Panel. All three steps share the same list.
        /// </summary>
        internal void RegisterUndoShiftControls(int offset)
        {
            IList<ControlLocationInfo> controlsToMove = _services.GetClientSelectedItemsWithMapping(false);
            if (controlsToMove.Count > 0)
            {
                FrameworkElement focusedElement = _services.FocusedItem;
                Panel parent = focusedElement.Parent as Panel;
                if (parent == null)
                    return;
                var parentControls = controlsToMove.Where(e => e.Parent == parent).ToList();
                NDFormPage page = ndPagesContainer.FormPage;
                string undoTitle = parentControls.Count == 1 ? 
                    String.Format(Properties.Resources.UndoMoveControl1, parentControls[0].Element.GetType().Name, parentControls[0].Element?.Name) :
                    String.Format(Properties.Resources.UndoMoveControls, parentControls.Count);
                // Three handler and data pairs: the forward step carries a null page so it does
                // not switch pages, undo shifts by -offset, and redo shifts by offset again.
                RegisterUndo(undoTitle,
                    OnUndoRedoShiftControls, new UndoRedoData(null, parentControls, offset, focusedElement),
                    OnUndoRedoShiftControls, new UndoRedoData(page, parentControls, -offset, focusedElement),
                    OnUndoRedoShiftControls, new UndoRedoData(page, parentControls, offset, focusedElement));
                IsModified = true;
            }
        }

        /// <summary>
        /// Slot order: page, controls, offset, focused element. A null page leaves the current page
        /// as it is.
        /// </summary>
        private void OnUndoRedoShiftControls(UndoRedoData data)
        {
            NDFormPage page = data[0] as NDFormPage;
            IList<ControlLocationInfo> controlsToMove = data[1] as IList<ControlLocationInfo>;
            int offset = (int)data[2];
            FrameworkElement focusedElement = data[3] as FrameworkElement;
            if (page != null)
            {
                SetCurrentPage(page);
            }
            if (controlsToMove != null)
            {
                // Controls are shifted starting from the end they move toward, so a moving control
                // never has to pass a selected sibling that has not moved yet. Example: with
                // controls selected at 2 and 3 and an offset of +1, the control at 3 goes to 4
                // first, then the one at 2 goes to 3.
                var orderedControls = offset >= 0 ? controlsToMove.OrderByDescending(e => e.ChildIndex) : controlsToMove.OrderBy(e => e.ChildIndex);
                BeginPropsUpdate();
                foreach (var cli in orderedControls)
                {
                    // Called before each shift, since the positions in the shared list go stale
                    // after every shift, both in this loop and in earlier undo or redo steps.
                    cli.UpdateChildIndex();
                    _services.ShiftChildControl(cli, offset);
                }
                EndPropsUpdate();
                _services.SetSelected(controlsToMove.Select(e => e.Element), false);
                _services.SetFocusItem(focusedElement, true, true);
            }
            else
            {
                _services.DeselectAll(null);
            }

            IsModified = data.IsModified;
        }
        #endregion

        #region Undo: Swap Controls
        /// <summary>
        /// Registers replacing each key control with its value control as one step. The Keys and
        /// Values of one dictionary enumerate in matching order, so removedElements[i] pairs with
        /// newElements[i]. The loop exits after its first pass, so the first pair supplies the type
        /// names in the title, and an empty dictionary registers nothing.
        /// </summary>
        private void RegisterUndoSwapControls(Dictionary<FrameworkElement, FrameworkElement> controlPairs)
        {
            foreach (var entry in controlPairs)
            {
                string oldTypeName = entry.Key.GetType().Name;
                string newTypeName = entry.Value.GetType().Name;
                string undoTitle = (controlPairs.Count == 1) ?
                    String.Format(Properties.Resources.UndoSwapControl1, entry.Key.Name, oldTypeName, newTypeName) :
                    String.Format(Properties.Resources.UndoSwapControls, controlPairs.Count, oldTypeName, newTypeName);
                NDFormPage page = ndPagesContainer.FormPage;
                FrameworkElement[] oldElements = _services.SelectedControls;
                FrameworkElement[] removedElements = controlPairs.Keys.ToArray<FrameworkElement>();
                FrameworkElement[] newElements = controlPairs.Values.ToArray<FrameworkElement>();
                FrameworkElement focusedElement = _services.FocusedItem;
                FrameworkElement newFocusedElement = null;
                // After the swap, focus goes to the replacement of the focused control. It goes to
                // the first new control when nothing was focused or the focused control is not
                // being replaced.
                if (focusedElement == null || !controlPairs.TryGetValue(focusedElement, out newFocusedElement))
                {
                    newFocusedElement = newElements[0];
                }
                // Slot 2 holds the controls to take out and slot 3 their replacements at the same
                // index. Forward and redo remove the originals and insert the new controls, while
                // undo does the reverse and refocuses the control that was originally focused. The
                // forward step carries a null page so it stays on the current page.
                RegisterUndo(undoTitle,
                    OnDoUndoRedoSwapControls, new UndoRedoData(null, null, removedElements, newElements, newFocusedElement),
                    OnDoUndoRedoSwapControls, new UndoRedoData(page, oldElements, newElements, removedElements, focusedElement),
                    OnDoUndoRedoSwapControls, new UndoRedoData(page, null, removedElements, newElements, newFocusedElement));
                IsModified = true;
                return;
            }
        }

        /// <summary>
        /// Each old element must sit directly in a Panel, and slots 2 and 3 must have equal length.
        /// Each old element is unregistered, reported to the outline while its index is still
        /// valid, and removed. Its replacement is then placed in the same parent at that index, so
        /// sibling order is kept.
        /// </summary>
        private void OnDoUndoRedoSwapControls(UndoRedoData data)
        {
            NDFormPage page = data[0] as NDFormPage;
            FrameworkElement[] oldElements = data[2] as FrameworkElement[];
            FrameworkElement[] newElements = data[3] as FrameworkElement[];
            FrameworkElement focusedElement = data[4] as FrameworkElement;
            if (page != null)
            {
                SetCurrentPage(page);
            }
            _services.DeselectAll(null);
            for (int i = 0; i < oldElements.Length; i++)
            {
                FrameworkElement oldElement = oldElements[i];
                _services.Unregister(oldElement);
                Panel parent = oldElement.Parent as Panel;
                int index = parent.Children.IndexOf(oldElement);
                ReportOutlineRemove(parent, index);
                parent.Children.RemoveAt(index);
                PlaceControlOnForm(newElements[i], parent, newElements[i] == focusedElement, index, false);
            }

            IsModified = data.IsModified;
        }
        #endregion

        #region Undo: Set Prop
        /// <summary>
        /// Called after the property has already changed: oldValue comes from the caller and the
        /// new value is read back from element now, which is why no forward handler is given.
        /// Nothing is recorded for a null element or while _isUndoRedoPropSet is set.
        /// </summary>
        internal void RegisterUndoSetProp(object element, string propName, object oldValue)
        {
            if (element != null && !_isUndoRedoPropSet)
            {
                NDFormPage page = ndPagesContainer.FormPage;
                string undoTitle = String.Format(Properties.Resources.UndoSetProp, propName, element.GetType().Name);
                object newValue = TypeHelper.GetPropertyValue(element, propName);
                RegisterUndo(undoTitle, null, null,
                    OnUndoRedoSetProperty, new UndoRedoData(page, element, propName, oldValue),
                    OnUndoRedoSetProperty, new UndoRedoData(page, element, propName, newValue));
                // Renames are mirrored in the names cache straight away, from the old name to the
                // current one.
                if (propName == "Name")
                {
                    _services.NamesCache.Change((string)oldValue, (string)newValue);
                }
                IsModified = true;
            }
        }

        /// <summary>
        /// Slot order: page, element, property name, value to apply. An instance that is not a
        /// FrameworkElement reads as null here, and the value is then applied through
        /// _pagePropsProxy. When no descriptor is found, nothing is applied and IsModified is not
        /// updated.
        /// </summary>
        private void OnUndoRedoSetProperty(UndoRedoData data)
        {
            NDFormPage page = data[0] as NDFormPage;
            FrameworkElement element = data[1] as FrameworkElement;
            string propName = (string)data[2];
            SetCurrentPage(page);
            _services.SetFocusItem(element, false, true);
            PropertyDescriptor pd = (element != null) ? TypeHelper.GetPropertyDescriptor(element, propName) : TypeHelper.GetPropertyDescriptor(_pagePropsProxy, propName);
            if (pd != null)
            {
                // Moves the cache entry from the element's current name to the name being
                // restored, before the value is set.
                if (propName == "Name")
                {
                    _services.NamesCache.Change(element.Name, (string)data[3]);
                }
                BeginPropsUpdate();
                if (element != null)
                {
                    pd.SetValue(element, data[3]);
                }
                else
                {
                    pd.SetValue(_pagePropsProxy, data[3]);
                }
                EndPropsUpdate();
                IsModified = data.IsModified;
            }
        }
        #endregion

        #region Undo: Set Prop Multi
        /// <summary>
        /// Registers one step for setting propName on several instances. propChanges must hold each
        /// instance with its value from before the edit, while the after-edit values are read from
        /// the instances now, so this runs after the edit. Focus and the full selection are
        /// captured so that both directions restore them.
        /// </summary>
        internal void RegisterUndoSetPropMulti(string propName, PropertyChange[] propChanges)
        {
            if (propChanges != null && propChanges.Length > 0 && !_isUndoRedoPropSet)
            {
                NDFormPage page = ndPagesContainer.FormPage;
                string undoTitle = String.Format(Properties.Resources.UndoSetPropMulti, propName, propChanges.Length);
                PropertyChange[] newChanges = new PropertyChange[propChanges.Length];
                for (int i = 0; i < propChanges.Length; i++)
                {
                    newChanges[i] = new PropertyChange(propChanges[i].Instance,
                        TypeHelper.GetPropertyValue(propChanges[i].Instance, propName));
                }
                FrameworkElement focusedElement = _services.FocusedItem;
                FrameworkElement[] selectedItems = _services.SelectedItems.ToArray();
                RegisterUndo(undoTitle, null, null,
                    OnUndoRedoSetPropertyMulti, new UndoRedoData(page, propName, propChanges, focusedElement, selectedItems),
                    OnUndoRedoSetPropertyMulti, new UndoRedoData(page, propName, newChanges, focusedElement, selectedItems));
                IsModified = true;
            }
        }

        /// <summary>
        /// Restores the captured page, selection and focus, then writes each entry's OldValue,
        /// which holds the value this direction restores. Entries whose instance is not a
        /// FrameworkElement are skipped.
        /// </summary>
        private void OnUndoRedoSetPropertyMulti(UndoRedoData data)
        {
            NDFormPage page = data[0] as NDFormPage;
            string propName = (string)data[1];
            PropertyChange[] changes = data[2] as PropertyChange[];
            FrameworkElement focusedElement = data[3] as FrameworkElement;
            FrameworkElement[] selectedItems = data[4] as FrameworkElement[];
            SetCurrentPage(page);
            _services.SetSelected(selectedItems, false);
            _services.SetFocusItem(focusedElement, true, true);
            BeginPropsUpdate();
            foreach (var propChange in changes)
            {
                FrameworkElement element = propChange.Instance as FrameworkElement;
                PropertyDescriptor pd = (element != null) ? TypeHelper.GetPropertyDescriptor(element, propName) : TypeHelper.GetPropertyDescriptor(_pagePropsProxy, propName);
                if (pd != null && element != null)
                {
                    pd.SetValue(element, propChange.OldValue);
                }
            }
            EndPropsUpdate();
            IsModified = data.IsModified;
        }
        #endregion

        #region Undo: Set Prop Multi Ex
        /// <summary>
        /// Like RegisterUndoSetPropMulti, but each PropertyChangeEx names its own property, so one
        /// step can cover different properties. The redo array is built entry by entry with
        /// PropertyChangeEx.FromChangeEx. Only the focused item is captured, not the selection.
        /// </summary>
        internal void RegisterUndoSetPropMultiEx(string propertyTitle, PropertyChangeEx[] changes)
        {
            if (changes != null && changes.Length > 0 && !_isUndoRedoPropSet)
            {
                NDFormPage page = ndPagesContainer.FormPage;
                FrameworkElement focusedElement = _services.FocusedItem;
                string undoTitle = String.Format(Properties.Resources.UndoSetPropMulti, propertyTitle, changes.Length);
                PropertyChangeEx[] newChanges = new PropertyChangeEx[changes.Length];
                for (int i = 0; i < changes.Length; i++)
                {
                    newChanges[i] = PropertyChangeEx.FromChangeEx(changes[i]);
                }
                RegisterUndo(undoTitle, null, null,
                    OnUndoRedoSetPropertyMultiEx, new UndoRedoData(page, focusedElement, changes),
                    OnUndoRedoSetPropertyMultiEx, new UndoRedoData(page, focusedElement, newChanges));
                IsModified = true;
            }
        }

        /// <summary>
        /// The selection is rebuilt from the changed instances themselves. Both directions apply
        /// OldValue, so each array's OldValue entries are what that step restores. The property
        /// view is refreshed for the focused element afterwards.
        /// </summary>
        private void OnUndoRedoSetPropertyMultiEx(UndoRedoData data)
        {
            NDFormPage page = data[0] as NDFormPage;
            FrameworkElement focusedElement = data[1] as FrameworkElement;
            PropertyChangeEx[] changes = data[2] as PropertyChangeEx[];
            SetCurrentPage(page);
            _services.SetSelected(changes.Select(p => p.Instance as FrameworkElement), false);
            _services.SetFocusItem(focusedElement, true, true);
            BeginPropsUpdate();
            foreach (var propChange in changes)
            {
                FrameworkElement element = propChange.Instance as FrameworkElement;
                PropertyDescriptor pd = TypeHelper.GetPropertyDescriptor(element, propChange.PropertyName);
                if (pd != null && element != null)
                {
                    pd.SetValue(element, propChange.OldValue);
                }
            }
            EndPropsUpdate();
            ShowProperties(focusedElement);
            IsModified = data.IsModified;
        }
        #endregion

        #region Undo Custom Control Action
        /// <summary>
        /// Slot 0 is the target; if it implements IDesignCustomControl that interface is used even
        /// when it is also a container. Slot 1 is the action state, handed back unchanged, and slot
        /// 2 is the language info, which is null when it is not an object array. A target of
        /// neither type only updates IsModified.
        /// </summary>
        private void OnUndoCustomControlAction(UndoRedoData data)
        {
            IDesignCustomControl customControlWithUndo = data[0] as IDesignCustomControl;
            IDesignControlsContainer container = data[0] as IDesignControlsContainer;
            object[] langInfo = data[2] as object[];
            if (customControlWithUndo != null)
            {
                customControlWithUndo.Undo(data[1], langInfo);
            }
            else if (container != null)
            {
                container.Undo(data[1], langInfo);
            }
            IsModified = data.IsModified;
        }

        /// <summary>
        /// Mirrors OnUndoCustomControlAction, calling Redo with the same slot layout and the same
        /// preference for IDesignCustomControl.
        /// </summary>
        private void OnRedoCustomControlAction(UndoRedoData data)
        {
            IDesignCustomControl customControlWithUndo = data[0] as IDesignCustomControl;
            IDesignControlsContainer container = data[0] as IDesignControlsContainer;
            object[] langInfo = data[2] as object[];
            if (customControlWithUndo != null)
            {
                customControlWithUndo.Redo(data[1], langInfo);
            }
            else if (container != null)
            {
                container.Redo(data[1], langInfo);
            }
            IsModified = data.IsModified;
        }
        #endregion
    }
}
