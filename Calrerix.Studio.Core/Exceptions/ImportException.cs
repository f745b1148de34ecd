/*
 * Raised when a form cannot be imported. The message says which import step failed, and the
 * cause is kept as the inner exception.
 */
using System;

namespace Calrerix.Studio.Core.Exceptions
{
    /// <summary>
    /// A form import that failed.
    /// </summary>
    public class ImportException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the ImportException class.
        /// </summary>
        /// <param name="message">The message that says which import step failed.</param>
        /// <param name="innerException">The exception that caused this one.</param>
        public ImportException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
