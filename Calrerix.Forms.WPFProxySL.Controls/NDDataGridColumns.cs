/*
 * Helpers for duplicating data grid columns. CreateTemplate and CreateFromTemplate dispatch to the
 * combo box and text column types' own conversion methods. CreateFromTemplate falls back to a XAML
 * round trip, which builds a new column from the saved markup of any other column.
 * CopyCommonProperties carries the shared settings from one column to another.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace Calrerix.Forms.Silverlight.Controls
{
    internal static class NDDataGridColumns
    {
        /// <summary>
        /// Returns null for a column that is neither a combo box column nor a text column.
        /// </summary>
        public static DataGridColumn    CreateTemplate(DataGridColumn origColumn, NDDataGrid ownerGrid)
        {
            if (origColumn is NDDataGridComboBoxColumn)
                return ((NDDataGridComboBoxColumn)origColumn).CreateTemplate();

            if (origColumn is NDDataGridTextColumn)
                return ((NDDataGridTextColumn)origColumn).CreateTemplate();

            return null;
        }

        public static DataGridColumn    CreateFromTemplate(DataGridColumn origColumn)
        {
            // The combo box check comes first, so a column that both types accept is created as a
            // combo box column.
            if (NDDataGridComboBoxColumn.CanCreateFrom(origColumn))
                return NDDataGridComboBoxColumn.FromTemplate(origColumn);

            if (NDDataGridTextColumn.CanCreateFrom(origColumn))
                return NDDataGridTextColumn.FromTemplate(origColumn);

            // generic column creation, uses XAML serialization/deserialization
            return XamlReader.Parse(XamlWriter.Save(origColumn)) as DataGridColumn;
        }

        // copy one column's properties to the other one (used when duplicating the column)
        // does not change CellTemplate, CellEditingTemplate

        public static void CopyCommonProperties(DataGridColumn colSrc, DataGridColumn colDst)
        {
            // Display index and sort direction are copied as well, so the copy takes the same
            // position value and sort state.
            colDst.CanUserReorder = colSrc.CanUserReorder;
            colDst.CanUserResize = colSrc.CanUserResize;
            colDst.CanUserSort = colSrc.CanUserSort;
            colDst.DisplayIndex = colSrc.DisplayIndex;
            colDst.Header = colSrc.Header;
            colDst.IsReadOnly = colSrc.IsReadOnly;
            colDst.MaxWidth = colSrc.MaxWidth;
            colDst.MinWidth = colSrc.MinWidth;
            colDst.SortMemberPath = colSrc.SortMemberPath;
            colDst.SortDirection = colSrc.SortDirection;
            colDst.Visibility = colSrc.Visibility;
            colDst.Width = colSrc.Width;
        }
    } // end class NDDataGridColumns
} // end ns
