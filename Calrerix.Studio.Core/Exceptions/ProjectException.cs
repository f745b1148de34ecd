/*
 * Base of the project errors: a project that cannot be read, built or saved. The form taking only
 * an exception keeps that exception's message, so the cause is shown as it was raised.
 */
using System;

namespace Calrerix.Studio.Core.Exceptions
{
    /// <summary>
    /// An error in a studio project.
    /// </summary>
    public class ProjectException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the ProjectException class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public ProjectException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ProjectException class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="innerException">The exception that caused this one.</param>
        public ProjectException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ProjectException class with the message of its cause.
        /// </summary>
        /// <param name="innerException">The exception that caused this one.</param>
        public ProjectException(Exception innerException)
            : base(innerException.Message, innerException)
        {
        }
    }
}
