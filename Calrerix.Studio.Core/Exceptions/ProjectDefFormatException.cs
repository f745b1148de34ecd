/*
 * Raised while a project definition (the XML that describes a project type and its document
 * types) is read: a required node or attribute is missing, or a named type cannot be resolved.
 */
using System;

namespace Calrerix.Studio.Core.Exceptions
{
    /// <summary>
    /// A project definition that does not follow the project definition format.
    /// </summary>
    public class ProjectDefFormatException : ProjectException
    {
        private const string MessageFormat = "Invalid project definition format: {0}";

        /// <summary>
        /// Initializes a new instance of the ProjectDefFormatException class.
        /// </summary>
        /// <param name="place">The element@attribute that is missing, or what is wrong.</param>
        public ProjectDefFormatException(string place)
            : base(string.Format(MessageFormat, place))
        {
        }

        /// <summary>
        /// Initializes a new instance of the ProjectDefFormatException class.
        /// </summary>
        /// <param name="place">The element@attribute that is missing, or what is wrong.</param>
        /// <param name="innerException">The exception that caused this one.</param>
        public ProjectDefFormatException(string place, Exception innerException)
            : base(string.Format(MessageFormat, place), innerException)
        {
        }
    }
}
