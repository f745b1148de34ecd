/*
 * Shows a list-valued property in a text box and hands the actual editing to the main window's
 * collection editor. Both the edit button and a left mouse press on the box call EditCollection.
 * Each handler then marks its event handled so it does not bubble further.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Calrerix.Studio;
using WPG.Data;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;

namespace WPG.TypeEditors
{
    /// <summary>
    /// Provides a TypeEditor for lists/collections
    /// </summary>
    public partial class ItemCollectionEditor : TextBox
    {
        /// <summary>
        /// Holds the list being shown. Editing does not go through this property but through the
        /// owner object and the property name.
        /// </summary>
        public static readonly DependencyProperty CollectionProperty = DependencyProperty.Register("Collection", typeof(IList), typeof(ItemCollectionEditor));

        static ItemCollectionEditor()
        {
          	FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata( typeof( ItemCollectionEditor ), new FrameworkPropertyMetadata( typeof( ItemCollectionEditor ) ) );
        }

        public ItemCollectionEditor()
        {
			InitializeComponent();
        }

        /// <summary>
        /// The collection itself.
        /// </summary>
		public IList Collection
        {
			get { return (IList)GetValue( CollectionProperty); }
			set { SetValue( CollectionProperty, value ); }
		}

		/// <summary>
		/// Displays a dialog with the collectioneditor
		 /// </summary>
		private void EditCollection()
		{
			var prop = DataContext as Property;
			// The main window edits by owner object and property name, so it needs a single owner
			// instance. A MultiProperty spanning several objects gets an error message instead,
			// and nothing is edited.
			if ( !(prop is MultiProperty) )
			{
     			Window owner = Window.GetWindow( this );
				MainWnd.Current.EditCollection( prop.OwnerInstance, prop.Name, owner );
			}
			else
			{
				MainWnd.Current.ShowMessage(Calrerix.Studio.Properties.Resources.ErrMultiCollectionEditNotSupported, "Multi property edit...", MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		private void btnEdit_Click(object sender, RoutedEventArgs e)
		{
			EditCollection();
			e.Handled = true;
        }

		private void editor_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			EditCollection();
			e.Handled = true;
		}
    }
}
