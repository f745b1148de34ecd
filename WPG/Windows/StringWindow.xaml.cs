/*
 * Modal dialog that edits one string: the constructor preloads it into the text box, loading
 * focuses and selects all text, OK sets DialogResult true, and EditedText returns the box's
 * current text.
 */
using System.Windows;

namespace WPG.Windows
{
    public partial class StringWindow : Window
    {
        public StringWindow()
        {
            InitializeComponent();
        }

        public StringWindow(string text) : this()
        {
            txtText.Text = text;
        }

        public string EditedText
        {
            get { return txtText.Text; }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtText.Focus();
            txtText.SelectAll();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
