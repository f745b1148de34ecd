using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace Calrerix.Forms.Silverlight.Controls
{
    /// <summary>
    /// The rows of an NDDataGrid (or NDListBox). Row values live in named cells rather than in properties,
    /// so the list describes its items by their cells (one property per column name, ITypedList) and sorts
    /// them itself (IBindingList sorting): a click on a column header sorts by the column's SortMemberPath.
    /// </summary>
    public class SortableCollectionView : BindingList<Row>, ITypedList
    {
        private bool _isSorted;
        private PropertyDescriptor _sortProperty;
        private ListSortDirection _sortDirection;

        #region Sorting

        protected override bool SupportsSortingCore
        {
            get { return true; }
        }

        protected override bool IsSortedCore
        {
            get { return _isSorted; }
        }

        protected override PropertyDescriptor SortPropertyCore
        {
            get { return _sortProperty; }
        }

        protected override ListSortDirection SortDirectionCore
        {
            get { return _sortDirection; }
        }

        /// <summary>
        /// Orders the rows by the value of a cell (stable: rows with equal values keep their order).
        /// </summary>
        protected override void ApplySortCore(PropertyDescriptor prop, ListSortDirection direction)
        {
            var comparer = Comparer<object>.Create(CompareCells);
            Row[] sorted = direction == ListSortDirection.Ascending
                ? Items.OrderBy(row => prop.GetValue(row), comparer).ToArray()
                : Items.OrderByDescending(row => prop.GetValue(row), comparer).ToArray();

            for (int i = 0; i < sorted.Length; i++)
            {
                Items[i] = sorted[i];
            }

            _isSorted = true;
            _sortProperty = prop;
            _sortDirection = direction;
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        /// <summary>
        /// Leaves the rows in their present order.
        /// </summary>
        protected override void RemoveSortCore()
        {
            _isSorted = false;
            _sortProperty = null;
        }

        /// <summary>
        /// Nulls first; values of one comparable type by their own order; anything else by its text.
        /// </summary>
        private static int CompareCells(object x, object y)
        {
            if (x == null)
                return y == null ? 0 : -1;
            if (y == null)
                return 1;
            if (x.GetType() == y.GetType() && x is IComparable)
                return ((IComparable)x).CompareTo(y);
            return string.Compare(Convert.ToString(x, CultureInfo.CurrentCulture), Convert.ToString(y, CultureInfo.CurrentCulture), StringComparison.CurrentCulture);
        }

        #endregion

        #region ITypedList

        /// <summary>
        /// One property per cell name found in the rows, in the order the names first appear.
        /// </summary>
        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            var names = new List<string>();
            foreach (Row row in Items)
            {
                foreach (string name in row.ColumnNames)
                {
                    if (!names.Contains(name))
                        names.Add(name);
                }
            }

            return new PropertyDescriptorCollection(names.Select(name => (PropertyDescriptor)new CellPropertyDescriptor(name)).ToArray());
        }

        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            return typeof(Row).Name;
        }

        #endregion

        /// <summary>
        /// A cell of every row, seen as a property of the row.
        /// </summary>
        private class CellPropertyDescriptor : PropertyDescriptor
        {
            public CellPropertyDescriptor(string name)
                : base(name, null)
            {
            }

            public override Type ComponentType
            {
                get { return typeof(Row); }
            }

            public override bool IsReadOnly
            {
                get { return false; }
            }

            public override Type PropertyType
            {
                get { return typeof(object); }
            }

            public override bool CanResetValue(object component)
            {
                return false;
            }

            public override object GetValue(object component)
            {
                return ((Row)component)[Name];
            }

            public override void ResetValue(object component)
            {
            }

            public override void SetValue(object component, object value)
            {
                ((Row)component)[Name] = value;
            }

            public override bool ShouldSerializeValue(object component)
            {
                return false;
            }
        }
    }
}
