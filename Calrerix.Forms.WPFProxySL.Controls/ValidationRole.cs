namespace Calrerix.Forms.Silverlight.Controls
{
    /// <summary>
    /// A validation rule of a form control; the form runtime calls Validate with the control.
    /// </summary>
    public abstract class ValidationRole
    {
        /// <summary>
        /// The message shown when the control's value is not valid.
        /// </summary>
        public string ValidationError { get; set; }

        /// <summary>
        /// Checks the value of the control; throws when it is not valid.
        /// </summary>
        public abstract void Validate(object control);
    }
}
