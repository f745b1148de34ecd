using System;
using System.Text.RegularExpressions;

namespace Calrerix.Forms.Silverlight.Controls
{
    /// <summary>
    /// Validation by a regular expression: the control's text must match Pattern. Data holds the
    /// designer's encoded settings the pattern was built from.
    /// </summary>
    public class RegularExpressionRole : ValidationRole
    {
        public string Pattern { get; set; }

        public string Data { get; set; }

        /// <summary>
        /// Checks the text of the control (its Text property, or the value itself when it is a string);
        /// throws a FormatException with ValidationError when it does not match Pattern.
        /// </summary>
        public override void Validate(object control)
        {
            if (string.IsNullOrEmpty(Pattern))
                return;

            string text = control as string;
            if (text == null && control != null)
            {
                var textProperty = control.GetType().GetProperty("Text");
                text = textProperty?.GetValue(control, null) as string;
            }

            if (!Regex.IsMatch(text ?? string.Empty, Pattern))
                throw new FormatException(ValidationError);
        }
    }
}
