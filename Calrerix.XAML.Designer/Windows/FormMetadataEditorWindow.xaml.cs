/*
 * Edits a list of name/value items in a grid. The caller assigns FormMetadata, which fills the
 * observable collection the grid is bound to in the constructor. The grid changes that collection.
 * After OK, the caller reads FormMetadata back as a new list of the same item objects.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Calrerix.XAML.Designer.Windows
{
    /// <summary>
    /// Edits the metadata (name/value pairs) of a form.
    /// </summary>
    public partial class FormMetadataEditorWindow : Window
    {
        /// <summary>
        /// Bound once as the grid's source, so rows added or removed in the grid land here;
        /// FormMetadata fills and reads it.
        /// </summary>
        private readonly ObservableCollection<MetadataItem> _items = new ObservableCollection<MetadataItem>();

        public FormMetadataEditorWindow()
        {
            InitializeComponent();
            gridMetadata.ItemsSource = _items;
        }

        /// <summary>
        /// The metadata items.
        /// </summary>
        public List<MetadataItem> FormMetadata
        {
            // A new list on each read, so changing the returned list does not add or remove rows
            // in the grid.
            get { return _items.ToList(); }
            set
            {
                _items.Clear();
                if (value != null)
                {
                    foreach (var item in value)
                        _items.Add(item);
                }
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // finish an edit still in progress
            gridMetadata.CommitEdit(DataGridEditingUnit.Row, true);
            // Closes the dialog with true; the caller then reads FormMetadata.
            DialogResult = true;
        }
    }
}
