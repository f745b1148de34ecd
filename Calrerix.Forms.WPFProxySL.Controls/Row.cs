using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace Calrerix.Forms.Silverlight.Controls
{
    /// <summary>
    /// One row of an NDDataGrid (or NDListBox): cell values by column name and the cells that are
    /// disabled. Every grid column binds to <see cref="Data"/> through RowIndexConverter with the column
    /// name as parameter: reading Data gives the row itself, writing it takes a PropertyValueChange, and
    /// any cell change raises PropertyChanged("Data") so that all cells of the row read their values again.
    /// </summary>
    public class Row : INotifyPropertyChanged
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private readonly HashSet<string> _disabledCells = new HashSet<string>();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Value of a cell; null for a column the row has no value for.
        /// </summary>
        public object this[string columnName]
        {
            get
            {
                object value;
                _values.TryGetValue(columnName, out value);
                return value;
            }
            set
            {
                _values[columnName] = value;
                OnPropertyChanged("Data");
            }
        }

        /// <summary>
        /// The row for the grid's bindings; set with a PropertyValueChange to change one cell.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public object Data
        {
            get { return this; }
            set
            {
                var change = value as PropertyValueChange;
                if (change != null)
                {
                    this[change.Name] = change.Value;
                }
            }
        }

        /// <summary>
        /// Value of a cell as text (as it is saved in the grid's data source); null when there is none.
        /// </summary>
        public string Values(string columnName)
        {
            object value = this[columnName];
            return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public bool IsCellEnabled(string columnName)
        {
            return !_disabledCells.Contains(columnName);
        }

        public void EnableCell(string columnName, bool enable)
        {
            if (enable)
                _disabledCells.Remove(columnName);
            else
                _disabledCells.Add(columnName);
        }

        /// <summary>
        /// Removes the value of a cell (its column was removed from the grid).
        /// </summary>
        public void ClearValue(string columnName)
        {
            if (_values.Remove(columnName))
            {
                OnPropertyChanged("Data");
            }
        }

        /// <summary>
        /// Names of the columns the row has values for.
        /// </summary>
        internal IEnumerable<string> ColumnNames
        {
            get { return _values.Keys; }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
