/*
 * A WPF DataGrid subclass whose items are Row objects held in one SortableCollectionView, with
 * per-cell enabled state, add and delete helpers, and a DataSource string that round-trips the
 * grid's contents as XML. Each column added to Columns is bound to the row's Data through a shared
 * RowIndexConverter with the column's SortMemberPath as parameter, so SortMemberPath is the key
 * for values and enabled flags. DataSource text set before the grid loads is parsed and held until
 * the Loaded handler turns it into rows; reading DataSource serializes the current rows after
 * committing any pending edit. Disabled cells get the DisabledCell brushes whenever their cell
 * container can be found: on row loading, in EnableCell, and when either brush changes. Unloading
 * rows resets those brushes, and the design-time members clone the grid for saving and rebuild
 * columns and data on load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Xml.Linq;
using Calrerix.Controls.Design;
using Calrerix.Studio.Core.XAML;

namespace Calrerix.Forms.Silverlight.Controls
{
    public class NDDataGrid : DataGrid, IDesignCustomControl
    {

        public event CellMouseClickEventHandler CellClick;

        public event CellMouseClickEventHandler CellDoubleClick;

        public event NDDataGridCellEditEndingEventHandler CellEditEnding;

        public event DeletingItemEventHandler DeletingItem;

        /// <summary>
        /// Changing either disabled-cell brush repaints every disabled cell whose container
        /// currently exists, through OnDisabledCellPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty DisabledCellBackgroundProperty = DependencyProperty.Register("DisabledCellBackground", typeof(Brush), typeof(NDDataGrid),
            new PropertyMetadata(new SolidColorBrush(Colors.DarkGray), OnDisabledCellPropertyChanged));

        public static readonly DependencyProperty DisabledCellForegroundProperty = DependencyProperty.Register("DisabledCellForeground", typeof(Brush), typeof(NDDataGrid),
            new PropertyMetadata(new SolidColorBrush(Colors.Gray), OnDisabledCellPropertyChanged));

        /// <summary>
        /// Registered in the static constructor rather than inline, because its default is the
        /// gradient brush built there.
        /// </summary>
        public static readonly DependencyProperty ColumnHeaderBackgroundProperty;


        /// <summary>
        /// Null when the current item is not a Row.
        /// </summary>
        public Row CurrentRow => this.CurrentItem as Row;


        /// <summary>
        /// Reads DataGrid's non-public CurrentCellContainer through the PropertyInfo cached in the
        /// static constructor.
        /// </summary>
        public DataGridCell CurrentCellContainer => (DataGridCell)_propCurrCell.GetValue(this, null);

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new ItemCollection Items => base.Items;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public new ObservableCollection<DataGridColumn> Columns => base.Columns;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string DataSource
        {
            get
            {
                // A document parsed before the grid loaded has not yet become rows, so it is
                // returned as it was given; otherwise the text is rebuilt from _rows.
                if (_xAfterLoadDataSource != null)
                    return _xAfterLoadDataSource.ToString();
                return GetXDataSource().ToString();
            }
            set
            {
                try
                {
                    // The parsed document is kept first so that, if the grid is not loaded yet,
                    // NDDataGrid_Loaded can apply it later.
                    _xAfterLoadDataSource = XDocument.Parse(value);
                    if (this.IsLoaded)
                    {
                        // GenerateData refills _rows and returns that same collection, so
                        // ItemsSource and _rows stay one object.
                        ItemsSource = GenerateData(_xAfterLoadDataSource);
                        _xAfterLoadDataSource = null;
                    }
                }
                catch (Exception)
                {
                    // Text that does not parse as XML empties the grid and drops any pending
                    // document instead of throwing.
                    ItemsSource = null;
                    _xAfterLoadDataSource = null;
                }
            }
        }

        [Category("Appearance")]
        public Brush DisabledCellBackground
        {
            get { return (Brush)GetValue(DisabledCellBackgroundProperty); }
            set { SetValue(DisabledCellBackgroundProperty, value); }
        }

        [Category("Appearance")]
        public Brush DisabledCellForeground
        {
            get { return (Brush)GetValue(DisabledCellForegroundProperty); }
            set { SetValue(DisabledCellForegroundProperty, value); }
        }

        [Category("Appearance")]
        public Brush ColumnHeaderBackground
        {
            get { return (Brush)GetValue(ColumnHeaderBackgroundProperty); }
            set { SetValue(ColumnHeaderBackgroundProperty, value); }
        }

        /// <summary>
        /// Counts the rows in _rows, not the items the view is currently showing.
        /// </summary>
        public int RowsCount => _rows.Count;

        public static readonly DependencyProperty DialogFormUidProperty = DependencyProperty.Register("DialogFormUid", typeof(string), typeof(NDDataGrid), new PropertyMetadata(null));

        [Category("Repeatable Section")]
        public string DialogFormUid
        {
            get { return (string)GetValue(DialogFormUidProperty); }
            set { SetValue(DialogFormUidProperty, value); }
        }

        public static readonly DependencyProperty DialogFormVersionProperty = DependencyProperty.Register("DialogFormVersion", typeof(int?), typeof(NDDataGrid), new PropertyMetadata(null));

        [Category("Repeatable Section")]
        public int? DialogFormVersion
        {
            get { return (int?)GetValue(DialogFormVersionProperty); }
            set { SetValue(DialogFormVersionProperty, value); }
        }

        public static readonly DependencyProperty DialogFormLabelProperty = DependencyProperty.Register("DialogFormLabel", typeof(string), typeof(NDDataGrid), new PropertyMetadata(null));

        [Category("Repeatable Section")]
        public string DialogFormLabel
        {
            get { return (string)GetValue(DialogFormLabelProperty); }
            set { SetValue(DialogFormLabelProperty, value); }
        }

        public static readonly DependencyProperty DialogFormPageProperty = DependencyProperty.Register("DialogFormPage", typeof(int), typeof(NDDataGrid), new PropertyMetadata(0));

        [Category("Repeatable Section")]
        public int DialogFormPage
        {
            get { return (int)GetValue(DialogFormPageProperty); }
            set { SetValue(DialogFormPageProperty, value); }
        }

        public static readonly DependencyProperty RepeatableModeProperty = DependencyProperty.Register("RepeatableMode", typeof(bool), typeof(NDDataGrid), new PropertyMetadata(false));

        [Category("Repeatable Section")]
        public bool RepeatableMode
        {
            get { return (bool)GetValue(RepeatableModeProperty); }
            set { SetValue(RepeatableModeProperty, value); }
        }

        static NDDataGrid()
        {
            // Looked up once for all instances; CurrentCellContainer depends on it.
            _propCurrCell = typeof(DataGrid).GetProperty("CurrentCellContainer", BindingFlags.Instance | BindingFlags.NonPublic);

            // Overrides the inherited Background default to white for this type only.
            Control.BackgroundProperty.OverrideMetadata(typeof(NDDataGrid), new FrameworkPropertyMetadata(Brushes.White));

            // Four-stop vertical gradient used as the default ColumnHeaderBackground; the stops
            // run from offset 0.015 to 1 along x = 0.7.
            LinearGradientBrush ColumnHeaderBackground = new LinearGradientBrush(new GradientStopCollection { new GradientStop { Color = Color.FromArgb(252, 252, 253, 253), Offset = 0.015 }, new GradientStop { Color = Color.FromArgb(247, 248, 249, 250), Offset = 0.375 }, new GradientStop { Color = Color.FromArgb(247, 228, 232, 235), Offset = 0.6 }, new GradientStop { Color = Color.FromArgb(229, 216, 221, 225), Offset = 1 } }, 0) { StartPoint = new Point(0.7, 0), EndPoint = new Point(0.7, 1) };
            _transparentBrush = Brushes.Transparent;
            _rowHeaderStyle = new Style(typeof(DataGridRowHeader));
            // The style is shared by every instance and shows the converter's result for the row's
            // Data with parameter "Line#Id"; ShowRowNumbers switches it on and off.
            _rowHeaderStyle.Setters.Add(new Setter(DataGridRowHeader.ContentProperty, new Binding("Data") { Converter = new RowIndexConverter(), ConverterParameter = "Line#Id" }));
            _colConverter = new RowIndexConverter();
            ColumnHeaderBackgroundProperty = DependencyProperty.Register("ColumnHeaderBackground", typeof(Brush), typeof(NDDataGrid), new PropertyMetadata(ColumnHeaderBackground));
        }

        public static readonly DependencyProperty CanUserAddRowProperty = DependencyProperty.Register("CanUserAddRow", typeof(bool), typeof(NDDataGrid), new PropertyMetadata(false, OnCanUserAddRowChanged));

        private static void OnCanUserAddRowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NDDataGrid grid = d as NDDataGrid;
            // The new value only changes visibility once an add button exists; until then it is
            // just stored.
            if (grid._btnAdd != null)
                grid._btnAdd.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
        }

        [Category("Behavior")]
        public bool CanUserAddRow
        {
            get { return (bool)GetValue(CanUserAddRowProperty); }
            set { SetValue(CanUserAddRowProperty, value); }
        }

        public static readonly DependencyProperty CanUserDeleteRowProperty = DependencyProperty.Register("CanUserDeleteRow", typeof(bool), typeof(NDDataGrid), new PropertyMetadata(false, OnCanUserDeleteRowChanged));

        private static void OnCanUserDeleteRowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NDDataGrid grid = d as NDDataGrid;
            // As with the add button, visibility is only updated when a delete button exists.
            if (grid._btnDelete != null)
                grid._btnDelete.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
        }

        [Category("Behavior")]
        public bool CanUserDeleteRow
        {
            get { return (bool)GetValue(CanUserDeleteRowProperty); }
            set { SetValue(CanUserDeleteRowProperty, value); }
        }

        public static readonly DependencyProperty ShowRowNumbersProperty = DependencyProperty.Register("ShowRowNumbers", typeof(bool), typeof(NDDataGrid), new PropertyMetadata(false, OnShowRowNumbersChanged));

        private static void OnShowRowNumbersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NDDataGrid ndDataGrid = d as NDDataGrid;
            // Turning numbering off sets RowHeaderStyle to null, so the headers go back to
            // DataGrid's default look.
            ndDataGrid.RowHeaderStyle = (bool)e.NewValue ? _rowHeaderStyle : null;
        }

        public bool ShowRowNumbers
        {
            get { return (bool)GetValue(ShowRowNumbersProperty); }
            set { SetValue(ShowRowNumbersProperty, value); }
        }

        private const int cBUTTON_SIZE = 25;

        private SortableCollectionView _rows = new SortableCollectionView();

        private const string cBLANK_DATASOURCE = "<DataSource />";

        private NDDataGridAddButon _btnAdd;

        private NDDataGridDeleteButon _btnDelete;

        private XDocument _xAfterLoadDataSource;

        private static PropertyInfo _propCurrCell;

        private static SolidColorBrush _transparentBrush;

        private static RowIndexConverter _colConverter;

        public NDDataGrid()
        {
            // Columns come only from Columns, and DataGrid's own placeholder row is turned off
            // because rows are added through AddRow.
            this.AutoGenerateColumns = false;
            this.CanUserAddRows = false;
            // Subscribed before any column is added, so columns declared in markup also get their
            // Data binding.
            this.Columns.CollectionChanged += Columns_CollectionChanged;
            // Applies a DataSource that was set before the control loaded.
            this.Loaded += NDDataGrid_Loaded;
        }

        public bool IsCellEnabled(Row row, string columnName)
        {
            // Throws ArgumentException when no column has this SortMemberPath.
            VerifyColumnName(columnName);
            return row.IsCellEnabled(columnName);
        }

        public bool IsCellEnabled(Row row, DataGridColumn column)
        {
            VerifyColumn(column);
            // Enabled flags are stored on the row under the column's SortMemberPath.
            return row.IsCellEnabled((column.SortMemberPath));
        }

        public void EnableCell(Row row, string columnName, bool enable)
        {
            var column = VerifyColumnName(columnName);
            EnableCell(row, column, enable);
        }

        public void EnableCell(Row row, DataGridColumn column, bool enable)
        {
            VerifyColumn(column);
            // The flag is stored on the row first, so it still applies when the row's cells are
            // generated later (see OnLoadingRow).
            row.EnableCell(column.SortMemberPath, enable);
            var cell = GetCellContainer(row, column);
            if (cell != null)
                cell.IsEnabled = enable;
            // ApplyCellProps ignores a null cell, so rows with no realized container only keep the
            // stored flag.
            ApplyCellProps(cell, enable);
        }

        /// <summary>
        /// Prevents the mouse down event from being processed when the user clicks on a column header.
        /// </summary>
        protected override void OnPreviewMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            // Cells have a Row as DataContext; any other DataContext is checked for an enclosing
            // column header.
            var eleClicked = (FrameworkElement)e.OriginalSource;
            if (!(eleClicked.DataContext is Row)) //It is a column header, not a cell.
            {
                var colHeader = VisualTreeWalker.FindParent<DataGridColumnHeader>(eleClicked);
                if (colHeader != null)
                {
                    // Marking it handled stops the base DataGrid from acting on header presses,
                    // for example by sorting.
                    e.Handled = true;
                    return;
                }
            }
            base.OnPreviewMouseDown(e);
        }

        protected override void OnLoadingRow(DataGridRowEventArgs e)
        {
            base.OnLoadingRow(e);

            // Queued on the dispatcher so it runs after OnLoadingRow returns; cells whose content
            // cannot be found yet are skipped.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                Row row = e.Row.DataContext as Row;
                foreach (var column in this.Columns)
                {
                    var cell = GetCellContainer(row, column);
                    if (cell != null)
                    {
                        // Applies the flags stored on the row, including ones set by EnableCell or
                        // by the enabled attributes read in GenerateData.
                        var enable = row.IsCellEnabled(column.SortMemberPath);
                        cell.IsEnabled = enable;
                        ApplyCellProps(cell, enable);
                    }
                }
            }));
        }

        protected override void OnUnloadingRow(DataGridRowEventArgs e)
        {
            base.OnUnloadingRow(e);
            Row row = e.Row.DataContext as Row;
            // Restores the default enabled look, so a container that shows a row again starts from
            // the default; OnLoadingRow then reapplies that row's flags.
            foreach (var column in this.Columns)
            {
                var cell = GetCellContainer(row, column);
                if (cell != null)
                {
                    cell.IsEnabled = true;
                    cell.ClearValue(DataGridCell.BackgroundProperty);
                    cell.ClearValue(DataGridCell.ForegroundProperty);
                }
            }
        }
        protected override bool ShouldSerializeProperty(DependencyProperty dp)
        {
            // Matches on the dependency property's name; anything not listed falls back to
            // DataGrid's own rule.
            switch (dp.Name)
            {
                // Current-cell and selection state, the item list and the add-row and row-resize
                // flags are not written out.
                case "CurrentItem":
                case "CurrentCell":
                case "CurrentColumn":
                case "Items":
                case "ItemBindingGroup":
                case "CanUserAddRows":
                case "CanUserResizeRows":
                    return false;
                // Written out even when they hold default values, so a reloaded grid keeps its
                // columns and background.
                case ("AutoGenerateColumns"):
                case ("Background"):
                case ("Columns"):
                    return true;
                case ("DataSource"):
                    return _rows != null && _rows.Count > 0;
                default:
                    return base.ShouldSerializeProperty(dp);
            }
        }

        private void SetDataGridColumnBinding(DataGridColumn column)
        {
            // In WPF, DataGridComboBoxColumn does not derive from DataGridBoundColumn, so each
            // column gets at most one of the two bindings.
            DataGridBoundColumn boundColumn = column as DataGridBoundColumn;
            if (boundColumn != null)
            {
                // Binds to the whole Data object; the converter picks out this column's value by
                // its SortMemberPath.
                Binding b = new Binding("Data");
                b.Converter = _colConverter;
                b.ConverterParameter = column.SortMemberPath;
                b.ValidatesOnExceptions = true;
                // Edits are written back when the cell loses focus, and ValidatesOnExceptions
                // turns exceptions thrown during that write into validation errors.
                b.UpdateSourceTrigger = UpdateSourceTrigger.LostFocus;
                boundColumn.Binding = b;
            }

            DataGridComboBoxColumn cboColumn = column as DataGridComboBoxColumn;
            if (cboColumn != null)
            {
                Binding b = new Binding("Data");
                b.Converter = _colConverter;
                b.ConverterParameter = column.SortMemberPath;
                // Two-way, so choosing an item in the combo box writes the selected value back
                // through the converter.
                b.Mode = BindingMode.TwoWay;
                cboColumn.SelectedValueBinding = b;
            }
        }

        private static Style _rowHeaderStyle;


        private void NDDataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs once per load: the held document is applied and then cleared, so a later load
            // does not apply it again.
            if (_xAfterLoadDataSource != null)
            {
                ItemsSource = GenerateData(_xAfterLoadDataSource);
                _xAfterLoadDataSource = null;
            }
        }

        private void Columns_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only Add actions are handled; replaced or moved columns keep whatever binding they
            // already had.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add && e.NewItems != null)
            {
                foreach (DataGridColumn column in e.NewItems)
                {
                    SetDataGridColumnBinding(column);
                }
            }
        }

        protected virtual void OnCellClick()
        {
            var onCellClickHandler = this.CellClick;
            if (onCellClickHandler != null)
                onCellClickHandler(this, null);
        }


        protected virtual void OnCellDoubleClick()
        {
            var onCellDoubleClickHandler = this.CellDoubleClick;
            if (onCellDoubleClickHandler != null)
                onCellDoubleClickHandler(this, null);
        }


        protected virtual void OnCellEditEnding()
        {
            var onCellEditEndHandler = this.CellEditEnding;
            if (onCellEditEndHandler != null)
                onCellEditEndHandler(this, null);
        }


        protected virtual void OnDeletingItem()
        {
            var onDeletingItemHandler = this.DeletingItem;
            if (onDeletingItemHandler != null)
                onDeletingItemHandler(this, null);
        }


        public Row AddRow()
        {
            // Every column gets an empty value, keyed by SortMemberPath or, when that is null, by
            // the header text.
            Row newRow = new Row();
            foreach (DataGridColumn col in Columns)
            {
                if (col.SortMemberPath == null)
                    newRow[col.Header.ToString()] = "";
                else
                    newRow[col.SortMemberPath] = "";
            }
            // Id is the row's position: with 3 rows already present, the new row gets Id 3 and
            // goes at index 3.
            newRow["Id"] = _rows.Count;
            _rows.Add(newRow);
            // Setting ItemsSource to _rows makes sure rows added before any data was loaded are
            // shown.
            ItemsSource = _rows;
            return newRow;
        }

        public void DeleteRow(int index)
        {
            _rows.RemoveAt(index);
            // Ids are renumbered to match positions: with Ids 0,1,2,3, deleting index 1 leaves the
            // remaining rows with Ids 0,1,2.
            for (int index2 = _rows.Count - 1; index2 >= 0; index2--)
            {
                _rows[index2]["Id"] = index2;
            }
        }

        public void DeleteRow(Row row)
        {
            int key = _rows.IndexOf(row);
            // A row that is not in _rows is ignored.
            if (key > -1)
            {
                DeleteRow(key);
            }
        }

        public void DeleteSelectedRows()
        {
            // Walks from the end so that earlier indices stay valid if removals shrink
            // SelectedItems.
            for (int index = this.SelectedItems.Count - 1; index >= 0; index--)
            {
                DeleteRow(this.SelectedItems[index] as Row);
            }
        }

        /// <summary>
        /// Clears _rows only; ItemsSource is left as it is.
        /// </summary>
        public void Clear() => _rows.Clear();

        public DataGridColumn GetColumnBySortMemberPath(string sortMemberPath)
        {
            // Returns the first column whose SortMemberPath equals the argument, or null when none
            // matches.
            foreach (DataGridColumn col in Columns)
            {
                if (col.SortMemberPath == sortMemberPath)
                    return col;
            }
            return null;
        }


        private void CreateAddButton()
        {
            _btnAdd = new NDDataGridAddButon(this);
            _btnAdd.Width = cBUTTON_SIZE;
            _btnAdd.Height = cBUTTON_SIZE;
            _btnAdd.Content = new System.Windows.Controls.Image() { Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Calrerix.Forms.Silverlight.Controls;component/Resources/add.png", UriKind.Relative)), Width = 10, Height = 10 };
            _btnAdd.HorizontalAlignment = HorizontalAlignment.Left;
            _btnAdd.VerticalAlignment = VerticalAlignment.Top;
            _btnAdd.Visibility = Visibility.Collapsed;
        }

        private void CreateDeleteButton()
        {
            _btnDelete = new NDDataGridDeleteButon(this);
            _btnDelete.Width = cBUTTON_SIZE;
            _btnDelete.Height = cBUTTON_SIZE;
            _btnDelete.Content = new System.Windows.Controls.Image() { Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Calrerix.Forms.Silverlight.Controls;component/Resources/delete.png", UriKind.Relative)), Width = 10, Height = 10 };
            _btnDelete.HorizontalAlignment = HorizontalAlignment.Left;
            _btnDelete.VerticalAlignment = VerticalAlignment.Top;
            _btnDelete.Visibility = Visibility.Collapsed;
        }

        private void UpdateCustomLayout()
        {
            Panel container = VisualTreeWalker.FindParent<Panel>(this);
            if (container != null)
            {
                // Y = top of the grid + its height
                _btnAdd.Margin = new Thickness(
                    Canvas.GetLeft(this), Canvas.GetTop(this) + this.Height, 0, 0);
                container.Children.Add(_btnAdd);

                // X = left of the grid + button size; Y = top of the grid + its height
                _btnDelete.Margin = new Thickness(
                    Canvas.GetLeft(this) + cBUTTON_SIZE, Canvas.GetTop(this) + this.Height, 0, 0);
                container.Children.Add(_btnDelete);
            }
        }

        private XDocument GetXDataSource()
        {
            // Commits the edit in progress so that a value still being typed is included in the
            // output.
            CommitEdit();

            // The root element of this blank document is FirstNode, and both the columns block and
            // every row are appended to it.
            XDocument xValue = XDocument.Parse(cBLANK_DATASOURCE);

            XElement xColumns = new XElement("columns");
            foreach (DataGridColumn col in Columns)
            {
                // The column list records header text and SortMemberPath; GenerateData ignores
                // this block and reads only the row elements.
                XElement xColumn = new XElement("column");
                xColumn.Add(new XAttribute("displayName", col.Header.ToString()));
                xColumn.Add(new XAttribute("name", col.SortMemberPath));
                xColumns.Add(xColumn);
            }

            ((XElement)xValue.FirstNode).Add(xColumns);

            // Add all rows
            foreach (Row row in _rows)
            {
                XElement xRow = new XElement("row");
                foreach (DataGridColumn col in this.Columns)
                {
                    XElement xColumn = new XElement("column");
                    var columnName = col.SortMemberPath;
                    xColumn.Add(new XAttribute("name", columnName));
                    var value = row.Values(columnName);
                    // An empty check box value is written as "false", so the saved value can be
                    // read back as a bool.
                    if (string.IsNullOrEmpty(value) && col is DataGridCheckBoxColumn)
                        value = "false";
                    xColumn.Add(new XAttribute("value", value ?? string.Empty));
                    // Booleans are written as "true" or "false", and GenerateData compares the
                    // value with "False" ignoring case.
                    xColumn.Add(new XAttribute("enabled", row.IsCellEnabled(columnName)));
                    xRow.Add(xColumn);
                }

                ((XElement)xValue.FirstNode).Add(xRow);
            }

            return xValue;
        }


        private SortableCollectionView GenerateData(XDocument value)
        {
            // Refills the one shared collection instead of making a new one, so existing
            // references to _rows see the new data.
            _rows.Clear();
            if (value != null && value.Root != null)
            {
                var allRows = value.Root.Elements("row");
                int rowIndex = 0;
                foreach (var xRow in allRows)
                {
                    Row row = new Row();
                    foreach (var col in Columns)
                    {
                        // Uses the same key as AddRow: the SortMemberPath, or the header text when
                        // it is null.
                        string columnName = col.SortMemberPath ?? col.Header.ToString();
                        // Searches every column element under this row by its name attribute; if
                        // there are duplicates, the first match is used.
                        var columns = xRow.Descendants("column").Where(x => x.Attribute("name").Value == columnName);
                        if (columns.Count() > 0)
                        {
                            var dc = columns.First();
                            var strValue = dc.Attribute("value").Value;
                            if (col is DataGridCheckBoxColumn)
                            {
                                bool objValue;
                                // Check box values that do not parse as a bool leave the cell
                                // without a value rather than storing the text.
                                if (bool.TryParse(strValue, out objValue))
                                    row[columnName] = objValue;
                            }
                            else
                                row[columnName] = strValue;

                            var cellEnabled = dc.Attribute("enabled");
                            // Only an explicit "false" (in any case) disables a cell; a missing
                            // enabled attribute or any other value leaves it enabled.
                            if (cellEnabled != null && string.Compare(cellEnabled.Value, bool.FalseString, StringComparison.OrdinalIgnoreCase) == 0)
                                row.EnableCell(columnName, false);
                        }
                        else
                            row[columnName] = "";
                    }
                    // Ids follow document order starting at 0, the same numbering AddRow and
                    // DeleteRow keep.
                    row["Id"] = rowIndex++;
                    _rows.Add(row);
                }
            }
            return _rows;
        }

        private void ApplyCellProps(DataGridCell cell, bool enable)
        {
            if (cell != null)
            {
                // Enabling clears the local brushes so the cell falls back to its style or
                // default, instead of being set to fixed enabled colours.
                if (enable)
                {
                    cell.ClearValue(DataGridCell.BackgroundProperty);
                    cell.ClearValue(DataGridCell.ForegroundProperty);
                }
                else
                {
                    cell.Background = DisabledCellBackground;
                    cell.Foreground = DisabledCellForeground;
                }
            }
        }

        private static void OnDisabledCellPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NDDataGrid dataGrid = d as NDDataGrid;
            // Expects d to be an NDDataGrid, which holds for the two properties registered with
            // this callback.
            dataGrid.ApplyDisabledCellsProps();
        }

        private void ApplyDisabledCellsProps()
        {
            foreach (Row row in _rows)
            {
                foreach (var col in this.Columns)
                {
                    // Only disabled cells are repainted; enabled cells already use their default
                    // brushes.
                    if (!IsCellEnabled(row, col))
                    {
                        var cell = GetCellContainer(row, col);
                        // Rows whose containers are not realized are skipped; OnLoadingRow paints
                        // them when they appear.
                        if (cell != null)
                        {
                            cell.Background = DisabledCellBackground;
                            cell.Foreground = DisabledCellForeground;
                        }
                    }
                }
            }
        }


        private void RemoveRowsValues(IList columns)
        {
            if (columns == null)
                columns = this.Columns;

            foreach (var col in columns)
            {
                var column = (DataGridColumn)col;
                foreach (Row _row in _rows)
                {
                    _row.ClearValue(column.SortMemberPath);
                }
            }
        }

        public FrameworkElement CreateSerializedObject()
        {
            // Works on a clone made by XamlSerializer, so the live grid's columns are left as they
            // are.
            NDDataGrid grid = XamlSerializer.Clone(this) as NDDataGrid;
            for (int i = grid.Columns.Count - 1; i >= 0; i--)
            {
                // Each column is replaced by the template from NDDataGridColumns.CreateTemplate
                // when that call returns one; otherwise the cloned column is kept.
                var column = NDDataGridColumns.CreateTemplate(grid.Columns[i], grid);
                if (column != null)
                {
                    grid.Columns[i] = column;
                }
                // The header style is cleared on every column, whether or not it was replaced.
                grid.Columns[i].ClearValue(DataGridColumn.HeaderStyleProperty);
            }
            return grid;
        }

        public void ConfigureForSave(FrameworkElement serializedObject)
        {

        }


        public void ConfigureFromLoad(FrameworkElement obj)
        {
            // Expects obj to be an NDDataGrid, usually one produced by CreateSerializedObject.
            NDDataGrid grid = obj as NDDataGrid;
            this.AutoGenerateColumns = false;
            this.HorizontalContentAlignment = grid.HorizontalContentAlignment;
            this.VerticalContentAlignment = grid.VerticalContentAlignment;
            foreach (var column in grid.Columns)
            {
                var newColumn = NDDataGridColumns.CreateFromTemplate(column);
                newColumn.ClearValue(DataGridColumn.HeaderStyleProperty);
                // Adding the column raises Columns_CollectionChanged, which gives it the Data
                // binding.
                this.Columns.Add(newColumn);
            }
            // Columns are added before the data because GenerateData reads the Columns collection;
            // if this grid is not loaded yet, the text is held until Loaded.
            this.DataSource = grid.DataSource;
        }
        public void Undo(object actionKey, object[] undoData)
        {
        }

        public void Redo(object actionKey, object[] redoData)
        {
        }

        public void InitDesign(IDesignFormContainer formContainer)
        {
            
        }

        protected virtual void OnFormDialogOpening()
        {
            this.FormDialogOpening?.Invoke(this, new FormOpeningEventArgs(null, null));
        }

        protected virtual void OnFormDialogClosed()
        {
            this.FormDialogClosed?.Invoke(this, new FormClosedEventArgs(default(bool?), null));
        }

        public event FormClosedEventHandler FormDialogClosed;

        public event FormOpeningEventHandler FormDialogOpening;

        private DataGridColumn VerifyColumnName(string columnName)
        {
            DataGridColumn column = GetColumnBySortMemberPath(columnName);
            // Throws when no column has this SortMemberPath, so callers never get a null column
            // back.
            if (column == null)
                throw new ArgumentException(string.Format("\"{0}\" is not a name of a column in this grid!", columnName));
            return column;
        }

        private void VerifyColumn(DataGridColumn column)
        {
            if (column == null)
                throw new ArgumentNullException(nameof(column));
            // A column taken from another grid is rejected even if it has a matching
            // SortMemberPath.
            if (!Columns.Contains(column))
                throw new ArgumentException("The specified column doesn't belong to this grid!");
        }

        private DataGridCell GetCellContainer(Row row, DataGridColumn column)
        {
            if (column != null)
            {
                // In WPF this returns null when no row container is realized for the item, and
                // this method then returns null as well.
                var cellContent = column.GetCellContent(row);
                if (cellContent != null)
                {
                    // Walks up from the cell's content to the DataGridCell that holds it.
                    var cell = VisualTreeWalker.FindParent<DataGridCell>(cellContent);
                    return cell;
                }
            }
            return null;
        }
    }
}
