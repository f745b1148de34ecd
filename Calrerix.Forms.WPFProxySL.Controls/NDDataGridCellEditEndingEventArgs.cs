/*
 * Adds a RowCell and the cell's previous value to the standard edit-ending arguments. The base
 * editing element is passed as null, so EditingElement gives nothing through this type.
 */
using System.Windows.Controls;
using System.Windows;
using Calrerix.Studio.Core;

namespace Calrerix.Forms.Silverlight.Controls
{
    public class NDDataGridCellEditEndingEventArgs : DataGridCellEditEndingEventArgs
    {
        public readonly RowCell Cell;
        public readonly object OldValue;

        public NDDataGridCellEditEndingEventArgs(DataGridColumn column, DataGridRow row, DataGridEditAction editAction, 
            RowCell cell, object oldValue)
            : base(column, row, null, editAction)
        {
            this.Cell = cell;
            this.OldValue = oldValue;
        }
    }
}
