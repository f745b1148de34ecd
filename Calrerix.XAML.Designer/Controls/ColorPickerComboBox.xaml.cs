/*
 * Combo box whose drop-down template hosts a ColorPicker named picker, with its own SelectedColor.
 * Opening the popup copies the box's color into the picker, and closing it copies the picker's
 * color back. Changes made in the picker therefore reach SelectedColor only when the popup closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Calrerix.XAML.Designer.Controls
{
    /// <summary>
    /// Interaction logic for ColorPickerComboBox.xaml
    /// </summary>
    public partial class ColorPickerComboBox : ComboBox
    {
        public static readonly DependencyProperty SelectedColorProperty =
          DependencyProperty.Register("SelectedColor", typeof(Color), typeof(ColorPickerComboBox), new FrameworkPropertyMetadata(Colors.Black));

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public ColorPickerComboBox() : base()
        {
            InitializeComponent();
            DataContext = this;
        }

        private void Popup_Closed(object sender, EventArgs e)
        {

            // If the template holds no ColorPicker by that name, the as-cast yields null and the
            // color is left unchanged.
            var picker = Template.FindName("picker", this) as ColorPicker;
            if (picker != null)
            {
                SelectedColor = picker.SelectedColor;
            }
        }

        private void Popup_Opened(object sender, EventArgs e)
        {
            var picker = Template.FindName("picker", this) as ColorPicker;
            if (picker != null)
            {
                picker.SelectedColor = SelectedColor;

            }
        }
    }
}
