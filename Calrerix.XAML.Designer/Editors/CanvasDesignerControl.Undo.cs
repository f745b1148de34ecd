/*
 * Undo/redo registration of the Canvas designer (new, deleted, cut and pasted controls, pages,
 * alignment, sizing, snapping, default styles, custom control actions). Each Register method
 * packs what its handlers need into UndoRedoData; the handlers read the slots back by index,
 * make the recorded page current, change the form, restore selection and focus and copy the
 * modified flag of the data into IsModified.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using Calrerix.Controls.Design;
using Calrerix.Forms.Silverlight.Controls;
using Calrerix.Studio.Core;
using Calrerix.Studio.Core.Designers;
using Calrerix.Studio.Core.UndoRedo;

namespace Calrerix.XAML.Designer.Editors
{
    public partial class CanvasDesignerControl
    {
        #region RegisterUndo

        /// <summary>
        /// Registers an undoable action; the engine runs the do handler (if any) at once.
        /// </summary>
        private void RegisterUndo(string actionName, UndoRedoActionHandler doHandler, UndoRedoData doData,
            UndoRedoActionHandler undoHandler, UndoRedoData undoData)
        {
            // Each caller of this overload in the file passes a do handler and leaves the redo
            // handler and redo data null; the engine gets them as they are.
            RegisterUndo(actionName, doHandler, doData, undoHandler, undoData, null, null);
        }

        /// <summary>
        /// Registers an undoable action with its own redo handler; the engine runs the do handler
        /// (if any) at once.
        /// </summary>
        private void RegisterUndo(string actionName, UndoRedoActionHandler doHandler, UndoRedoData doData,
            UndoRedoActionHandler undoHandler, UndoRedoData undoData, UndoRedoActionHandler redoHandler, UndoRedoData redoData)
        {
            _undoEngine.Do(new UndoRedoAction(actionName, doHandler, doData, undoHandler, undoData, redoHandler, redoData));
            // The adorner refresh is queued at Background priority, so it runs after the do
            // handler's changes and pending layout have gone through the dispatcher.
            // CurrentAdornerLayer is preferred, and the layer found above this control is the
            // fallback; with neither there is nothing to update. Only registration queues this
            // refresh; the undo and redo handlers do not queue it.
            Dispatcher.BeginInvoke(new Action(() => (CurrentAdornerLayer ?? AdornerLayer.GetAdornerLayer(this))?.Update()), DispatcherPriority.Background);
        }

        #endregion

        #region New controls

        internal void RegisterUndoNewControl(FrameworkElement element, IDesignControlsContainer parent)
        {
            // A null parent gives a null panel, which RegisterUndoNewControls treats as the
            // current page.
            RegisterUndoNewControls(new[] { element }, parent?.GetActiveDesignerLayer());
        }

        /// <summary>
        /// Places new controls into the panel (the current page when null); the first one gets
        /// the focus, the others are selected.
        /// </summary>
        internal void RegisterUndoNewControls(FrameworkElement[] elements, Panel parent)
        {
            // Nothing is recorded for an empty or null array, and IsModified is left as it is.
            if (elements == null || elements.Length == 0)
                return;

            var page = ndPagesContainer.FormPage;
            // The selection and focus are copied before RegisterUndo, because the engine runs
            // OnDoNewControls at once and that handler deselects everything; undo puts this
            // snapshot back.
            var selected = _services.SelectedItems.ToArray();
            var focus = _services.FocusedItem;
            string actionName = elements.Length == 1
                ? string.Format(Properties.Resources.UndoNewControl, elements[0].GetType().Name, elements[0].Name)
                : string.Format(Properties.Resources.UndoNewControls, elements.Length);

            // The do slots are page, elements, target panel and the first element as focus. The
            // undo slots are page, elements, previous selection and previous focus, so the same
            // element array is shared by both sides.
            RegisterUndo(actionName,
                OnDoNewControls, new UndoRedoData(page, elements, parent, elements[0]),
                OnUndoNewControls, new UndoRedoData(page, elements, selected, focus));
            // This runs after the do handler has already set IsModified from its data, so the
            // registered action always leaves the designer marked modified.
            IsModified = true;
        }

        private void OnDoNewControls(UndoRedoData data)
        {
            var page = data[0] as NDFormPage;
            var elements = data[1] as FrameworkElement[];
            var parent = data[2] as Panel;
            var focus = data[3] as FrameworkElement;

            // The recorded page is made current first, so placing and selecting happen on the page
            // the action was recorded on, even when the user has since switched pages.
            SetCurrentPage(page);
            _services.DeselectAll(null);
            foreach (var element in elements)
                PlaceControlOnForm(element, parent, false, -1);
            _services.SetFocusItem(focus, true);

            IsModified = data.IsModified;
        }

        private void OnUndoNewControls(UndoRedoData data)
        {
            var page = data[0] as NDFormPage;
            var elements = data[1] as FrameworkElement[];
            var selected = data[2] as FrameworkElement[];
            var focus = data[3] as FrameworkElement;

            SetCurrentPage(page);
            // Removes the placed elements again, then puts back the selection and focus saved when
            // the action was registered.
            _services.Delete(elements, false);
            _services.SetSelected(selected, false);
            _services.SetFocusItem(focus, true);

            IsModified = data.IsModified;
        }

        #endregion

        #region Delete, cut and paste

        internal void RegisterUndoDeleteControls()
        {
            // The returned list can hold more items than the user selected: IsSelected is compared
            // with true, so it can also be false or null. Every item is deleted and restored, and
            // only the true ones count in the action name.
            var items = _services.GetDeleteSelectedInfo();
            if (items == null || items.Count == 0)
                return;

            var page = ndPagesContainer.FormPage;
            // If no item is marked true, deleted is empty and the plural resource is formatted
            // with 0; deleted[0] is read only when the count is exactly 1.
            var deleted = items.Where(ci => ci.IsSelected == true).ToList();
            string actionName = deleted.Count == 1
                ? string.Format(Properties.Resources.UndoDelete1, deleted[0].Element.GetType().Name)
                : string.Format(Properties.Resources.UndoDeleteN, deleted.Count);

            // The arguments are evaluated before RegisterUndo runs the do handler, so the focus
            // stored for undo is the one from before the delete.
            RegisterUndo(actionName,
                OnDoDeleteControls, new UndoRedoData(page, items),
                OnUndoDeleteControls, new UndoRedoData(page, items, _services.FocusedItem));
            IsModified = true;
        }

        private void OnDoDeleteControls(UndoRedoData data)
        {
            var page = data[0] as NDFormPage;
            var items = data[1] as IList<ControlLocationInfo>;

            SetCurrentPage(page);
            // Every item's element is deleted, including the ones not marked selected, so that
            // undo can put back the whole list that OnUndoDeleteControls restores.
            _services.Delete(items.Select(ci => ci.Element), true);

            IsModified = data.IsModified;
        }

        /// <summary>
        /// Puts deleted controls back (undo of delete and cut, redo of paste): page, items, focus.
        /// Items whose IsSelected is not false are selected again (all pasted ones).
        /// </summary>
        private void OnUndoDeleteControls(UndoRedoData data)
        {
            var page = data[0] as NDFormPage;
            var items = data[1] as IList<ControlLocationInfo>;
            var focus = data[2] as FrameworkElement;

            _services.DeselectAll(null);
            SetCurrentPage(page);
            RestoreControls(page, items);
            // Selection rule: items marked true or null are selected again, and only those marked
            // false stay unselected. For example, with flags true, null and false, the first two
            // are selected.
            _services.SetSelected(items.Where(ci => ci.IsSelected != false).Select(ci => ci.Element), false);
            _services.SetFocusItem(focus, true);

            IsModified = data.IsModified;
        }

        /// <summary>
        /// Puts removed controls back at their recorded parent and index (components into the
        /// component panel), prepares them for design and restores their schema mappings.
        /// Controls still inside a restored container only get prepared again.
        /// </summary>
        private void RestoreControls(NDFormPage page, IList<ControlLocationInfo> items)
        {
            // activeParent carries over between iterations: an item with no recorded Parent goes
            // into whatever panel the previous non-component item used, starting from the page's
            // design panel.
            Panel activeParent = GetPageDesignPanel(page);
            var prepared = new HashSet<FrameworkElement>();
            // Restoring in ascending ChildIndex order keeps each index valid. Example: indexes 2
            // and 5 go back into a panel now holding 4 children. Inserting at 2 gives 5 children,
            // so 5 is then a valid end slot. The other order would clamp 5 to 4 and swap the two.
            foreach (var ci in items.OrderBy(e => e.ChildIndex))
            {
                if (ci.IsComponent)
                {
                    // Components skip the panel logic and go through PlaceControlOnForm at their
                    // recorded index. They are added to prepared, the set that
                    // PrepareDesignerControlTree receives for the remaining items.
                    PlaceControlOnForm(ci.Element, null, false, ci.ChildIndex);
                    prepared.Add(ci.Element);
                    continue;
                }

                // A non-null Parent means the element came back as part of an already restored
                // container, so it is not inserted twice; it is only prepared and remapped.
                if (ci.Element.Parent == null)
                {
                    if (ci.Parent != null)
                        activeParent = ci.Parent;
                    // The recorded index is clamped into 0..Count. For example, ChildIndex 7 with
                    // 3 children appends at 3, and a negative index inserts at 0.
                    int index = Math.Max(0, Math.Min(ci.ChildIndex, activeParent.Children.Count));
                    activeParent.Children.Insert(index, ci.Element);
                    // The outline is told the index actually used after clamping, not the recorded
                    // one.
                    ReportOutlineAdd(activeParent, ci.Element, null, index);
                }
                PrepareDesignerControlTree(ci.Element, ndPagesContainer, true, prepared);
                // The schema mappings are re-applied from the info; for pasted controls they were
                // captured at registration, before the undo removed them.
                RemapElementSchema(ci.Element, ci.SchemaMappings);
            }
        }

        private void RegisterUndoCutControls()
        {
            // The focus is read before the selection info, so undo of the cut refocuses the
            // control that had focus when Cut was issued.
            var focus = _services.FocusedItem;
            var items = _services.GetDeleteSelectedInfo();
            if (items == null || items.Count == 0)
                return;

            // Only the items marked true go to the clipboard, while all items in the list are
            // deleted; this matches the delete path.
            var cutItems = items.Where(ci => ci.IsSelected == true).ToList();
            string actionName = cutItems.Count == 1
                ? string.Format(Properties.Resources.UndoCut1, cutItems[0].Element.Name)
                : string.Format(Properties.Resources.UndoCutN, cutItems.Count);

            var page = ndPagesContainer.FormPage;
            // Undo of a cut reuses OnUndoDeleteControls, so the undo data keeps the same page,
            // items and focus layout as for delete.
            RegisterUndo(actionName,
                OnDoCutControls, new UndoRedoData(page, items, cutItems),
                OnUndoDeleteControls, new UndoRedoData(page, items, focus));
            IsModified = true;
        }

        /// <summary>
        /// Copies the cut controls to the clipboard and deletes them (redo refills the clipboard).
        /// </summary>
        private void OnDoCutControls(UndoRedoData data)
        {
            var page = data[0] as NDFormPage;
            var items = data[1] as IList<ControlLocationInfo>;
            var cutItems = data[2] as IList<ControlLocationInfo>;

            SetCurrentPage(page);
            // Copying to the clipboard comes before the delete, while the elements are still on
            // the form; because redo runs this again, redo fills the clipboard again.
            _services.CopyToClipboard(cutItems.Select(ci => ci.Element));
            _services.Delete(items.Select(ci => ci.Element), true);

            IsModified = data.IsModified;
        }

        /// <summary>
        /// Records pasted controls: with doPaste the clipboard is pasted into the container (the
        /// page when null) now, otherwise the pasted copies are the current selection (drag with
        /// Ctrl). selected and focus are the selection and focus from before the paste, which
        /// undo restores.
        /// </summary>
        internal void RegisterUndoPasteControls(bool doPaste, FrameworkElement[] selected, FrameworkElement focus, IDesignControlsContainer container)
        {
            // When doPaste is true the paste happens here, so the action has no do handler.
            // Otherwise the copies are already on the form and selected, and each selected element
            // is wrapped as a location info.
            IList<ControlLocationInfo> pasted = doPaste
                ? _services.Paste(container)
                : _services.SelectedItems.Select(e => new ControlLocationInfo(e)).ToList();
            if (pasted == null || pasted.Count == 0)
                return;

            // Mappings are captured while the pasted copies are on the form, so that redo, through
            // RestoreControls, can call RemapElementSchema with them after undo removed the
            // copies.
            foreach (var ci in pasted)
                ci.SchemaMappings = SchemaMap.FindMappings(ci.Element);

            var page = ndPagesContainer.FormPage;
            string actionName = pasted.Count == 1
                ? string.Format(Properties.Resources.UndoPasteControl1, pasted[0].Element.GetType().Name)
                : string.Format(Properties.Resources.UndoPasteControls, pasted.Count);

            // Redo reuses OnUndoDeleteControls: putting the pasted copies back is the same step as
            // undoing a delete. It uses the focus from after the paste, whereas undo restores the
            // caller's pre-paste selection and focus.
            RegisterUndo(actionName, null, null,
                OnUndoPasteControls, new UndoRedoData(page, pasted, selected, focus),
                OnUndoDeleteControls, new UndoRedoData(page, pasted, _services.FocusedItem));
            IsModified = true;
        }

        private void OnUndoPasteControls(UndoRedoData data)
        {
            var page = data[0] as NDFormPage;
            var pasted = data[1] as IList<ControlLocationInfo>;
            var selected = data[2] as FrameworkElement[];
            var focus = data[3] as FrameworkElement;

            SetCurrentPage(page);
            _services.Delete(pasted.Select(ci => ci.Element), false);
            // A null selected array leaves the selection as Delete left it; the focus is restored
            // in any case.
            if (selected != null)
                _services.SetSelected(selected, false);
            _services.SetFocusItem(focus, true);

            IsModified = data.IsModified;
        }

        #endregion

        #region Pages

        /// <summary>
        /// Adding and deleting a page are each other's inverse.
        /// </summary>
        private void RegisterUndoNewPage(NDFormPage page, int index)
        {
            // Undo deletes the page through OnDoDeletePage, which needs only slot 0.
            RegisterUndo(Properties.Resources.UndoNewPage,
                OnDoNewPage, new UndoRedoData(page, index),
                OnDoDeletePage, new UndoRedoData(page));
        }

        private void OnDoNewPage(UndoRedoData data)
        {
            var page = data[0] as NDFormPage;
            int index = (int)data[1];
            // Any index outside 0..Count appends. For example, -1 appends, while an index equal to
            // Count inserts at the end through Insert.
            if (index < 0 || index > ndPagesContainer.Children.Count)
                ndPagesContainer.Children.Add(page);
            else
                ndPagesContainer.Children.Insert(index, page);

            // Pages are renamed after insertion and before the page becomes current. The outline
            // is then given the index the page really ended up at.
            _services.RenamePages(ndPagesContainer, _outlineListener);
            SetCurrentPage(page);
            ReportOutlineAdd(page, ndPagesContainer.Children.IndexOf(page));
            IsModified = data.IsModified;
        }

        /// <summary>
        /// With -1 the current page is deleted; the page is returned.
        /// </summary>
        private NDFormPage RegisterUndoDeletePage(int index = -1)
        {
            // The default -1 means the page shown now; its index is looked up so that undo can
            // re-insert it at the same position.
            if (index == -1)
                index = ndPagesContainer.Children.IndexOf(ndPagesContainer.FormPage);
            var page = ndPagesContainer.Children[index] as NDFormPage;
            // The undo data stores the index, so OnDoNewPage puts the page back where it was
            // rather than at the end.
            RegisterUndo(Properties.Resources.UndoDeletePage,
                OnDoDeletePage, new UndoRedoData(page),
                OnDoNewPage, new UndoRedoData(page, index));
            return page;
        }

        private void OnDoDeletePage(UndoRedoData data)
        {
            DeletePage(data[0] as NDFormPage);
            IsModified = data.IsModified;
        }

        #endregion

        #region Align, size and snap

        private FrameworkElement[] GetSelectedControls()
        {
            // Components are left out, so align, size and snap act only on controls placed on the
            // canvas.
            return _services.SelectedItems.Where(e => !(e is IDesignerComponent)).ToArray();
        }

        /// <summary>
        /// Aligns the selected controls to the focused one and records their positions before and
        /// after.
        /// </summary>
        private void RegisterUndoAlignControls(AlignMode mode)
        {
            RegisterUndoMoveControls(GetUndoActionNameAlign(mode), () => _services.AlignSelected(mode));
        }

        /// <summary>
        /// Shared by align and snap: moves the selected controls and records their positions
        /// before and after.
        /// </summary>
        private void RegisterUndoMoveControls(string actionName, Action move)
        {
            var controls = GetSelectedControls();
            if (controls.Length == 0)
                return;

            // The before and after positions are keyed by control. OnUndoRedoAlignControls writes
            // each Point back as Canvas Left (X) and Top (Y).
            var posBefore = controls.ToDictionary(c => c, c => CanvasDesignerServices.GetElementLocation(c));
            // The move runs before registration, which is why RegisterUndo gets no do handler: the
            // change has already happened.
            move();
            var posAfter = controls.ToDictionary(c => c, c => CanvasDesignerServices.GetElementLocation(c));

            var page = ndPagesContainer.FormPage;
            var focus = _services.FocusedItem;
            // One handler serves both directions; undo gets the positions from before the move and
            // redo the positions from after it.
            RegisterUndo(actionName, null, null,
                OnUndoRedoAlignControls, new UndoRedoData(page, posBefore, focus),
                OnUndoRedoAlignControls, new UndoRedoData(page, posAfter, focus));
            IsModified = true;
        }

        /// <summary>
        /// Shared by align and snap: moves each control to its recorded position.
        /// </summary>
        private void OnUndoRedoAlignControls(UndoRedoData data)
        {
            var page = data[0] as NDFormPage;
            var positions = data[1] as Dictionary<FrameworkElement, Point>;
            var focus = data[2] as FrameworkElement;

            SetCurrentPage(page);
            // Each moved control is selected while its position is set, so afterwards exactly the
            // recorded controls are selected, with the recorded focus.
            _services.DeselectAll(null);
            BeginPropsUpdate();
            foreach (var pos in positions)
            {
                Canvas.SetLeft(pos.Key, pos.Value.X);
                Canvas.SetTop(pos.Key, pos.Value.Y);
                _services.Select(pos.Key, false);
            }
            EndPropsUpdate();
            _services.SetFocusItem(focus, true);
            ShowProperties(focus);

            IsModified = data.IsModified;
        }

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
            // Align modes not listed above fall back to the generic align name.
            return Properties.Resources.UndoAlign;
        }

        /// <summary>
        /// Gives the selected controls the size of the focused one and records their Width and
        /// Height before and after.
        /// </summary>
        private void RegisterUndoSizeControls(SizeMode mode)
        {
            var controls = GetSelectedControls();
            // Sizing copies the size of the focused control, so nothing is recorded without a
            // focus.
            if (controls.Length == 0 || _services.FocusedItem == null)
                return;

            // sizeBefore and sizeAfter are parallel to controls by index, and
            // OnUndoRedoSizeControls depends on that pairing. A NaN (auto) Width or Height is
            // stored and written back as NaN.
            var sizeBefore = controls.Select(c => new Size(c.Width, c.Height)).ToArray();
            _services.SizeSelected(mode);
            var sizeAfter = controls.Select(c => new Size(c.Width, c.Height)).ToArray();

            var page = ndPagesContainer.FormPage;
            var focus = _services.FocusedItem;
            RegisterUndo(GetUndoActionNameResize(mode), null, null,
                OnUndoRedoSizeControls, new UndoRedoData(page, controls, sizeBefore, focus),
                OnUndoRedoSizeControls, new UndoRedoData(page, controls, sizeAfter, focus));
            IsModified = true;
        }

        private void OnUndoRedoSizeControls(UndoRedoData data)
        {
            var page = data[0] as NDFormPage;
            var controls = data[1] as FrameworkElement[];
            var sizes = data[2] as Size[];
            var focus = data[3] as FrameworkElement;

            SetCurrentPage(page);
            _services.DeselectAll(null);
            BeginPropsUpdate();
            for (int i = 0; i < controls.Length; i++)
            {
                controls[i].Width = sizes[i].Width;
                controls[i].Height = sizes[i].Height;
                _services.Select(controls[i], false);
            }
            EndPropsUpdate();
            _services.SetFocusItem(focus, true);
            ShowProperties(focus);

            IsModified = data.IsModified;
        }

        private string GetUndoActionNameResize(SizeMode mode)
        {
            switch (mode)
            {
                case SizeMode.Horizontal: return Properties.Resources.UndoSizeHorz;
                case SizeMode.Vertical: return Properties.Resources.UndoSizeVert;
                case SizeMode.Both: return Properties.Resources.UndoSizeBoth;
            }
            // Size modes not listed fall back to the generic resize name.
            return Properties.Resources.UndoResize;
        }

        /// <summary>
        /// Snaps the selected controls to the focused one and records their positions.
        /// </summary>
        private void RegisterUndoSnapControls(SnapMode mode)
        {
            // Without a focused control there is nothing to snap to, so no move and no record
            // happen.
            if (_services.FocusedItem != null)
                RegisterUndoMoveControls(GetUndoActionNameSnap(mode), () => _services.SnapSelected(mode));
        }

        #endregion

        #region Default styles

        private void OnDoUndoRedoImportStyles(UndoRedoData data)
        {
            // Do, undo and redo of a style import all share this handler. Slot 0 holds a complete
            // style map that replaces _defaultStyles as a whole, so each side must record its own
            // full map.
            _defaultStyles = data[0] as Dictionary<Type, Style>;
            IsModified = data.IsModified;
        }

        /// <summary>
        /// Applies the default styles to the selected controls (or the page when none is
        /// selected); undo puts back the styles the controls had.
        /// </summary>
        void RegisterUndoApplyDefaultStyle()
        {
            var targets = _services.SelectedItems.ToArray();
            var page = ndPagesContainer.FormPage;
            var oldStyles = new List<Style>();
            var newStyles = new List<Style>();
            Style style;
            string actionName;
            switch (targets.Length)
            {
                case 0:
                    actionName = String.Format(Properties.Resources.UndoApplyStylePage, StrHelper.GetEndIndex(page.Name));
                    break;
                case 1:
                    actionName = String.Format(Properties.Resources.UndoApplyStyle, targets[0].Name);
                    break;
                default:
                    actionName = String.Format(Properties.Resources.UndoApplyStyles, targets.Length);
                    break;
            }

            // With nothing selected the page is the target: its old style comes from the page
            // property proxy, and its new style is the default for NDFormPage, or null when there
            // is none.
            if (targets.Length == 0)
            {
                oldStyles.Add(_pagePropsProxy.GetStyle());
                newStyles.Add(_defaultStyles.TryGetValue(typeof(NDFormPage), out style) ? style : null);
            }
            else
            {
                foreach (var target in targets)
                {
                    // The current property values are gathered into a Style, so undo can replay
                    // them with the same setter loop used to apply a default.
                    oldStyles.Add(GatherPropertiesAsStyle(target));
                    newStyles.Add(_defaultStyles.TryGetValue(target.GetType(), out style) ? style : null);
                }
            }

            // newStyles and oldStyles are parallel to targets by index; a control with no default
            // style gets null, and the handler leaves that control unchanged.
            RegisterUndo(actionName,
                OnDoUndoRedoApplyDefaultStyle, new UndoRedoData(targets, newStyles.ToArray(), page, _services.FocusedItem),
                OnDoUndoRedoApplyDefaultStyle, new UndoRedoData(targets, oldStyles.ToArray(), page, _services.FocusedItem));
        }

        private void OnDoUndoRedoApplyDefaultStyle(UndoRedoData data)
        {
            var controls = data[0] as FrameworkElement[];
            var styles = data[1] as Style[];
            var page = data[2] as NDFormPage;
            var focus = data[3] as FrameworkElement;

            SetCurrentPage(page);
            BeginPropsUpdate();
            // An empty target array selects the page path, and the page is changed only when it
            // has a non-null style. A fresh proxy is pointed at the recorded page's panel, so the
            // style lands on that page even if another one is current.
            if (controls == null || controls.Length == 0)
            {
                if (styles != null && styles.Length > 0 && styles[0] != null)
                {
                    var pageProps = new FormPageCanvasProxy(this);
                    pageProps.SetCurrentPage(GetPageDesignPanel(page));
                    pageProps.SetPropsFromStyle(styles[0]);
                }
            }
            else
            {
                for (int i = 0; i < controls.Length; i++)
                {
                    if (styles[i] == null) continue;

                    // The control is reset before the setters are applied, so undo writes the
                    // gathered old style onto a reset control rather than on top of the defaults.
                    ResetControlProperties(controls[i]);
                    foreach (Setter setter in styles[i].Setters)
                        controls[i].SetValue(setter.Property, setter.Value);
                }
            }
            EndPropsUpdate();

            // For the page case the array is empty, so this selects nothing.
            _services.SetSelected(controls, false);
            _services.SetFocusItem(focus, true);
            ShowProperties(focus);

            IsModified = data.IsModified;
        }

        #endregion

        #region Custom control actions

        private void OnUndoCustomControlAction(UndoRedoData data)
        {
            // Slot 0 is checked against both interfaces, and IDesignCustomControl wins when it
            // implements both. Slot 1 is passed through untouched, and slot 2 becomes null unless
            // it is an object[]. When neither interface matches, only IsModified changes.
            var customControl = data[0] as IDesignCustomControl;
            var container = data[0] as IDesignControlsContainer;
            var actionData = data[2] as object[];
            if (customControl != null)
                customControl.Undo(data[1], actionData);
            else if (container != null)
                container.Undo(data[1], actionData);
            IsModified = data.IsModified;
        }

        private void OnRedoCustomControlAction(UndoRedoData data)
        {
            var customControl = data[0] as IDesignCustomControl;
            var container = data[0] as IDesignControlsContainer;
            var actionData = data[2] as object[];
            if (customControl != null)
                customControl.Redo(data[1], actionData);
            else if (container != null)
                container.Redo(data[1], actionData);
            IsModified = data.IsModified;
        }

        #endregion
    }
}
