/*
 * Connects the form designer's routed commands (alignment, sizing, snapping, clipboard, pages,
 * styles, validations, metadata, publishing) to the class's own operations. Almost every Executed
 * handler delegates to one method and marks the event handled. The CanExecute handlers decide
 * availability from the selection in _services, the page position in ndPagesContainer, and the
 * contents of _defaultStyles, _metadata and the clipboard. Localization walks every named element
 * on the pages and writes resource values into properties found by reflection. Changes that can be
 * undone go through RegisterUndo, which passes an action to _undoEngine and then queues an adorner
 * refresh. Schema events, validation edits and undo handlers all report changes through the shared
 * IsModified flag.
 */
#region Using Directives

using Adospace.AvalonDock;

using Calrerix.Controls.Design;
using Calrerix.Forms.Silverlight.Controls;
using Calrerix.Studio.Core.Designers;
using Calrerix.Studio.Core.Localization;
using Calrerix.Studio.Core.UndoRedo;
using Calrerix.Studio.Core.XmlSchema;
using Calrerix.XAML.Designer.Controls;
using Calrerix.XAML.Designer.Validations;
using Calrerix.XAML.Designer.Windows;

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using static Calrerix.Forms.Silverlight.Controls.NDFormPagesContainer;

#endregion //Using Directives

namespace Calrerix.XAML.Designer.Editors
{
    //CalrerixDesigner file
    public partial class DivDesignerControl : DocumentContent, ITabDocument, IFormDesigner
    {
        #region private void CmdLocalizeForm(string resxFilePath)
        /// <summary>
        /// Localize form for selected culture from specified resource file
        /// </summary>
        private void CmdLocalizeForm(string resxFilePath)
        {
            var resDoc = new ResxDocument();

            resDoc = new ResxDocument();
            // Entries are read per element. Each entry name is split on dots: element name, then
            // the property segment, then (for data grids) a sort member path and an optional item
            // segment.
            resDoc.Load(resxFilePath);

            // The wait cursor stays up for the whole pass. It is cleared at the end and also in
            // the catch block, so a failure does not leave the window showing a busy cursor.
            var wnd = Window.GetWindow(this);
            wnd.Cursor = System.Windows.Input.Cursors.Wait;

            // Unnamed elements are skipped because the lookup keys are built from the element's
            // Name plus a dot.
            foreach (FrameworkElement child in ndPagesContainer.EnumerateElements())
            {
                if (child == null || string.IsNullOrEmpty(child.Name)) continue;
                try
                {
                    // Example: "grid1.Columns.Price" splits into three items and sets a column
                    // header. "grid1.Columns.Price.Items[2]" splits into four and targets item 2
                    // of that column's combo box list.
                    foreach (LocalizedProperty lp in resDoc.GetValues(child.Name + "."))
                    {
                        var items = lp.Name.Split('.');
                        // A key with no second segment gives an empty prop, which TryGetProperty
                        // resolves to the control's content property.
                        var prop = items.Length > 1 ? items[1] : "";
                        var value = lp.Value;
                        int index = -1;

                        // The index is set only when prop is exactly "Items[n]", so "Items[3]"
                        // gives 3 and "Text" gives -1. The split below then trims "Items[3]" to
                        // "Items".
                        TryParseItemIndex(prop, out index);
                        prop = prop.Split('[')[0];
                        if (prop == "ToolTip")
                        {
                            // An empty translation becomes null, so the tooltip is removed rather
                            // than set to an empty string.
                            if (value == string.Empty) value = null;
                            ToolTipService.SetToolTip(child, value);
                        }
                        else if (TryGetProperty(child, prop) is PropertyInfo)
                        {
                            //handle collections
                            if (index >= 0 && typeof(IList).IsAssignableFrom(TryGetProperty(child, prop).PropertyType))
                            {
                                //set index'th member of collection property
                                var collection = TryGetProperty(child, prop).GetValue(child, null) as IList;
                                // This branch needs both a parsed index and an IList property. The
                                // item at the index must be a ContentControl to receive the text.
                                // An index past the end throws inside the try, which aborts the
                                // whole pass with the wrapped exception.
                                if (collection == null) continue;
                                var item = collection[index] as ContentControl;
                                if (item == null) continue;
                                item.Content = value;
                                //toolbox
                                var item1 = child.GetValue(Selector.SelectedItemProperty);
                                // When the item just changed is the selector's selected item,
                                // clearing SelectedItem and setting it back makes the selector
                                // re-read it, so the displayed selection shows the new content.
                                if (item1 == null || item1 != item) continue;
                                child.SetValue(Selector.SelectedItemProperty, null);
                                child.SetValue(Selector.SelectedItemProperty, item);
                                // Collection entries are finished here and never reach the
                                // validator or grid handling below.
                                continue;
                            }
                            //handle simple properties
                            else if (TryGetProperty(child, prop).PropertyType == typeof(string) ||
                                     TryGetProperty(child, prop).PropertyType == typeof(object))
                            {
                                //We want to hide update of the text box with null value, because localization of empty value provides nothing
                                if ((child is TextBox) && (TryGetProperty(child, prop).Name == "Text") && (string.IsNullOrEmpty(value))) { }
                                else
                                    TryGetProperty(child, prop).SetValue(child, value, null);
                                // String and object properties are also finished here. Properties
                                // of other types, and names with no public property, fall through
                                // to the NDTextBox and NDDataGrid checks.
                                continue;
                            }
                        }
                        //then validators
                        var ndtb = child as NDTextBox;
                        if (ndtb != null)
                        {
                            // Only a "ValidationError" entry on a text box that already has a
                            // ValidationRole is used. The message is stored on the role.
                            if (ndtb.ValidationRole != null && prop == "ValidationError")
                            {
                                ndtb.ValidationRole.ValidationError = value;
                                // If the error is currently showing, it is replaced and raised
                                // again, so the new text appears immediately instead of on the
                                // next validation.
                                if (Calrerix.Forms.Silverlight.Controls.Extensions.IsValidationErrorRaised(ndtb))
                                {
                                    Calrerix.Forms.Silverlight.Controls.Extensions.SetValidation(ndtb, value);
                                    Calrerix.Forms.Silverlight.Controls.Extensions.RaiseValidationError(ndtb);
                                }
                            }
                        }
                        //then data grid columns
                        else if (child is NDDataGrid)
                        {
                            // items[2] needs at least three dot segments. A shorter key such as
                            // "grid1" with an empty property throws, which the catch below
                            // rethrows wrapped.
                            if (prop == "Columns" || prop == "")
                            {
                                string memberPath = items[2];
                                string propPath = null;
                                // Columns are matched by sort member path, not header text. An
                                // entry for a column that does not exist is skipped.
                                var dgc = ((NDDataGrid)child).GetColumnBySortMemberPath(memberPath);
                                if (dgc == null) continue;

                                // Three segments set the column header. Four segments name an item
                                // inside the column. Any other count is ignored.
                                switch (items.Length)
                                {
                                    case 3:
                                        dgc.Header = value;
                                        continue;
                                    case 4:
                                        propPath = items[3];
                                        break;
                                    default:
                                        continue;
                                }
                                //Handle combobox editing of DataGridComboBoxColumn
                                if (dgc is DataGridComboBoxColumn && TryParseItemIndex(propPath, out index))
                                {
                                    // For combo box columns, an "Items[n]" segment edits entry n
                                    // of the ItemsSource list. A plain string is replaced, a
                                    // TextValueItem has its Text updated, and an empty value
                                    // becomes null.
                                    var list = ((DataGridComboBoxColumn)dgc).ItemsSource as ObjectList;
                                    if (string.IsNullOrEmpty(value)) value = null;
                                    if (list[index] is string) list[index] = value;
                                    else if (list[index] is TextValueItem) ((TextValueItem)list[index]).Text = value;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The first failing element stops the loop. The cursor is reset before the
                    // wrapped exception propagates.
                    wnd.Cursor = null;

                    throw new Exception("Failed to apply localization!", ex);
                }
            }
            wnd.Cursor = null;
        }
        #endregion //private void CmdLocalizeForm(string resxFilePath)

        #region File commands
        /// <summary>
        /// Only the open-folder and copy-path commands are supported, and only when _itemLink
        /// exists and has a non-empty FullPath. The null-conditional turns a missing link into
        /// false.
        /// </summary>
        public override bool CanExecuteFileCommand(ICommand command, object commandParameter)
        {
            if (command == DocumentPane.OpenFolderCommand || command == DocumentPane.CopyFullPathCommand)
                return !string.IsNullOrEmpty(_itemLink?.FullPath);
            return false;
        }
        public override void ExecuteFileCommand(ICommand command, object commandParameter)
        {
            // Repeating the check makes direct calls with no path do nothing.
            if (!CanExecuteFileCommand(command, commandParameter)) return;
            if (command == DocumentPane.OpenFolderCommand)
            {
                var folder = Path.GetDirectoryName(_itemLink.FullPath);
                // The folder is quoted so a directory containing spaces reaches the explorer as a
                // single argument.
                Process.Start(new ProcessStartInfo("explorer.exe", "\"" + folder + "\""));
            }
            else if (command == DocumentPane.CopyFullPathCommand)
            {
                Clipboard.SetText(_itemLink.FullPath);
            }
        }
        #endregion //File commands

        #region Calrerix extensions
        /// <summary>
        /// Accepts only the exact form "Items[n]" with a non-negative number. Anything else yields
        /// false with index -1.
        /// </summary>
        private bool TryParseItemIndex(string item, out int index)
        {
            try
            {
                // The anchored pattern must match the whole string. For "Items[12]", Regex.Split
                // returns "", "Items[", "12", "]", "" — five parts, with the digits in part 2. A
                // non-matching string comes back as one part. A digit string too large for int
                // fails TryParse. A null item throws, and the exception is swallowed.
                var check = Regex.Split(item, @"\A(Items\[)(\d+)(\])\z");
                if (check.Length == 5 && int.TryParse(check[2], out index) && index >= 0) return true;
            }
            catch { /*eat exception*/ }
            index = -1;
            return false;
        }
        /// <summary>
        /// Resolves a public property by name on the control's runtime type. It returns null when
        /// the name is empty and the type has no ContentPropertyAttribute, or when no such property
        /// exists.
        /// </summary>
        private PropertyInfo TryGetProperty(FrameworkElement control, string propName)
        {
            if (string.IsNullOrEmpty(propName))
            {
                // An empty name falls back to the content property declared on the type or
                // inherited from a base, for example Content on a ContentControl.
                var cpa = control.GetType().GetCustomAttributes(typeof(ContentPropertyAttribute), true);
                if (cpa.Length != 0) propName = (cpa[0] as ContentPropertyAttribute).Name;
            }
            if (!string.IsNullOrEmpty(propName)) return control.GetType().GetProperty(propName);
            return null;
        }

        #endregion
        #region References dialog
        /// <summary>
        /// Like the other Executed handlers, this sets Handled so the routed command stops at this
        /// designer.
        /// </summary>
        private void References_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            EditReferences();
            e.Handled = true;
        }
        #endregion //References dialog
        #region Align vertical
        /// <summary>
        /// The left, centre and right alignments share RegisterUndoAlignControls and differ only in
        /// the AlignMode passed, so each alignment can be undone.
        /// </summary>
        private void AlignLeft_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RegisterUndoAlignControls(AlignMode.Left);
            e.Handled = true;
        }
        /// <summary>
        /// Vertical-axis centring uses AlignMode.Center and groups with Left and Right. The other
        /// centring command, below, uses AlignMode.Middle.
        /// </summary>
        private void AlignCenterV_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RegisterUndoAlignControls(AlignMode.Center);
            e.Handled = true;
        }
        private void AlignRight_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RegisterUndoAlignControls(AlignMode.Right);
            e.Handled = true;
        }
        #endregion //Align vertical
        #region Align horizontal
        private void AlignTop_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RegisterUndoAlignControls(AlignMode.Top);
            e.Handled = true;
        }
        private void AlignCenterH_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // This centring uses AlignMode.Middle and groups with Top and Bottom.
            RegisterUndoAlignControls(AlignMode.Middle);
            e.Handled = true;
        }
        private void AlignBottom_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RegisterUndoAlignControls(AlignMode.Bottom);
            e.Handled = true;
        }
        #endregion //Align horizontal
        #region Size horizontal
        /// <summary>
        /// The three resize commands differ only in the SizeMode passed: Horizontal, Vertical or
        /// Both.
        /// </summary>
        private void ResizeHorz_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RegisterUndoSizeControls(SizeMode.Horizontal);
            e.Handled = true;
        }
        #endregion //Size horizontal
        #region Size vertical
        private void ResizeVert_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RegisterUndoSizeControls(SizeMode.Vertical);
            e.Handled = true;
        }
        #endregion //Size vertical
        #region Snap size
        private void Resize_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RegisterUndoSizeControls(SizeMode.Both);
            e.Handled = true;
        }
        #endregion //Snap size
        #region Snap horizontal
        /// <summary>
        /// The two snap commands differ only in the SnapMode passed to RegisterUndoSnapControls.
        /// </summary>
        private void SnapHorz_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RegisterUndoSnapControls(SnapMode.Horizontal);
            e.Handled = true;
        }
        #endregion //Snap horizontal
        #region Snap vertical
        private void SnapVert_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RegisterUndoSnapControls(SnapMode.Vertical);
            e.Handled = true;
        }
        #endregion //Snap vertical
        #region Delete
        private void DeleteControls_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // This handler and Delete_Executed both go through the same undoable delete.
            RegisterUndoDeleteControls();
            e.Handled = true;
        }
        #endregion

        #region Always can execute
        private void Always_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }
        /// <summary>
        /// Enabled only when at least two controls are selected.
        /// </summary>
        private void MultiSelectedAction_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _services.SelectedControlsCount >= 2;
            e.Handled = true;
        }
        private void SelectedAction_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled when at least one control is selected.
            e.CanExecute = _services.SelectedControlsCount >= 1;
            e.Handled = true;
        }
        private void UnsupportedAction_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Commands bound here are always disabled, and their CanExecute is still marked
            // handled.
            e.CanExecute = false;
            e.Handled = true;
        }
        #endregion
        #region Cut, Copy, Paste & Delete

        #region Delete
        private void Delete_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RegisterUndoDeleteControls();
            e.Handled = true;
        }
        #endregion

        #region Cut
        private void Cut_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The command parameter is passed unchanged. CanCut, CanCopy and CanPaste receive the
            // same parameter to decide availability.
            Cut(e.Parameter);
            e.Handled = true;
        }
        private void Cut_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanCut(e.Parameter);
            e.Handled = true;
        }
        #endregion
        #region Copy
        private void Copy_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Copy(e.Parameter);
            e.Handled = true;
        }
        private void Copy_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanCopy(e.Parameter);
            e.Handled = true;
        }
        #endregion
        #region paste
        private void Paste_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Paste(e.Parameter);
            e.Handled = true;
        }
        private void Paste_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanPaste(e.Parameter);
            e.Handled = true;
        }
        #endregion
        #region Select all
        private void SelectAll_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _services.SelectAll();
            e.Handled = true;
        }
        #endregion

        #endregion //Cut, Copy, Paste
        #region Wrap with...

        private void Wrap_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The command parameter goes unchanged to RegisterUndoWrapControls.
            RegisterUndoWrapControls(e.Parameter);
            e.Handled = true;
        }

        #endregion //Wrap with...
        #region Pages

        #region render page colections  in dropdown
        private void PageFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cb = sender as ComboBox;
            if (cb != null && cb.SelectedItem != null)
            {
                // The combo box acts as a one-shot picker. After the format is applied through
                // undo, the selection is cleared so the same format can be picked again. Clearing
                // re-enters this handler with a null SelectedItem, which the guard ignores.
                PageFormat format = (PageFormat)cb.SelectedItem;
                if (format != null) RegisterUndoSetPagesSize(format);
                cb.SelectedItem = null;
            }
            e.Handled = true;
        }
        private void SelectedPage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cb = sender as ComboBox;
            // SelectedIndex is -1 when nothing is selected, and that case is ignored.
            if (cb != null && cb.SelectedIndex != -1) DesignPageShow(cb.SelectedIndex);
        }
        #endregion
        #region Page Add
        private void PageAdd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Add passes -1. Insert After passes the position following the current page, so a
            // current index of 2 gives 3.
            DesignPageAdd(-1);
            e.Handled = true;
        }
        private void PageAdd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }
        #endregion
        #region Page Insert After
        private void PageInsertAfter_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DesignPageAdd(CurrentPageIndex + 1);
            e.Handled = true;
        }
        private void PageInsertAfter_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }
        #endregion
        #region Page Delete
        private void PageDelete_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DesignPageDelete();
            e.Handled = true;
        }
        private void PageDelete_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanPageDelete();
            e.Handled = true;
        }
        private bool CanPageDelete()
        {
            // At least one page must remain. With a single page, delete is disabled.
            return ndPagesContainer.Children.Count > 1;
        }
        #endregion
        #region Page Previous
        private void PagePrevious_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DesignPagePrevious();
            e.Handled = true;
        }
        private void PagePrevious_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanPagePrevious();
            e.Handled = true;
        }
        private bool CanPagePrevious()
        {
            // Disabled when no page is current or the current page is first in the container.
            if (ndPagesContainer.FormPage == null) return false;
            else return ndPagesContainer.Children.IndexOf(ndPagesContainer.FormPage) != 0;
        }
        #endregion
        #region Page Next
        private void PageNext_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DesignPageNext();
            e.Handled = true;
        }
        private void PageNext_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanPageNext();
            e.Handled = true;
        }
        private bool CanPageNext()
        {
            // Example: with three pages and the current page at index 2, 2 + 1 < 3 is false, so
            // Next is disabled.
            if (ndPagesContainer.FormPage == null) return false;
            else return ndPagesContainer.Children.IndexOf(ndPagesContainer.FormPage) + 1 < ndPagesContainer.Children.Count;
        }
        #endregion

        #endregion //Pages

        #region private void xmlSchema_ControlMapChanged(object sender, SchemaMapChangedEventArgs e)
        /// <summary>
        ///  proceed busines logic map => controls (and modification flags)
        /// </summary>
        private void xmlSchema_ControlMapChanged(object sender, SchemaMapChangedEventArgs e)
        {
            // Events from any schema other than this designer's own _xmlSchema are ignored.
            if (sender == _xmlSchema)
            {
                // An event for all nodes with no new control clears every mapping at once.
                if (e.AllNodes && e.NewControl == null)
                {
                    // reset all mapping info
                    _services.ResetMappingInfoAll();
                }
                else
                {
                    // The old mapping is removed before the new one is set, so a node moved
                    // between controls updates both.
                    if (e.OldControl != null)
                        _services.ResetMappingInfo(e.OldControl, e.Node);
                    if (e.NewControl != null)
                        _services.SetMappingInfo(e.NewControl, e.Node);
                }
                // Any accepted map change marks the form modified, even when neither control was
                // given.
                IsModified = true;
            }
        }
        #endregion
        #region private void xmlSchema_PropertyChanged(object sender, PropertyChangedEventArgs e)
        /// <summary>
        /// Uses as a flag to indicate modified form
        /// </summary>
        private void xmlSchema_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every schema property change counts as a form modification, whatever the property.
            IsModified = true;
        }
        #endregion

        #region NDF MENU - IMPORT EXPORT STYLES

        #region private void ExportStyles_Executed(object sender, ExecutedRoutedEventArgs e)
        private void ExportStyles_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ExportStyles();

            e.Handled = true;
        }
        #endregion
        #region private void ExportStyles_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        private void ExportStyles_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Export is offered only when at least one default style has been stored.
            e.CanExecute = _defaultStyles.Count > 0;
            e.Handled = true;
        }
		#endregion

		#region private void Import_Executed(object sender, ExecutedRoutedEventArgs e)
		private void Import_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Import();

            e.Handled = true;
        }
        #endregion
        #region private void Import_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        private void Import_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Import, Publish and Save to Server are all enabled only while this designer is the
            // active document.
            e.CanExecute = IsActiveDocument;
            e.Handled = true;
        }
        #endregion

        #region private void ImportStyles_Executed(object sender, ExecutedRoutedEventArgs e)
        private void ImportStyles_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ImportStyles();

            e.Handled = true;
        }
        #endregion
        #region private void ImportStyles_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        private void ImportStyles_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }
        #endregion

        #endregion //NDF MENU - IMPORT EXPORT STYLES

        #region FILE MENU - PUBLISH & SAVE TO SERVER

        #region private void Publish_Executed(object sender, ExecutedRoutedEventArgs e)
        private void Publish_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Publish and Save to Server share one routine. The flag is true for publishing and
            // false for saving to the server.
            PublishSaveAsync(true);
            e.Handled = true;
        }
        #endregion
        #region private void Publish_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        private void Publish_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = IsActiveDocument;
            e.Handled = true;
        }
        #endregion

        #region private void SaveToServer_Executed(object sender, ExecutedRoutedEventArgs e)
        private void SaveToServer_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            PublishSaveAsync(false);
            e.Handled = true;
        }
        #endregion
        #region private void SaveToServer_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        private void SaveToServer_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = IsActiveDocument;
            e.Handled = true;
        }
        #endregion

        #endregion //FILE MENU - PUBLISHING & SAVE TO SERVER

        #region FILE MENU - UPLOAD ASSEMBLIES

        private void Upload_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The designer passes itself to the upload service.
            _services.UploadAssemblies(this);
            e.Handled = true;
        }
        private void Upload_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }
        #endregion //FILE MENU - UPLOAD ASSEMBLIES

        #region TOOLS MENU - BORDER TEXTBLOCKS

        #region private void ToolBorder_Executed(object sender, ExecutedRoutedEventArgs e)
        //handlers
        private void ToolBorder_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // False limits the conversion to the selection. The All variant passes true.
            ToolTextBlocksToBorders(false);
            e.Handled = true;
        }
        #endregion
        #region private void ToolBorder_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        private void ToolBorder_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled when at least one selected control is a TextBlock.
            e.CanExecute = _services.SelectedControls.Any(c => c is TextBlock);
            e.Handled = true;
        }
        #endregion

        #region private void ToolBordersAll_Executed(object sender, ExecutedRoutedEventArgs e)
        private void ToolBordersAll_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ToolTextBlocksToBorders(true);
            e.Handled = true;
        }
        #endregion
        #region private void ToolBordersAll_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        private void ToolBordersAll_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }
		#endregion

		#endregion //TOOLS MENU - BORDER TEXTBLOCKS

		#region TOOLS - VALIDATIONS

		#region private void Validations_Executed(object sender, ExecutedRoutedEventArgs e)
		private void Validations_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var items = _services.SelectedControls;
            var VR = default(DesignRegularExpressionRole);
            var _item = default(NDTextBox);
            // The first selected control must be an NDTextBox, otherwise the handler returns
            // without opening the window. Its role seeds the dialog only if it is a
            // DesignRegularExpressionRole. With nothing selected, the dialog opens with no role.
            if (items.Length >= 1)
            {
                _item = items[0] as NDTextBox;
                if (_item == null) return;
                VR = _item.ValidationRole as DesignRegularExpressionRole;
            }
            var watchForm = default(ValidationsWindow);
            var isAddedVR = false;
            watchForm = new ValidationsWindow(VR);
            // Changes are applied only when the window reports true.
            if (_studioSandbox.ShowWindow(watchForm) == true)
            {
                foreach (FrameworkElement item in _services.SelectedControls)
                {
                    if (item is NDTextBox)
                    {
                        // Every selected NDTextBox receives the window's ValidationRole value.
                        // Other selected controls are left alone.
                        item.SetValue(NDTextBox.ValidationRoleProperty, watchForm.ValidationRole);
                        isAddedVR = true;
                    }
                }
                // The form is marked modified only if at least one text box received the role.
                if (isAddedVR) IsModified = true;
            }
            e.Handled = true;
        }
        #endregion
        #region private void DelValidations_Executed(object sender, ExecutedRoutedEventArgs e)
        private void DelValidations_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            bool isChanged = false;
            foreach (FrameworkElement item in _services.SelectedControls)
            {
                if (item is NDTextBox)
                {
                    // The flag is read before clearing, so clearing boxes that had no role leaves
                    // the form unmodified.
                    if (item.GetValue(NDTextBox.ValidationRoleProperty) != null) isChanged = true;
                    item.ClearValue(NDTextBox.ValidationRoleProperty);
                }
            }
            if (isChanged) IsModified = true;
        }
        #endregion

        #endregion //TOOLS - VALIDATIONS

        #region NDF MENU - METADATA

        #region private void EditMetadata_Executed(object sender, ExecutedRoutedEventArgs e)
        //handlers
        private void EditMetadata_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            EditMetadata();
            e.Handled = true;
        }

        #endregion
        #region private void CopyMetadata_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        private void CopyMetadata_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Copy is enabled only when the form has at least one metadata entry.
            e.CanExecute = _metadata.Count > 0;
            e.Handled = true;
        }
		#endregion
		#region private void CopyMetadata_Executed(object sender, ExecutedRoutedEventArgs e)
		private void CopyMetadata_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CopyMetadata();
            e.Handled = true;
        }
		#endregion

		#region private void PasteMetadata_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		private void PasteMetadata_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Paste is enabled only while the clipboard holds data under this format name.
            e.CanExecute = System.Windows.Clipboard.ContainsData("CALRERIX.XAML_Designer.MetadataList");
            e.Handled = true;
        }
        #endregion
        #region private void PasteMetadata_Executed(object sender, ExecutedRoutedEventArgs e)
        private void PasteMetadata_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            PasteMetadata();
            e.Handled = true;
        }
		#endregion

		#endregion //NDF MENU - METADATA

		#region STYLES TOOLBAR

		#region STYLES TOOLBAR - STORE DEAFULT STYLE

		//handlers
		#region private void StoreDefaultStyle_Executed(object sender, ExecutedRoutedEventArgs e)
		private void StoreDefaultStyle_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            StoreDefaultStyle();
            e.Handled = true;
        }
		#endregion
		#region private void StoreDefaultStyle_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		private void StoreDefaultStyle_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled unless the focused item is a ComponentItem. With no focused item, the
            // command stays enabled.
            var control = _services.FocusedItem;
            e.CanExecute = !(control is ComponentItem);
            e.Handled = true;
        }
		#endregion

		#endregion //STYLES TOOLBAR - STORE DEAFULT STYLE

		#region STYLES TOOLBAR - APPLY DEAFULT STYLE

		//handlers
		#region private void ApplyDefaultStyle_Executed(object sender, ExecutedRoutedEventArgs e)
		private void ApplyDefaultStyle_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RegisterUndoApplyDefaultStyle();
            e.Handled = true;
        }
        #endregion
        #region private void ApplyDefaultStyle_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        private void ApplyDefaultStyle_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // With a control focused, a style must be stored under its exact runtime type, because
            // the dictionary is keyed by Type and a base-type style does not match. Designer
            // components are excluded. With nothing focused, the check is for a stored page style.
            var control = _services.FocusedItem;
            if (control != null)
                e.CanExecute = !(control is IDesignerComponent) && _defaultStyles.ContainsKey(control.GetType());
            else
                e.CanExecute = _defaultStyles.ContainsKey(typeof(NDFormPage));

            e.Handled = true;
        }
		#endregion

		#endregion //STYLES TOOLBAR - APLLY DEAFULT STYLE

		#endregion //STYLES TOOLBAR

		#region UndoRedo functionality

		#region private void RegisterUndo(string actionName, UndoRedoActionHandler doHandler, UndoRedoData doData, UndoRedoActionHandler undoHandler, UndoRedoData undoData)
		/// <summary>
		/// Registers Undo redo action with given parameters
		/// </summary>
		private void RegisterUndo(string actionName, UndoRedoActionHandler doHandler, UndoRedoData doData, UndoRedoActionHandler undoHandler,
			UndoRedoData undoData)
		{
			// The action has no redo handler or redo data.
			_undoEngine.Do(new UndoRedoAction(actionName,
				doHandler, doData,
				undoHandler, undoData, null, null));
			// The adorner refresh is queued at Background priority so it runs after the change has
			// been laid out. It uses the current page's adorner layer, or else the one found above
			// this control.
			Dispatcher.BeginInvoke(new Action(() => (CurrentPageAdornerLayer ?? AdornerLayer.GetAdornerLayer(this)).Update()), DispatcherPriority.Background);
		}
		#endregion
		#region private void RegisterUndo(string actionName, UndoRedoActionHandler doHandler, UndoRedoData doData, UndoRedoActionHandler undoHandler, UndoRedoData undoData, UndoRedoActionHandler redoHandler, UndoRedoData redoData)
		/// <summary>
		/// Registers Undo and Redo redo action with given parameters
		/// </summary>
		private void RegisterUndo(string actionName, UndoRedoActionHandler doHandler, UndoRedoData doData, UndoRedoActionHandler undoHandler, UndoRedoData undoData, UndoRedoActionHandler redoHandler, UndoRedoData redoData)
		{
			// Same as the overload above, but with an explicit redo handler and data.
			_undoEngine.Do(new UndoRedoAction(actionName, doHandler, doData, undoHandler, undoData, redoHandler, redoData));
			Dispatcher.BeginInvoke(new Action(() => (CurrentPageAdornerLayer ?? AdornerLayer.GetAdornerLayer(this)).Update()), DispatcherPriority.Background);
		}
		#endregion
		#region import styles

		#region private void OnDoUndoRedoImportStyles(UndoRedoData data)
		private void OnDoUndoRedoImportStyles(UndoRedoData data)
		{
			// One handler serves do, undo and redo. data[0] is the whole style dictionary to
			// install, and it replaces _defaultStyles rather than merging into it.
			var defStyles = data[0] as Dictionary<Type, Style>;

			_defaultStyles = defStyles;

			// The modified flag is restored from the data, so undoing can return the form to an
			// unmodified state.
			IsModified = data.IsModified;
		}

		#endregion 
		#endregion
		#region apply default style

		#region OnDoUndoRedoApplyDefaultStyle(UndoRedoData data)
		private void OnDoUndoRedoApplyDefaultStyle(UndoRedoData data)
		{
			// Data slots are: 0 the controls, 1 their styles in the same order, 2 the page, and 3
			// the item to focus.
			var controls = data[0] as FrameworkElement[];
			var styles = data[1] as Style[];
			var page = data[2] as NDFormPage;
			var focus = data[3] as FrameworkElement;

			BeginPropsUpdate();

			// With no controls, the first style is applied to the page itself through a
			// FormPageDivProxy bound to that page's design panel.
			if (controls == null || controls.Length == 0)
			{
				if (styles != null && styles.Length > 0)
				{
					var pageProps = new FormPageDivProxy(this);
					pageProps.SetCurrentPage(GetPageDesignPanel(page));
					pageProps.SetPropsFromStyle(styles[0]);
				}
			}
			else
			{
				// Each control is reset first, then given its style's setters. A null style leaves
				// the control reset. The styles array must be at least as long as the controls
				// array.
				for (int i = 0; i < controls.Length; i++)
				{
					ResetControlProperties(controls[i]);

					if (styles[i] == null) continue;

					foreach (Setter setter in styles[i].Setters)
						controls[i].SetValue(setter.Property, setter.Value);
				}
			}

			// Property updates are bracketed by BeginPropsUpdate and EndPropsUpdate.
			EndPropsUpdate();

			// The stored page is shown before selection and focus are restored, so the restored
			// controls are on screen.
			SetCurrentPage(page);
			_services.SetSelected(controls, false);
			_services.SetFocusItem(focus, true, true);

			IsModified = data.IsModified;
		}

		#endregion
		#region RegisterUndoNewControl(FrameworkElement element, ContainerPanelInfo parent, int childIndex)
		private void RegisterUndoNewControl(FrameworkElement element, ContainerPanelInfo parent, int childIndex)
		{
			var list = new FrameworkElement[1];
			// Default properties are applied before the action is registered, so the registered
			// element already carries them. The single element is wrapped in an array with nothing
			// extra to select.
			SetDefaultProperties(element, true, false);
			list[0] = element;
			RegisterUndoNewControls(list, null, parent, childIndex);
		}
		#endregion
		#region RegisterUndoNewControls(FrameworkElement[] elements, FrameworkElement[] toSelect, ContainerPanelInfo parent, int startChildIndex)
		private void RegisterUndoNewControls(FrameworkElement[] elements, FrameworkElement[] toSelect, ContainerPanelInfo parent, int startChildIndex)
		{
			// Focus and selection are captured before deselecting, because the undo data needs
			// them to restore the previous state.
			var currentFocus = _services.FocusedItem;
			var selected = _services.SelectedItems.ToArray();

			_services.DeselectAll(null);

			// With no elements, the controls to select are used instead. If that is also empty,
			// the method returns with nothing registered, after the selection has already been
			// cleared.
			if (elements == null || elements.Length == 0) elements = toSelect;
			if (elements.Length == 0) return;

			var currentPage = ndPagesContainer.FormPage;
			// One element is described by its type name and Name. Several are described by count,
			// so three elements format the plural resource with 3.
			var info = elements.Length == 1
				? string.Format(Properties.Resources.UndoNewControl, elements[0].GetType().Name, elements[0].Name)
				: string.Format(Properties.Resources.UndoNewControls, elements.Length);
			// The do data carries the elements, the page, the items to select, the parent, the
			// start index and the first element. The undo data carries the elements, the page, and
			// the selection and focus captured earlier.
			RegisterUndo(info,
				new UndoRedoActionHandler(OnDoNewControls), new UndoRedoData(elements, currentPage, toSelect, parent, startChildIndex, elements[0]),
				new UndoRedoActionHandler(OnUndoNewControls), new UndoRedoData(elements, currentPage, selected, currentFocus));
		}
		#endregion
		#endregion

		#endregion //UndoRedo functionality
	}
}
