/*
 * Design-time adorner for an NDDataGrid that adds four buttons to the resizing behaviour it
 * inherits from ResizingAdorner: add a row, delete the selected rows, toggle whether the current
 * cell is enabled, and edit the Columns collection. The constructor builds each button from a
 * style key and a resource value and wires its PreviewMouseUp handler. The handlers share the grid
 * reference. The toggle button follows the grid's CurrentCellChanged event, so it can only be used
 * while a cell is current.
 */
using Calrerix.Controls.Design;
using Calrerix.Forms.Silverlight.Controls;
using Calrerix.XAML.Designer.Properties;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Calrerix.XAML.Designer.Editors.Adorners
{
    class DataGridResizingAdorner : ResizingAdorner
    {
        /// <summary>
        /// Kept as a field, unlike the other three buttons, because dataGrid_CurrentCellChanged has
        /// to enable and disable it after construction.
        /// </summary>
        System.Windows.Controls.Primitives.Thumb _toggCell;
        NDDataGrid _dataGrid;

        public DataGridResizingAdorner(UIElement adornedElement, IDesignFormContainer client)
            : base(adornedElement, client)
        {

            _dataGrid = adornedElement as NDDataGrid;
            if (_dataGrid == null)
            {
                // The base constructor has already run at this point, and every handler below
                // relies on _dataGrid being non-null.
                throw new ArgumentException("Invalid element type (expected NDDataGrid)!");
            }

            var btnAddRow = BuildAdornerButton("DataGridAddItemThumbStyle", Properties.Resources.TTAdornerBtnAddRow);
            btnAddRow.PreviewMouseUp += addRow_PreviewMouseUp;

            var btnDelRow = BuildAdornerButton("DataGridDelItemsThumbStyle", Properties.Resources.TTAdornerBtnDelRow);
            btnDelRow.PreviewMouseUp += delRow_PreviewMouseUp;


            _toggCell = BuildAdornerButton("DataGridToggleCellThumbStyle", Properties.Resources.TTAdornerBtnToggleCell);
            _toggCell.PreviewMouseUp += toggleCell_PreviewMouseUp;
            // Starts disabled and stays so until CurrentCellChanged reports a valid current cell.
            _toggCell.IsEnabled = false;

            var btnEditCols = BuildAdornerButton("DataGridEditColsThumbStyle", Properties.Resources.TTAdornerBtnEditCols);
            btnEditCols.PreviewMouseUp += editCols_PreviewMouseUp;

            _dataGrid.CurrentCellChanged += dataGrid_CurrentCellChanged;
        }


        void addRow_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A row is added only when the grid has at least one column, but the event is marked
            // handled either way so it goes no further.
            if (_dataGrid.Columns.Count > 0)
                _dataGrid.AddRow();
            e.Handled = true;
        }

        void delRow_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Walks SelectedItems from the end so the indices still to visit stay valid if
            // DeleteRow also removes the row from the selection. Items that are not Row reach
            // DeleteRow as null.
            for (int ii = _dataGrid.SelectedItems.Count - 1; ii >= 0; ii--)
            {
                var row = _dataGrid.SelectedItems[ii] as Row;
                _dataGrid.DeleteRow(row);
            }
            e.Handled = true;
        }

        void toggleCell_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var row = _dataGrid.CurrentRow;
            var column = _dataGrid.CurrentColumn;

            if (row != null && column != null)
            {
                // Flips the cell's enabled flag, then refocuses the cell container and reassigns
                // CurrentCell to the same row and column so the current cell stays on the toggled
                // cell.
                var isEnabled = _dataGrid.IsCellEnabled(row, column);
                _dataGrid.EnableCell(row, column, !isEnabled);

                if (_dataGrid.CurrentCellContainer != null)
                {
                    _dataGrid.CurrentCellContainer.Focus();
                }

                _dataGrid.CurrentCell = new DataGridCellInfo(row, column);
            }
        }

        void editCols_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Opens collection editing for the grid's Columns property through
            // XamlProjectAddin.StudioSandbox.
            XamlProjectAddin.StudioSandbox.EditCollection(_dataGrid, "Columns", null);
        }

        void dataGrid_CurrentCellChanged(object sender, EventArgs e)
        {
            // Keeps the toggle button usable only while the grid has a valid current cell.
            _toggCell.IsEnabled = _dataGrid.CurrentCell.IsValid;
        }


        System.Windows.Media.HitTestResultBehavior CellHitTestResult(System.Windows.Media.HitTestResult result)
        {
            // find cell
            for (DependencyObject visual = result.VisualHit; visual != null; visual = System.Windows.Media.VisualTreeHelper.GetParent(visual))
            {
                DataGridCell cell = visual as DataGridCell;
                if (cell != null && !cell.IsEnabled)
                {
                    if (!_dataGrid.SelectedItems.Contains(cell.DataContext))
                        _dataGrid.SelectedItem = cell.DataContext;
                    else
                        _dataGrid.CurrentItem = cell.DataContext;
                    _dataGrid.CurrentCell = new DataGridCellInfo(cell);
                    System.Windows.Input.Keyboard.Focus(cell);
                    cell.Focus();
                    return System.Windows.Media.HitTestResultBehavior.Stop;
                }
            }
            return System.Windows.Media.HitTestResultBehavior.Continue;
        }
    }
}
