using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Calrerix.Forms.Silverlight.Controls
{
    public static class Extensions
    {
        private static readonly DependencyProperty ValidationMessageProperty =
            DependencyProperty.RegisterAttached("ValidationMessage", typeof(string), typeof(Extensions), new PropertyMetadata(null));

        private static readonly DependencyProperty ValidationErrorRaisedProperty =
            DependencyProperty.RegisterAttached("ValidationErrorRaised", typeof(bool), typeof(Extensions), new PropertyMetadata(false));

        /// <summary>
        /// The size less the given width and height, not below zero.
        /// </summary>
        public static Size Reduce(this Size size, double width, double height)
        {
            return new Size(Math.Max(0, size.Width - width), Math.Max(0, size.Height - height));
        }

        /// <summary>
        /// True while the text box shows its validation error.
        /// </summary>
        public static bool IsValidationErrorRaised(NDTextBox textBox)
        {
            return (bool)textBox.GetValue(ValidationErrorRaisedProperty);
        }

        /// <summary>
        /// Sets the message the text box shows when its validation error is raised.
        /// </summary>
        public static void SetValidation(NDTextBox textBox, string message)
        {
            textBox.SetValue(ValidationMessageProperty, message);
        }

        /// <summary>
        /// Shows the validation message on the text box: as the error of its Text binding, if it has one,
        /// and as its tool tip.
        /// </summary>
        public static void RaiseValidationError(NDTextBox textBox)
        {
            string message = (string)textBox.GetValue(ValidationMessageProperty);
            textBox.SetValue(ValidationErrorRaisedProperty, true);

            BindingExpression expression = textBox.GetBindingExpression(TextBox.TextProperty);
            if (expression != null)
            {
                Validation.MarkInvalid(expression, new ValidationError(new ExceptionValidationRule(), expression, message, null));
            }
            textBox.ToolTip = message;
        }
    }
}
