/*
 * A modal dialog for entering a custom page width and height as text. Setting PageFormat fills
 * both text boxes, and reading it parses them back into a page format. Clicking OK closes the
 * dialog with a true result only when both values parse and fall between 50 and 1600.
 */
using Calrerix.Forms.Silverlight.Controls;
using System.Text;
using System.Windows;

namespace Calrerix.XAML.Designer.Windows
{
    /// <summary>
    /// Interaction logic for CustomPageSizeWindow.xaml
    /// </summary>
    public partial class CustomPageSizeWindow : Window
    {
        public CustomPageSizeWindow()
        {
            InitializeComponent();

            this.txtWidth.Focus();
        }

        /// <summary>
        /// The getter passes the parsed width and height straight to FromSize, so unparseable text
        /// reaches it as NaN.
        /// </summary>
        public NDFormPagesContainer.PageFormat PageFormat
        {
            get { return NDFormPagesContainer.PageFormat.FromSize(this.WidthInPixels, this.HeightInPixels); }
            set
            {
                this.WidthInPixels = value.Width;
                this.HeightInPixels = value.Height;
            }
        }

        public double WidthInPixels
        {
            get
            {
                double dbl;
                // Bad text yields NaN instead of throwing, so read these values after OK has
                // succeeded.
                if (double.TryParse(this.txtWidth.Text, out dbl))
                    return dbl;
                else
                    return double.NaN;
            }

            set
            {
                // ToString and TryParse both use the current culture, so values written here parse
                // back the same way.
                this.txtWidth.Text = value.ToString();
            }
        }
        public double HeightInPixels
        {
            get
            {
                double dbl;
                if (double.TryParse(this.txtHeight.Text, out dbl))
                    return dbl;
                else
                    return double.NaN;
            }
            set
            {
                this.txtHeight.Text = value.ToString();
            }
        }

        /// <summary>
        /// Gathers every problem into one message, so width "abc" with height "2000" shows both
        /// lines together.
        /// </summary>
        private bool ValidateData()
        {
            double dbl;

            StringBuilder sb = new StringBuilder();
            if (!double.TryParse(this.txtWidth.Text, out dbl))
            {
                sb.AppendLine("Width has to be a number.");
            }
            else
            {
                // Both bounds are inclusive: 50 and 1600 pass, while 49.9 fails.
                if (dbl < 50 || dbl > 1600)
                    sb.AppendLine("Width has to be a value from 50 to 1600");
            }

            if (!double.TryParse(this.txtHeight.Text, out dbl))
            {
                sb.AppendLine("Height has to be a number.");
            }
            else
            {
                if (dbl < 50 || dbl > 1600)
                    sb.AppendLine("Height has to be a value from 50 to 1600");
            }

            if (sb.Length > 0)
            {
                MessageBox.Show(this, sb.ToString(), "", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            return true;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // On failure DialogResult stays unset, so the dialog remains open for correction.
            if (this.ValidateData())
                this.DialogResult = true;

            e.Handled = true;
        }
    }
}
