/*
 * Raised when the form server refuses the studio's credentials or message security; the cause is
 * kept as the inner exception.
 */
using System;

namespace Calrerix.Studio.Core.Exceptions
{
    /// <summary>
    /// A security error in the communication with a server.
    /// </summary>
    public class SecurityException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the SecurityException class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="innerException">The exception that caused this one.</param>
        public SecurityException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
