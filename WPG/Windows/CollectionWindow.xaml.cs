/*
 * Dialog that edits a list-valued property of a designer object: items from the collection are
 * wrapped or cloned into list box entries, edited through a property grid, and written back only
 * when Apply or OK succeeds. A constructor captures the owner and the IList, creating an
 * ObjectList when the property value is not an IList and the property is writable. Window_Loaded
 * then derives the item type, fills the type combo and builds the list, in that order. Each
 * ListBoxItem carries its edited object in DataContext, with Content bound to a caption property.
 * For DataGrid columns, DisplayIndex follows list order through add, delete and move, and
 * ProcessCollection validates columns, sorts by it, replaces the collection's contents and warns
 * about items that share a value.
 */
using Calrerix.Studio;
using Calrerix.Studio.Controls;
using Calrerix.Studio.Core;
using Calrerix.Studio.Core.Designers;
using Calrerix.Studio.Core.Toolbox;
using Calrerix.Studio.Core.XAML;
using Calrerix.Forms.Silverlight.Controls;
using Calrerix.Studio.Properties;
using Calrerix.Studio.Toolbox;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using WPG.Data;
using Property = WPG.Data.Property;
using System.Windows.Media;

namespace WPG.Windows
{
    public partial class CollectionWindow : Window
    {
        #region Fields
        /// <summary>
        /// Object whose property holds the collection; NewItem starts its style search here, and
        /// Window_Loaded asks it, as an ItemsControl, for its container type.
        /// </summary>
        private object _itemsOwner;
        /// <summary>
        /// The live collection being edited; its contents are replaced only by ProcessCollection.
        /// Stays null when the property value is not an IList and cannot be set, and then Apply and
        /// OK change nothing.
        /// </summary>
        private IList _items;
        private Type _defaultItemsType;                 // for ItemCollection it is derived from parent ItemsControl
        #endregion

        #region Constructors

        static CollectionWindow()
        {
        }

        public CollectionWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Takes the collection from the property grid's Property. When the value is not an IList
        /// and the property is writable, a fresh ObjectList is assigned to the property first, so
        /// later writes go into the object the property now holds.
        /// </summary>
        public CollectionWindow(Property property)
            : this()
        {
            if (property != null)
            {
                Title = Title + ": " + property.Name;
                _itemsOwner = property.OwnerInstance;

                _items = property.Value as IList;
                if (_items == null && !property.IsReadOnly)
                {
                    _items = new ObjectList();
                    property.Value = _items;
                }
            }
        }

        /// <summary>
        /// Same setup for a named property read by reflection: GetItemValue looks up a public
        /// property of that name on the owner's type, and the TypeHelper descriptor is used only to
        /// store a new ObjectList when that value is not an IList.
        /// </summary>
        public CollectionWindow(object owner, string propName)
            : this()
        {
            if (owner != null && propName != null)
            {
                Title = Title + ": " + propName;
                _itemsOwner = owner;

                _items = GetItemValue(owner, propName) as IList;
                if (_items == null)
                {
                    var pd = TypeHelper.GetPropertyDescriptor(owner, propName);
                    if (!(pd.IsReadOnly))
                    {
                        _items = new ObjectList();
                        pd.SetValue(owner, _items);
                    }
                }
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Null until Window_Loaded has run; for DataGridColumn collections FillItemTypesList
        /// replaces it with NDDataGridTextColumn.
        /// </summary>
        public Type ItemsType { get { return _defaultItemsType; } }

        public object ItemsOwner { get { return _itemsOwner; } }

        /// <summary>
        /// Null while the type combo is empty, which happens when no item type could be derived.
        /// </summary>
        public Type SelectedItemType
        {
            get { return cmbTypes.SelectedItem as Type; }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Walks the type and its base types and returns the argument of the first generic type
        /// with exactly one type argument. Example: List&lt;Foo&gt; yields Foo directly, a class
        /// deriving from Collection&lt;Bar&gt; yields Bar through its base, and
        /// Dictionary&lt;K,V&gt; is skipped for having two arguments, so its base, object, ends the
        /// walk with null.
        /// </summary>
        private static Type FindGenericItemType(Type type)
        {
            while (type != null)
            {
                if (type.IsGenericType && type.GetGenericArguments().Length == 1)
                    return type.GetGenericArguments()[0];
                type = type.BaseType;
            }
            return null;
        }

        /// <summary>
        /// Rebuilds the list box from _items through ListAddItem. Whenever entries exist the
        /// selection moves to the first one; with no entries the previous index is reapplied, and
        /// controls are only enabled here, never disabled.
        /// </summary>
        private void FillItemsList()
        {
            var prevSel = lbItems.SelectedIndex;
            lbItems.Items.Clear();
            if (_items != null)
                foreach (var item in _items)
                    ListAddItem(-1, item);

            if (lbItems.Items.Count > 0)
            {
                EnableControls(true);
                prevSel = 0;
            }
            
            lbItems.SelectedIndex = prevSel;
        }

        private void FillItemTypesList()
        {
            if (_defaultItemsType != null)
            {
                // For DataGrid columns the combo offers the text column first and selected, then
                // the check box and combo box columns.
                if (_defaultItemsType == typeof(DataGridColumn))
                {
                    cmbTypes.Items.Add(typeof(DataGridCheckBoxColumn));
                    cmbTypes.Items.Add(typeof(NDDataGridComboBoxColumn));
                    _defaultItemsType = typeof(NDDataGridTextColumn);
                }
                cmbTypes.Items.Insert(0, _defaultItemsType);
                cmbTypes.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Calls the protected GetContainerForItemOverride through reflection and returns the type
        /// of the container it produces, for example ListBoxItem for a ListBox. Returns null
        /// without an ItemsControl owner or when the call returns null.
        /// </summary>
        private static Type GetDefaultContainerType(ItemsControl icontrol)
        {
            if (icontrol != null)
            {
                var method = icontrol.GetType().GetMethod("GetContainerForItemOverride", BindingFlags.Instance | BindingFlags.NonPublic);
                var item = method.Invoke(icontrol, null);
                if (item != null)
                    return item.GetType();
            }
            return null;
        }

        /// <summary>
        /// Creates an instance of the type chosen in the combo, applies toolbox defaults and a
        /// style, gives it a caption and value unique among current entries, and appends it as the
        /// selected last entry. Creation failures are shown in a message box and nothing is added.
        /// </summary>
        private void NewItem()
        {
            object newItem = null;
            Type type = SelectedItemType;
            // String collections get TextValueItem entries, the same wrapper ListAddItem uses for
            // strings read from the collection.
            if (type == typeof(string))
            {
                newItem = new TextValueItem("Text", null);
            }
            else
            {
                try
                {
                    newItem = Activator.CreateInstance(type);
                    // initialize with default properties
                    while (type != null)
                    {
                        ToolboxItem tbitem = ToolboxManager.GetItem(type);
                        if (tbitem != null)
                        {
                            foreach (var prop in tbitem.DefaultProperties)
                                TypeHelper.SetNamedPropertyDefaultValue(newItem, prop);
                            // Only the nearest type in the base chain that has a toolbox item
                            // supplies defaults; types above it are not consulted.
                            break;
                        }
                        type = type.BaseType;
                    }
                    //set default style
                    var newElement = newItem as FrameworkElement;
                    if (newElement != null)
                    {
                        var parentElement = _itemsOwner as FrameworkElement;
                        type = newItem.GetType();
                        // Searches the owner and its visual ancestors for a Style keyed by the
                        // item's exact type. The ITabDocument test runs after stepping up, so the
                        // document's own resources are never searched and the walk ends just below
                        // it.
                        while (parentElement != null)
                        {
                            var style = parentElement.Resources[type] as Style;
                            if (style != null)
                            {
                                newElement.Style = style;
                                break;
                            }
                            parentElement = VisualTreeHelper.GetParent(parentElement) as FrameworkElement;
                            if (parentElement is ITabDocument)
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    ShowError(Calrerix.Studio.Properties.Resources.ErrCreateCollItem, ex.Message);
                }
            }

            if (newItem == null)
                return;

            // SetItemNameAndValue must run before the entry is added, so its unique-name scan
            // covers only the existing entries.
            var index = lbItems.Items.Count;
            SetItemNameAndValue(newItem);
            // isNew skips the wrapping and cloning that ListAddItem applies to objects read from
            // the collection.
            ListAddItem(index, newItem, true);
            lbItems.SelectedIndex = index;

            // The first entry re-enables the controls that an empty list left disabled.
            if (lbItems.Items.Count == 1)
                EnableControls(true);
        }

        /// <summary>
        /// Removes the selected entry, shifts display indexes of DataGrid columns above the removed
        /// one down by one, and selects the previous entry. Example: deleting index 3 selects 2;
        /// deleting index 0 selects the new first entry.
        /// </summary>
        private void DeleteSelected()
        {
            int index = lbItems.SelectedIndex;
            var item = lbItems.SelectedItem as ListBoxItem;
            lbItems.Items.Remove(item);
            if (lbItems.Items.Count == 0)
            {
                EnableControls(false);
            }
            else
            {
                OffsetDisplayIndexes(item, -1);
            }
            lbItems.SelectedIndex = (index > 0) ? index - 1 : 0;
        }
        
        /// <summary>
        /// Swaps the selected entry with the one above. SwitchDisplayIndexes runs after the move,
        /// when SelectedIndex already points at the new position, so +1 reaches the neighbour that
        /// moved down.
        /// </summary>
        private void MoveSelectedUp()
        {
            var item = lbItems.SelectedItem as ListBoxItem;
            if (item != null)
            {
                var index = lbItems.SelectedIndex;
                if (index > 0)
                {
                    lbItems.Items.RemoveAt(index);
                    lbItems.Items.Insert(index - 1, item);
                    lbItems.SelectedItem = item;
                    SwitchDisplayIndexes(item, +1);
                }
            }
        }

        /// <summary>
        /// Mirror of MoveSelectedUp: after the move, -1 from the new SelectedIndex reaches the
        /// neighbour that moved up.
        /// </summary>
        private void MoveSelectedDown()
        {
            var item = lbItems.SelectedItem as ListBoxItem;
            if (item != null)
            {
                var index = lbItems.SelectedIndex;
                if (index < lbItems.Items.Count - 1)
                {
                    lbItems.Items.RemoveAt(index);
                    lbItems.Items.Insert(index + 1, item);
                    lbItems.SelectedItem = item;
                    SwitchDisplayIndexes(item, -1);
                }
            }
        }

        /// <summary>
        /// The placeholder text is visible only while controls are disabled; Hidden keeps its
        /// layout space reserved.
        /// </summary>
        private void EnableControls(bool enable)
        {
            lbItems.IsEnabled = enable;
            btnUp.IsEnabled = enable;
            btnDown.IsEnabled = enable;
            btnDelete.IsEnabled = enable;
            txtNone.Visibility = (enable) ? Visibility.Hidden : Visibility.Visible;
        }

        /// <summary>
        /// Wraps an object in a ListBoxItem whose DataContext holds it, inserting at index or
        /// appending when index is negative. Objects from the collection (isNew false) are prepared
        /// first: strings and null become a TextValueItem with equal text and value, and anything
        /// else is replaced by the result of XamlSerializer.Clone, keeping the source element's
        /// Style.
        /// </summary>
        private void ListAddItem(int index, object item, bool isNew = false)
        {
            var lbitem = new ListBoxItem();

            if (!isNew)
            {
                if (item is string || item == null)
                {
                    item = new TextValueItem((string)item, (string)item);
                }
                else
                {
                    var fitem = item as FrameworkElement;
                    item = XamlSerializer.Clone(item);
                    if (fitem != null)
                        (item as FrameworkElement).Style = fitem.Style;
                    
                    var dgcolumn = item as DataGridComboBoxColumn;
                    if (dgcolumn != null)
                    {
                        // Column combo boxes are pointed at Text and Value, the property names
                        // this class uses for TextValueItem names and values.
                        dgcolumn.DisplayMemberPath = "Text";
                        dgcolumn.SelectedValuePath = "Value";
                    }
                }
            }

            lbitem.DataContext = item;
            // With a caption property, Content is bound to it so the entry tracks edits made in
            // the property grid; without one the object itself becomes the content.
            var captionPropType = GetCaptionPropertyName(item.GetType());
            if (captionPropType != null)
            {                
                Binding binding = new Binding(captionPropType);
                BindingOperations.SetBinding(lbitem, ContentProperty, binding);
                // Runs before the entry is inserted, so a DataGrid column gets the count of
                // existing entries: the third column loaded gets DisplayIndex 2.
                SetDisplayIndex(item);
            }
            else
                lbitem.Content = item;

            if (index < 0)
            {
                lbItems.Items.Add(lbitem);
            }
            else
                lbItems.Items.Insert(index, lbitem);

        }

        /// <summary>
        /// Picks the caption property: a toolbox caption property first, then Content for
        /// ContentControl subclasses, SortMemberPath for DataGrid columns, DisplayValue for
        /// TextValueItem. IsSubclassOf excludes the type itself, so a plain ContentControl gets
        /// null.
        /// </summary>
        private string GetCaptionPropertyName(Type itemType)
        {
            var tbitem = ToolboxManager.GetItem(itemType);
            if (tbitem != null && !String.IsNullOrEmpty(tbitem.ControlTypeCaptionProperty))
                return tbitem.ControlTypeCaptionProperty;

            if (itemType.IsSubclassOf(typeof(ContentControl)))
                return ContentProperty.Name;

            if (itemType.IsSubclassOf(typeof(DataGridColumn)))
                return DataGridColumn.SortMemberPathProperty.Name;

            if (itemType == typeof(TextValueItem))
                return "DisplayValue";

            return null;
        }

        /// <summary>
        /// Same order of checks as GetCaptionPropertyName except that TextValueItem names live in
        /// Text, so every type that has a caption property also resolves here.
        /// </summary>
        private string GetNamePropertyName(Type itemType)
        {
            var tbitem = ToolboxManager.GetItem(itemType);
            if (tbitem != null && !String.IsNullOrEmpty(tbitem.ControlTypeCaptionProperty))
                return tbitem.ControlTypeCaptionProperty;

            if (itemType.IsSubclassOf(typeof(ContentControl)))
                return ContentProperty.Name;

            if (itemType.IsSubclassOf(typeof(DataGridColumn)))
                return DataGridColumn.SortMemberPathProperty.Name;

            if (itemType == typeof(TextValueItem))
                return "Text";

            throw new Exception("Name property for type '" + itemType.FullName + "' couldn't be determined!");
        }

        /// <summary>
        /// Property carrying an item's value for duplicate checks and generated defaults: Tag for
        /// ContentControl subclasses, Value for TextValueItem, none for DataGrid columns.
        /// </summary>
        private string GetValuePropertyName(Type itemType)
        {
            if (itemType.IsSubclassOf(typeof(DataGridColumn)))
                return null;

            if (itemType.IsSubclassOf(typeof(ContentControl)))
                return TagProperty.Name;

            if (itemType == typeof(TextValueItem))
                return "Value";

            return null;
        }
        
        /// <summary>
        /// Reads the caption property by reflection and converts it to a string; null when the type
        /// has no caption property or no public property of that name.
        /// </summary>
        private string GetItemCaption(object item)
        {
            var type = item.GetType();
            var name = GetCaptionPropertyName(type);
            PropertyInfo pi = (name != null) ? type.GetProperty(name) : null;
            if (pi != null)
                return Convert.ToString(pi.GetValue(item));
            return null;
        }

        /// <summary>
        /// Without propName, reads the value property and falls back to the caption property, so
        /// DataGrid columns compare by SortMemberPath. With propName, reads that public property,
        /// as the constructor does on the owner. Returns null when no property is found.
        /// </summary>
        private object GetItemValue(object item, string propName = null)
        {
            var type = item.GetType();
            if (propName == null)
            {
                propName = GetValuePropertyName(type);
                if (propName == null)
                    propName = GetCaptionPropertyName(type);
            }

            if (propName != null)
            {
                PropertyInfo pi = type.GetProperty(propName);
                if (pi != null)
                    return pi.GetValue(item);
            }
            return null;
        }

        /// <summary>
        /// Gives a new item a caption unique among existing entries and, when its type has a value
        /// property, a unique value, reading the taken ones from each entry's DataContext as
        /// strings. For DataGrid columns the generated name also becomes Header, so SortMemberPath
        /// and header start equal.
        /// </summary>
        private void SetItemNameAndValue(object newItem)
        {
            // set default caption and value
            var type = newItem.GetType();

            var propName = (GetCaptionPropertyName(type) != null) ? GetNamePropertyName(type) : null;
            if (propName != null)
            {
                var pi = type.GetProperty(propName);
                if (pi != null)
                {
                    var nameCache = new UniqueNamesCache("caps");
                    foreach (ListBoxItem lbi in lbItems.Items)
                    {
                        var item = lbi.DataContext;
                        nameCache.Add((string)pi.GetValue(item));
                    }
                    var newName = nameCache.New(type);
                    pi.SetValue(newItem, newName);
                    var dgColumn = newItem as DataGridColumn;
                    if (dgColumn != null) 
                        dgColumn.Header = newName;
                }
            }

            propName = GetValuePropertyName(type);
            if (propName != null)
            {
                var pi = type.GetProperty(propName);
                if (pi != null)
                {
                    var valCache = new UniqueNamesCache("vals");
                    foreach (ListBoxItem lbi in lbItems.Items)
                    {
                        var item = lbi.DataContext;
                        valCache.Add((string)pi.GetValue(item));
                    }
                    pi.SetValue(newItem, valCache.New("Value"));
                }
            }
        }

        private void SetDisplayIndex(object item)
        {
            var dgColumn = item as DataGridColumn;
            if (dgColumn != null)
                dgColumn.DisplayIndex = lbItems.Items.Count;
        }

        /// <summary>
        /// After a deletion, shifts every column whose DisplayIndex is above the removed column's
        /// by offset, closing the gap. Example: display indexes 0,1,2,3 with column 1 removed
        /// become 0,1,2. A null start item falls back to the first entry.
        /// </summary>
        private void OffsetDisplayIndexes(ListBoxItem startItem, int offset)
        {
            if (startItem == null && lbItems.Items.Count > 0)
            {
                startItem = lbItems.Items[0] as ListBoxItem;
            }
            if (startItem != null)
            {
                var dgColumn = startItem.DataContext as DataGridColumn;
                if (dgColumn != null)
                {
                    var refIndex = dgColumn.DisplayIndex;
                    foreach (ListBoxItem item in lbItems.Items)
                    {
                        dgColumn = item.DataContext as DataGridColumn;
                        if (dgColumn != null && dgColumn.DisplayIndex > refIndex)
                        {
                            dgColumn.DisplayIndex += offset;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Exchanges DisplayIndex between the moved column and its former neighbour, so display
        /// order keeps matching list order.
        /// </summary>
        private void SwitchDisplayIndexes(ListBoxItem item, int indexOffset)
        {
            var dgColumn = item.DataContext as DataGridColumn;
            if (dgColumn != null)
            {
                var otherDGColumn = 
                    ((ListBoxItem)lbItems.Items[lbItems.SelectedIndex + indexOffset]).DataContext as DataGridColumn;
                var tmpIndex = dgColumn.DisplayIndex;
                dgColumn.DisplayIndex = otherDGColumn.DisplayIndex;
                otherDGColumn.DisplayIndex = tmpIndex;
            }
        }

        /// <summary>
        /// Writes the edited entries back to _items. Returns null when validation or writing failed
        /// or the user declined the duplicate warning, and true otherwise, including when there is
        /// no collection. Contents are replaced only when every column passed validation; the
        /// duplicate check runs afterwards, on the written collection.
        /// </summary>
        private bool? ProcessCollection()
        {
            if (_items != null)
            {
                object item;
                bool containsDGColumns = false;

                //collect validation errors
                var errorHandler = new MultiValidator(Calrerix.Studio.Properties.Resources.ErrCollection);

                //fill collection
                var newitems = new List<object>();
                // Invalid columns are recorded and skipped, but the loop goes on so every error
                // appears in one message.
                foreach (ListBoxItem lbi in lbItems.Items)
                {
                    item = lbi.DataContext;
                    var dgcolumn = item as DataGridColumn;
                    if (dgcolumn != null)
                    {
                        containsDGColumns = true;
                        try
                        {
                            // Validates the column and clears its bindings; reading ItemsSource
                            // inside the same try means an exception from that getter is also
                            // reported as a validation error.
                            SetDataGridColumnBinding(dgcolumn);
                            var cbColumn = dgcolumn as DataGridComboBoxColumn;
                            if (cbColumn != null)
                                _ = cbColumn.ItemsSource;
                        }
                        catch (Exception ex)
                        {
                            errorHandler.AddError(ex.Message);
                            continue;
                        }
                    }
                    else
                    {
                        var fitem = item as FrameworkElement;
                        // Removes the Style set locally on the edited object before it is stored.
                        if (fitem != null)
                            fitem.ClearValue(FrameworkElement.StyleProperty);
                    }

                    newitems.Add(item);
                }

                try
                {
                    // Columns are stored in DisplayIndex order, so moves in the list decide column
                    // order.
                    if (containsDGColumns)
                        newitems.Sort((col1, col2) => Comparer<int>.Default.Compare(((DataGridColumn)col1).DisplayIndex, ((DataGridColumn)col2).DisplayIndex));

                    if (!errorHandler.HasErrors)
                    {
                        _items.Clear();
                        // Uses a public single-parameter AddRange when it accepts a List<object>,
                        // and otherwise adds items one by one.
                        MethodInfo method = _items.GetType().GetMethod("AddRange", BindingFlags.Instance | BindingFlags.Public);
                        if (method != null && method.GetParameters().Length == 1
                            && method.GetParameters()[0].ParameterType.IsAssignableFrom(newitems.GetType()))
                            method.Invoke(_items, new object[] { newitems });
                        else
                            foreach (var newitem in newitems)
                                _items.Add(newitem);
                    }
                }
                catch (Exception ex)
                {
                    errorHandler.AddError(ex.Message);
                }

                if (errorHandler.HasErrors)
                {
                    errorHandler.ShowErrors(this);
                    return null;
                }
                else
                {
                    // Earlier errors are cleared so the validator can collect duplicates for a
                    // separate Yes/No warning; No returns null.
                    errorHandler.Clear();
                    CheckCollectionDuplicities(errorHandler);
                    if (errorHandler.HasErrors)
                    {
                        errorHandler.AddText(
                            Calrerix.Studio.Properties.Resources.MsgDuplicityWarning);
                        if (errorHandler.ShowAsWarning(
                            this,
                            Calrerix.Studio.Properties.Resources.CaptionDuplicities, MessageBoxButton.YesNo) == MessageBoxResult.No)
                            return null;
                    }
                }

                // Detaches each entry from its object after a successful write; Apply then
                // rebuilds the entries from _items.
                foreach (ListBoxItem lbi in lbItems.Items)
                {
                    BindingOperations.ClearBinding(lbi, ContentProperty);
                    lbi.DataContext = null;
                }
            }
            return true;
        }

        /// <summary>
        /// Compares every pair of items by GetItemValue with Object.Equals and adds the caption of
        /// each item that shares a value with another, once per caption. Example: values A, B, A
        /// add the captions of the first and third items; two items with null values also count.
        /// </summary>
        private void CheckCollectionDuplicities(MultiValidator validator)
        {
            var ignoredNames = new List<string>();
            for (int i = 0; i < _items.Count; i++)
            {
                var item1 = _items[i];
                var value1 = GetItemValue(item1);
                for (int j = 0; j < _items.Count; j++)
                {
                    if (i != j)
                    {
                        var item2 = _items[j];
                        var value2 = GetItemValue(item2);
                        if (Object.Equals(value1, value2))
                        {
                            var name = GetItemCaption(item1);
                            if (!ignoredNames.Contains(name))
                                ignoredNames.Add(name);
                        }
                    }
                }
            }
            foreach (var name in ignoredNames)
            {
                validator.AddSubError(name);
            }
        }
                
        /// <summary>
        /// For bound columns, requires SortMemberPath to be non-blank, an identifier and not Id in
        /// any case, then clears Binding and ClipboardContentBinding. The pattern takes leading
        /// underscores, then at least one letter, then word characters: _Name1 passes, 1Name and
        /// Name.X fail. A DataGridComboBoxColumn is not a bound column, so it only has its bindings
        /// cleared. Returns SortMemberPath, or null for other column types.
        /// </summary>
        private string SetDataGridColumnBinding(DataGridColumn column)
        {
            var boundColumn = column as DataGridBoundColumn;
            if (boundColumn != null)
            {
                var pname = DataGridColumn.SortMemberPathProperty.Name;
                if (String.IsNullOrWhiteSpace(column.SortMemberPath))
                    throw new Exception(
                        String.Format(Calrerix.Studio.Properties.Resources.ErrColItemPropEmpty, pname, column.Header));
                if (!Regex.IsMatch(column.SortMemberPath, @"\A_*[a-zA-Z]+\w*\z"))
                    throw new Exception(
                        String.Format(Calrerix.Studio.Properties.Resources.ErrColItemPropInvalid, pname, column.Header));

                if (String.Compare(column.SortMemberPath, "Id", true) == 0)
                    throw new Exception(
                        String.Format(Calrerix.Studio.Properties.Resources.ErrColItemValueNotAllowed, pname, column.Header, "Id"));

                boundColumn.Binding = null;
                boundColumn.ClipboardContentBinding = null;
                return boundColumn.SortMemberPath;
            }
            {
                var newColumn = column as DataGridComboBoxColumn;
                if (newColumn != null)
                {
                    newColumn.SelectedValueBinding = null;
                    newColumn.ClipboardContentBinding = null;
                    return newColumn.SortMemberPath;
                }
            }
            return null;
        }

        /// <summary>
        /// Formats the message with args and shows it modal to this window with an error icon.
        /// </summary>
        private void ShowError(string message, params object[] args)
        {
            MessageBox.Show(this, String.Format(message, args), Calrerix.Studio.Properties.Resources.CaptionTrouble,
            MessageBoxButton.OK, MessageBoxImage.Hand);
        }
        #endregion

        #region Event handlers

        /// <summary>
        /// The list is rebuilt from _items even when processing returned null, so the entries then
        /// show what the collection currently holds.
        /// </summary>
        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            ProcessCollection();
            FillItemsList();
        }

        /// <summary>
        /// The dialog result is null when processing failed or the duplicate warning was declined.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = ProcessCollection();
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            NewItem();
            e.Handled = true;
        }

        private void btnDown_Click(object sender, RoutedEventArgs e)
        {
            MoveSelectedDown();
            e.Handled = true;
        }

        private void btnUp_Click(object sender, RoutedEventArgs e)
        {
            MoveSelectedUp();
            e.Handled = true;
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            DeleteSelected();
            e.Handled = true;
        }

        /// <summary>
        /// Clears the property grid before turning on property filtering and showing the selected
        /// entry's object, which is null when nothing is selected.
        /// </summary>
        private void lbItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = (lbItems.SelectedItem as ListBoxItem)?.DataContext;

            propsControl.SetInstance(null, null);
            propsControl.FilterProperties = true;
            propsControl.SetInstance(item, null);
        }

        /// <summary>
        /// A nested collection window opens 10 right and 24 down from its owner; any other moves 48
        /// up. The item type must be known before FillItemTypesList and FillItemsList run: the
        /// owner's container type for an ItemCollection, TextValueItem for an ObjectList, otherwise
        /// the collection's generic argument.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (Owner is CollectionWindow)
            {
                Left = Owner.Left + 10;
                Top = Owner.Top + 24;
            }
            else
            {
                Top -= 48;
            }
            if (_items is ItemCollection)
                 _defaultItemsType = GetDefaultContainerType(_itemsOwner as ItemsControl);
            else if (_items is ObjectList)
                _defaultItemsType = typeof(TextValueItem);
            else if (_items != null)
                _defaultItemsType = FindGenericItemType(_items.GetType());

            FillItemTypesList();
            FillItemsList();
        }

        #endregion
    }
}
