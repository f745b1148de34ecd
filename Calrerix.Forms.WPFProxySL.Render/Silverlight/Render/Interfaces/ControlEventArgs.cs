/*
 * Routed event arguments for control validation, each carrying one ValidateControlResult with the
 * control's ID, current and previous validity, page index and optional error message. Setters are
 * internal, so code outside this assembly can only read a result after construction.
 */
using System.Windows;

namespace Calrerix.Forms.Silverlight.Render.Interfaces
{
    public class ControlValidationEventArgs : RoutedEventArgs
    {
        public ValidateControlResult Result { get; }
        public ControlValidationEventArgs(ValidateControlResult result)
        {
            Result = result;
        }
    }

    public class ValidateControlResult
    {
        private FrameworkElement _control;

        public string ControlID { get; internal set; }
        public bool IsValid { get; internal set; }
        /// <summary>
        /// Paired with IsValid, it shows a change: WasValid false and IsValid true means the
        /// control has just become valid.
        /// </summary>
        public bool WasValid { get; internal set; }
        public string ErrorMessage { get; internal set; }
        public int PageIndex { get; internal set; }

        public ValidateControlResult(string controlId, bool isValid, bool wasValid, int pageIndex, string errorMessage = null)
        {
            ControlID = controlId;
            IsValid = isValid;
            WasValid = wasValid;
            ErrorMessage = errorMessage;
            PageIndex = pageIndex;
        }

        public FrameworkElement GetControl()
        {
            return _control;
        }
    }
}
