using System.Windows;
using System.Windows.Controls;

namespace Calrerix.Forms.Silverlight.Controls
{
    /// <summary>
    /// Text box of the form, with an optional validation rule.
    /// </summary>
    public class NDTextBox : TextBox
    {
        public static readonly DependencyProperty ValidationRoleProperty =
            DependencyProperty.Register("ValidationRole", typeof(ValidationRole), typeof(NDTextBox), new PropertyMetadata(null));

        public ValidationRole ValidationRole
        {
            get { return (ValidationRole)GetValue(ValidationRoleProperty); }
            set { SetValue(ValidationRoleProperty, value); }
        }
    }
}
