/*
 * Routed command handlers of the canvas designer. Each Executed handler forwards to a designer
 * operation, often a RegisterUndo… method given a mode such as AlignMode or SizeMode, or a page
 * index, and then marks the event handled. Each CanExecute handler decides enabling from the
 * selection count, the page list, the stored default styles, the metadata or the clipboard. The
 * editing work itself lives in other members of the partial class and in _services. The handlers
 * that change the form directly here (schema mappings, validation rules) set IsModified
 * themselves.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Calrerix.Controls.Design;
using Calrerix.Forms.Silverlight.Controls;
using Calrerix.Studio.Core.Designers;
using Calrerix.Studio.Core.XmlSchema;
using Calrerix.XAML.Designer.Validations;
using Calrerix.XAML.Designer.Windows;

namespace Calrerix.XAML.Designer.Editors
{
    /// <summary>
    /// Handlers of the designer commands (bound in CanvasDesignerControl.xaml), of the page
    /// combo boxes of the toolbar and of the schema map events.
    /// </summary>
    public partial class CanvasDesignerControl
    {
        #region Can execute

        /// <summary>
        /// Setting Handled stops the CanExecute query from routing further, so each handler here
        /// alone decides whether its command is enabled.
        /// </summary>
        private void Always_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// Enabled from two selected items up; a single selected item disables it.
        /// </summary>
        private void MultiSelectedAction_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _services.SelectedCount >= 2;
            e.Handled = true;
        }

        /// <summary>
        /// Checks ClientSelectedItemsCount, not the SelectedCount used by the multi-selection
        /// check; one item is enough.
        /// </summary>
        private void SelectedAction_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _services.ClientSelectedItemsCount >= 1;
            e.Handled = true;
        }

        /// <summary>
        /// Keeps any command bound to it permanently disabled.
        /// </summary>
        private void UnsupportedAction_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            e.Handled = true;
        }

        private void ActiveDocument_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = IsActiveDocument;
            e.Handled = true;
        }

        #endregion

        #region Cut, copy, paste, delete, select all

        /// <summary>
        /// The command parameter is passed unchanged to both Cut and CanCut, so the same parameter
        /// decides enabling and execution; copy and paste follow the same pattern.
        /// </summary>
        private void Cut_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Cut(e.Parameter);
            e.Handled = true;
        }

        private void Cut_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanCut(e.Parameter);
            e.Handled = true;
        }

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

        private void Delete_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RegisterUndoDeleteControls();
            e.Handled = true;
        }

        private void SelectAll_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _services.SelectAll();
            e.Handled = true;
        }

        #endregion

        #region Align, size, snap, z-order, grid

        private void AlignLeft_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RegisterUndoAlignControls(AlignMode.Left);
            e.Handled = true;
        }

        /// <summary>
        /// The V command maps to AlignMode.Center and the H command below maps to AlignMode.Middle;
        /// keep this pairing when changing the modes.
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

        private void AlignTop_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RegisterUndoAlignControls(AlignMode.Top);
            e.Handled = true;
        }

        private void AlignCenterH_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RegisterUndoAlignControls(AlignMode.Middle);
            e.Handled = true;
        }

        private void AlignBottom_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RegisterUndoAlignControls(AlignMode.Bottom);
            e.Handled = true;
        }

        /// <summary>
        /// The three size commands pick SizeMode.Horizontal, Vertical and Both respectively.
        /// </summary>
        private void ResizeHorz_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RegisterUndoSizeControls(SizeMode.Horizontal);
            e.Handled = true;
        }

        private void ResizeVert_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RegisterUndoSizeControls(SizeMode.Vertical);
            e.Handled = true;
        }

        private void Resize_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RegisterUndoSizeControls(SizeMode.Both);
            e.Handled = true;
        }

        /// <summary>
        /// Snapping has one command per axis, and each passes a single SnapMode.
        /// </summary>
        private void SnapHorz_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RegisterUndoSnapControls(SnapMode.Horizontal);
            e.Handled = true;
        }

        private void SnapVert_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RegisterUndoSnapControls(SnapMode.Vertical);
            e.Handled = true;
        }

        private void BringToFront_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RegisterUndoBringToFront();
            e.Handled = true;
        }

        private void SendToBack_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RegisterUndoSendToBack();
            e.Handled = true;
        }

        private void Grid_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Toggles through the property, so the IsGridShown setter runs on every toggle.
            IsGridShown = !IsGridShown;
            e.Handled = true;
        }

        #endregion

        #region Pages

        /// <summary>
        /// The page-format combo works as a menu: a chosen format is applied and the selection is
        /// cleared, so picking the same format again raises SelectionChanged again.
        /// </summary>
        private void PageFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cb = sender as ComboBox;
            if (cb != null && cb.SelectedItem != null)
            {
                // An item that is not a PageFormat is skipped, but the combo is still reset.
                var format = cb.SelectedItem as NDFormPagesContainer.PageFormat;
                if (format != null)
                    RegisterUndoSetPagesSize(format);
                // Clearing raises SelectionChanged again with no selected item, and the null check
                // above turns that second call into a no-op.
                cb.SelectedItem = null;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Shows the page at the chosen index; the -1 reported when the combo is cleared is
        /// skipped. This handler does not set Handled.
        /// </summary>
        private void SelectedPage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cb = sender as ComboBox;
            if (cb != null && cb.SelectedIndex != -1)
                DesignPageShow(cb.SelectedIndex);
        }

        private void PageAdd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // A plain add passes -1, while insert-after passes CurrentPageIndex + 1, e.g. 3 when
            // page 2 is current.
            DesignPageAdd(-1);
            e.Handled = true;
        }

        private void PageInsertAfter_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DesignPageAdd(CurrentPageIndex + 1);
            e.Handled = true;
        }

        private void PageDelete_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DesignPageDelete();
            e.Handled = true;
        }

        private void PageDelete_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // At least one page has to remain, so deletion is enabled only with two or more pages.
            e.CanExecute = ndPagesContainer.Children.Count > 1;
            e.Handled = true;
        }

        private void PagePrevious_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DesignPagePrevious();
            e.Handled = true;
        }

        private void PagePrevious_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled when the shown page exists and its index is above 0; a page not found in
            // Children gives -1, which also disables it.
            e.CanExecute = ndPagesContainer.FormPage != null && ndPagesContainer.Children.IndexOf(ndPagesContainer.FormPage) > 0;
            e.Handled = true;
        }

        private void PageNext_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DesignPageNext();
            e.Handled = true;
        }

        private void PageNext_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled when a page follows the shown one; with 3 pages and FormPage at index 2, 2+1
            // < 3 is false, so Next is disabled on the last page.
            e.CanExecute = ndPagesContainer.FormPage != null &&
                ndPagesContainer.Children.IndexOf(ndPagesContainer.FormPage) + 1 < ndPagesContainer.Children.Count;
            e.Handled = true;
        }

        #endregion

        #region Schema map

        /// <summary>
        /// Shows the changed mappings in the adorners of the controls and marks the form modified.
        /// </summary>
        private void xmlSchema_ControlMapChanged(object sender, SchemaMapChangedEventArgs e)
        {
            // Only events from this designer's own schema are applied; others are ignored and do
            // not mark the form modified.
            if (sender == _xmlSchema)
            {
                // AllNodes with no new control means every mapping was removed, so all controls
                // are unmapped at once.
                if (e.AllNodes && e.NewControl == null)
                    _services.UnmapAllControls();
                else
                {
                    // Otherwise the old control is unmapped before the new one is mapped, so
                    // moving a node from one control to another updates both; either side may be
                    // null.
                    if (e.OldControl != null)
                        _services.UnmapControl(e.OldControl);
                    if (e.NewControl != null)
                        _services.MapControl(e.NewControl, e.Node);
                }
                IsModified = true;
            }
        }

        /// <summary>
        /// Any property change on the schema marks the form modified, whichever property it is.
        /// </summary>
        private void xmlSchema_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IsModified = true;
        }

        #endregion

        #region Form server, references, import

        private void Publish_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // true selects publishing and false a plain save to the server; both go through
            // PublishSaveAsync.
            PublishSaveAsync(true);
            e.Handled = true;
        }

        private void SaveToServer_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            PublishSaveAsync(false);
            e.Handled = true;
        }

        private void Import_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Import();
            e.Handled = true;
        }

        private void Upload_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _services.UploadAssemblies(this);
            e.Handled = true;
        }

        private void References_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            EditReferences();
            e.Handled = true;
        }

        #endregion

        #region Styles and metadata

        private void ExportStyles_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ExportStyles();
            e.Handled = true;
        }

        private void ExportStyles_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Export needs at least one stored default style.
            e.CanExecute = _defaultStyles.Count > 0;
            e.Handled = true;
        }

        private void ImportStyles_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ImportStyles();
            e.Handled = true;
        }

        private void StoreDefaultStyle_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            StoreDefaultStyle();
            e.Handled = true;
        }

        private void StoreDefaultStyle_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Default styles cannot be stored from a designer component; with nothing focused the
            // check passes, because null is not an IDesignerComponent.
            e.CanExecute = !(_services.FocusedItem is IDesignerComponent);
            e.Handled = true;
        }

        private void ApplyDefaultStyle_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RegisterUndoApplyDefaultStyle();
            e.Handled = true;
        }

        private void ApplyDefaultStyle_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // A focused control needs a default style stored for its exact runtime type and must
            // not be a designer component; with nothing focused, the style stored for NDFormPage
            // decides.
            var control = _services.FocusedItem;
            if (control != null)
                e.CanExecute = !(control is IDesignerComponent) && _defaultStyles.ContainsKey(control.GetType());
            else
                e.CanExecute = _defaultStyles.ContainsKey(typeof(NDFormPage));
            e.Handled = true;
        }

        private void EditMetadata_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            EditMetadata();
            e.Handled = true;
        }

        private void CopyMetadata_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CopyMetadata();
            e.Handled = true;
        }

        private void CopyMetadata_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Both null and empty metadata disable copying.
            e.CanExecute = _metadata != null && _metadata.Count > 0;
            e.Handled = true;
        }

        private void PasteMetadata_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            PasteMetadata();
            e.Handled = true;
        }

        private void PasteMetadata_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled only while the clipboard holds data in the metadata list format named by
            // CanvasDesignerServices.
            e.CanExecute = Clipboard.ContainsData(CanvasDesignerServices.CLIPBOARD_METADATA_LIST);
            e.Handled = true;
        }

        #endregion

        #region Tools

        private void ToolBorder_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // false here and true in ToolBordersAll_Executed choose between converting the
            // selected text blocks and converting all of them.
            ToolTextBlocksToBorders(false);
            e.Handled = true;
        }

        private void ToolBorder_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Needs at least one TextBlock among the selected items; derived types match the is
            // test too.
            e.CanExecute = _services.SelectedItems.Any(c => c is TextBlock);
            e.Handled = true;
        }

        private void ToolBordersAll_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ToolTextBlocksToBorders(true);
            e.Handled = true;
        }

        /// <summary>
        /// Sets a validation rule (regular expression) on the selected text boxes.
        /// </summary>
        private void Validations_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Copied into an array because the selection is read twice: the first text box seeds
            // the window, and every box then receives the result.
            var textBoxes = _services.SelectedItems.OfType<NDTextBox>().ToArray();
            if (textBoxes.Length > 0)
            {
                // The first box's rule is cast with as, so a rule of any other type reaches the
                // window as null.
                var window = new ValidationsWindow(textBoxes[0].ValidationRole as DesignRegularExpressionRole);
                // ShowWindow returns a nullable bool; only true applies the rule, so false or null
                // leave every box unchanged and the form unmodified.
                if (_studioSandbox.ShowWindow(window) == true)
                {
                    foreach (var textBox in textBoxes)
                        textBox.SetValue(NDTextBox.ValidationRoleProperty, window.ValidationRole);
                    IsModified = true;
                }
            }
            e.Handled = true;
        }

        private void DelValidations_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // IsModified is set only when at least one box had a rule; ClearValue runs on every
            // box either way.
            bool isChanged = false;
            foreach (var textBox in _services.SelectedItems.OfType<NDTextBox>())
            {
                if (textBox.GetValue(NDTextBox.ValidationRoleProperty) != null)
                    isChanged = true;
                textBox.ClearValue(NDTextBox.ValidationRoleProperty);
            }
            if (isChanged)
                IsModified = true;
            e.Handled = true;
        }

        #endregion
    }
}
