/*
 * Builds Row objects with NewRow and tests them alone and inside a SortableCollectionView. The
 * view is reached only through its IBindingList and ITypedList interfaces, as a grid would reach
 * it. The rows' cells become the list's item properties, so sorting, reading and writing all go
 * through PropertyDescriptors found by cell name. Results are checked by the Id cell, which each
 * test sets to the row's position in the list.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Calrerix.Forms.Silverlight.Controls;
using Xunit;

namespace Calrerix.Tests
{
    /// <summary>
    /// The rows of the data grid: named cells written through the column bindings (Row.Data) and sorted
    /// by a column when a header is clicked (SortableCollectionView).
    /// </summary>
    public class ControlsGridDataTests
    {
        /// <summary>
        /// Writes the cells in the order Name, Qty, Id, which is the column order the view is
        /// expected to report later.
        /// </summary>
        private static Row NewRow(int id, object name, object qty)
        {
            var row = new Row();
            row["Name"] = name;
            row["Qty"] = qty;
            row["Id"] = id;
            return row;
        }

        [Fact]
        public void CellEditThroughDataUpdatesTheRowAndTellsTheGrid()
        {
            var row = NewRow(0, "pen", "1");
            var changed = new List<string>();
            row.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // a column binding reads Data (the row) and writes back a PropertyValueChange
            Assert.Same(row, row.Data);
            // Assigning a PropertyValueChange to Data writes its value into the named cell, and
            // the change is raised as "Data" only, not as "Qty".
            row.Data = new PropertyValueChange("Qty", "5");

            Assert.Equal("5", row["Qty"]);
            Assert.Equal(new[] { "Data" }, changed);
        }

        [Fact]
        public void ValuesAreSavedAsTextAndDisabledCellsAreRemembered()
        {
            var row = NewRow(0, "pen", null);
            row["Done"] = true;
            row.EnableCell("Name", false);

            // Values gives a cell's value as text: true becomes "True" and the int 0 becomes "0",
            // while a null cell stays null rather than an empty string. An unknown cell name reads
            // as null through the indexer.
            Assert.Equal("True", row.Values("Done"));
            Assert.Equal("0", row.Values("Id"));
            Assert.Null(row.Values("Qty"));
            Assert.Null(row["Missing"]);
            Assert.False(row.IsCellEnabled("Name"));
            Assert.True(row.IsCellEnabled("Qty"));

            row.EnableCell("Name", true);
            // After re-enabling, ClearValue empties the cell so the indexer gives null again, and
            // the cell stays enabled.
            row.ClearValue("Name");
            Assert.True(row.IsCellEnabled("Name"));
            Assert.Null(row["Name"]);
        }

        [Fact]
        public void RowsSortByAColumnAsTheGridAsksForIt()
        {
            var rows = new SortableCollectionView { NewRow(0, "pear", "2"), NewRow(1, "apple", "3"), NewRow(2, null, "1"), NewRow(3, "apple", "0") };
            var list = (IBindingList)rows;
            var resets = 0;
            rows.ListChanged += (s, e) => { if (e.ListChangedType == ListChangedType.Reset) resets++; };

            // the grid's view finds the column's property among the list's item properties
            var columns = ((ITypedList)rows).GetItemProperties(null);
            Assert.Equal(new[] { "Name", "Qty", "Id" }, columns.Cast<PropertyDescriptor>().Select(p => p.Name));
            Assert.True(list.SupportsSorting);

            list.ApplySort(columns.Find("Name", false), ListSortDirection.Ascending);
            // Ascending by Name, the null name (Id 2) comes first, and the two "apple" rows keep
            // their original order (Id 1 before Id 3). "pear" (Id 0) comes last, and the whole
            // sort is announced by a single Reset.
            Assert.Equal(new object[] { 2, 1, 3, 0 }, rows.Select(r => r["Id"]));
            Assert.True(list.IsSorted);
            Assert.Equal(1, resets);

            list.ApplySort(columns.Find("Qty", false), ListSortDirection.Descending);
            // Descending by Qty: "3", "2", "1", "0" gives Ids 1, 0, 2, 3.
            Assert.Equal(new object[] { 1, 0, 2, 3 }, rows.Select(r => r["Id"]));

            list.RemoveSort();
            Assert.False(list.IsSorted);
            // RemoveSort clears IsSorted but leaves the rows in their last sorted order; the
            // insertion order is not restored.
            Assert.Equal(new object[] { 1, 0, 2, 3 }, rows.Select(r => r["Id"]));
        }

        [Fact]
        public void CellsOfDifferentTypesSortByTheirText()
        {
            // Qty holds the ints 10 and 1 and the string "9". Ascending gives 1 (Id 2), then 10
            // (Id 0), then "9" (Id 1), because as text "10" sorts before "9".
            var rows = new SortableCollectionView { NewRow(0, "b", 10), NewRow(1, "a", "9"), NewRow(2, "c", 1) };
            var qty = ((ITypedList)rows).GetItemProperties(null).Find("Qty", false);

            ((IBindingList)rows).ApplySort(qty, ListSortDirection.Ascending);

            // 1 and 10 (ints) compare as numbers; against the string "9" they compare as text
            Assert.Equal(new object[] { 2, 0, 1 }, rows.Select(r => r["Id"]));
        }

        [Fact]
        public void CellPropertyWritesTheCell()
        {
            var rows = new SortableCollectionView { NewRow(0, "pen", "1") };
            var name = ((ITypedList)rows).GetItemProperties(null).Find("Name", false);

            // SetValue on a descriptor from GetItemProperties writes straight into the row's cell,
            // as the indexer then shows.
            name.SetValue(rows[0], "ink");

            Assert.Equal("ink", name.GetValue(rows[0]));
            Assert.Equal("ink", rows[0]["Name"]);
        }
    }
}
