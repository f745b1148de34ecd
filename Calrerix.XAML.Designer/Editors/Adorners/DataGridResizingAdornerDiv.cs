/*
 * Adds designer tools to the resizing adorner over an NDDataGrid: thumbs that add a row, delete
 * the selected rows, toggle whether the current cell is enabled, and open the column collection
 * editor. The constructor rejects any other element, builds each thumb through the base class's
 * BuildAdornerTool and wires a PreviewMouseUp handler to it. The toggle thumb starts disabled, and
 * the grid's CurrentCellChanged event turns it on whenever a valid cell is current.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Calrerix.Forms.Silverlight.Controls;
using Calrerix.Controls.Design;
using Calrerix.XAML.Designer.Properties;

namespace Calrerix.XAML.Designer.Editors.Adorners
{/// <summary>
    /// To Add/Remove/Resize rows/columns in DataGrid
    /// </summary>
    class DataGridResizingAdornerDiv : ResizingAdornerDiv
    {
        /// <summary>
        /// Kept as a field, unlike the other thumbs, because dataGrid_CurrentCellChanged must
        /// switch its IsEnabled later.
        /// </summary>
        Thumb _toggCell;
        /// <summary>
        /// The adorned element, cast once in the constructor; every handler works on it, and after
        /// construction it is never null.
        /// </summary>
        NDDataGrid _dataGrid;

        public DataGridResizingAdornerDiv(UIElement adornedElement, IDesignFormContainer client)
            : base(adornedElement, client)
            
        {
            // A non-NDDataGrid element makes the cast yield null and construction fails with
            // ArgumentException, so the handlers below can rely on a grid.
            _dataGrid = adornedElement as NDDataGrid;
            if (_dataGrid == null)
            {
                throw new ArgumentException("Invalid element type (expected NDDataGrid)!");
            }
            
            // Each tool gets a style key and a tooltip resource string and reacts on
            // PreviewMouseUp; local thumbs need no field because their handlers only touch
            // _dataGrid.
            Thumb addNewItem = BuildAdornerTool("DataGridAddItemThumbStyle", Properties.Resources.TTAdornerBtnAddRow);
            addNewItem.PreviewMouseUp += addRow_PreviewMouseUp;

            Thumb delSelItems = BuildAdornerTool("DataGridDelItemsThumbStyle", Properties.Resources.TTAdornerBtnDelRow);
            delSelItems.PreviewMouseUp += delRow_PreviewMouseUp;

            _toggCell = BuildAdornerTool("DataGridToggleCellThumbStyle", Properties.Resources.TTAdornerBtnToggleCell);
            _toggCell.PreviewMouseUp += toggleCell_PreviewMouseUp;
            _toggCell.IsEnabled = false; // Because `CurrentCell` not set - offset effect - belov uses CurrentCellChanged

            Thumb editCols = BuildAdornerTool("DataGridEditColsThumbStyle", Properties.Resources.TTAdornerBtnEditCols);
            editCols.PreviewMouseUp += editCols_PreviewMouseUp;

            // Subscribed last, once _toggCell exists, so the toggle thumb's enabled state follows
            // the grid's current cell from here on.
            _dataGrid.CurrentCellChanged += dataGrid_CurrentCellChanged;
        }

        void addRow_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_dataGrid.Columns.Count > 0)
            {
                _dataGrid.AddRow();
            }
            e.Handled = true;
        }

        /// <summary>
        /// Add row
        /// </summary>
        void addRow_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // With no columns no row is added; the event is still marked handled so the mouse-up
            // stops routing here.
            if (_dataGrid.Columns.Count > 0)
            {
                _dataGrid.AddRow();
            }
            e.Handled = true;
        }

        /// <summary>
        /// Delete selected row 
        /// </summary>
        void delRow_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            {
                Row row;
                // Walks SelectedItems from the end so that, if DeleteRow removes a row from the
                // selection, the items not yet visited keep their indices; with two selected rows,
                // index 1 is deleted before index 0.
                for (int i = _dataGrid.SelectedItems.Count - 1; i >= 0; i--)
                {
                    // A selected item that is not a Row reaches DeleteRow as null.
                    row = _dataGrid.SelectedItems[i] as Row;
                    _dataGrid.DeleteRow(row);
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Toggle the selected cell Enabled/Disabled
        /// </summary>
        void toggleCell_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            Row row = _dataGrid.CurrentRow;
            DataGridColumn col = _dataGrid.CurrentColumn;
            // Nothing happens without both a current row and a current column; this handler leaves
            // e.Handled false.
            if (row != null && col != null)
            {
                // Reads the cell's present state and writes its opposite, so an enabled cell
                // becomes disabled and a disabled one enabled.
                bool chk = _dataGrid.IsCellEnabled(row, col);
                _dataGrid.EnableCell(row, col, !chk);
                // Focus returns to the cell container, and CurrentCell is set again to the same
                // row and column so that cell stays current after the toggle.
                if (_dataGrid.CurrentCellContainer != null)
                {
                    _dataGrid.CurrentCellContainer.Focus();
                }
                _dataGrid.CurrentCell = new DataGridCellInfo(row, col);
            }
        }

        /// <summary>
        /// Edit columns
        /// </summary>
        void editCols_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Passes the grid and the property name "Columns" to the studio's collection editor;
            // the event is not marked handled.
            XamlProjectAddin.StudioSandbox.EditCollection(_dataGrid, "Columns");
        }

        /// <summary>
        /// Enabling/disabling `toggleCell`
        /// </summary>
        void dataGrid_CurrentCellChanged(object sender, EventArgs e)
        {
            // IsValid is false when no cell is current, which disables the toggle thumb again.
            _toggCell.IsEnabled = _dataGrid.CurrentCell.IsValid;
        }

        /// <summary>
        /// Seek cell on Z-axis
        /// </summary>
        HitTestResultBehavior CellHitTestResult(HitTestResult result)
        {
            for (DependencyObject d = result.VisualHit; d != null; d = VisualTreeHelper.GetParent(d))
            {
                DataGridCell cell = d as DataGridCell;
                if (cell != null && !cell.IsEnabled)
                {
                    // Update selection state; SelectedItem is the last cell clicked in or dragged across
                    if (!_dataGrid.SelectedItems.Contains(cell.DataContext))
                    {
                        _dataGrid.SelectedItem = cell.DataContext;
                    }
                    else                            // Click in previous selection: update current item; retain existing selection
                    {
                        _dataGrid.CurrentItem = cell.DataContext;
                    }
                    // Give keyboard focus to the row as well, since the cell is visually on top with UIElement above
                    _dataGrid.CurrentCell = new DataGridCellInfo(cell);
                    Keyboard.Focus(cell);
                    cell.Focus();
                    return HitTestResultBehavior.Stop;
                }
            }
            return HitTestResultBehavior.Continue;
        }
    }
}
