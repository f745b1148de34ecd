using System.Windows;
using System.Windows.Controls;
using WPG.Data;
using WPG.Windows;

namespace WPG.TypeEditors
{
    /// <summary>
    /// Provides a TypeEditor for Strings
    /// </summary>
    public partial class StringEditor : TextBox
    {
	    static StringEditor()
		{
	        FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(StringEditor), new FrameworkPropertyMetadata(typeof(StringEditor)));
        }

        public StringEditor()
        {
            InitializeComponent();
        }

		/// <summary>
		/// Opens a modal window to edit a multiline string
		/// </summary>
		private void btnEdit_Click(object sender, RoutedEventArgs e)
		{
			StringWindow stringWindow = new StringWindow( Text );
			stringWindow.Owner = Window.GetWindow( this );
            
			bool? result = stringWindow.ShowDialog();

			if ( ( result != null ) && ( (bool)result ) )
			{
				(DataContext as Property).Value = stringWindow.EditedText;
			}

			e.Handled = true;
		}
    }
}
