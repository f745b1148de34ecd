/*
 * A studio error with a message meant for the user, for faults that belong to no narrower kind
 * (e.g. a toolbar named by a project definition that no resource dictionary holds).
 */
using System;

namespace Calrerix.Studio.Core.Exceptions
{
    /// <summary>
    /// A general studio error.
    /// </summary>
    public class GeneralException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the GeneralException class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public GeneralException(string message)
            : base(message)
        {
        }
    }
}
