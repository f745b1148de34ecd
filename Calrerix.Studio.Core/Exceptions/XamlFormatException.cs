/*
 * Raised when a form's XAML cannot be loaded. The message given by the designers says which step
 * failed (invalid XML, invalid root...), and the cause is kept as the inner exception.
 */
using System;

namespace Calrerix.Studio.Core.Exceptions
{
    /// <summary>
    /// A form whose XAML cannot be loaded.
    /// </summary>
    public class XamlFormatException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the XamlFormatException class.
        /// </summary>
        public XamlFormatException()
            : base("Invalid XAML format.")
        {
        }

        /// <summary>
        /// Initializes a new instance of the XamlFormatException class.
        /// </summary>
        /// <param name="message">The message that says which loading step failed.</param>
        /// <param name="innerException">The exception that caused this one.</param>
        public XamlFormatException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
