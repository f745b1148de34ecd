/*
 * Raised while a project file is read: a required node or attribute is missing or its value
 * cannot be parsed. The argument names the place, an XPath ("pif:Project") or an
 * element@attribute pair ("Folder@Name"), or says what is wrong ("unknown DocumentType").
 */
using System;

namespace Calrerix.Studio.Core.Exceptions
{
    /// <summary>
    /// A project file that does not follow the project format.
    /// </summary>
    public class ProjectFormatException : ProjectException
    {
        private const string MessageFormat = "Invalid project format: {0}";

        /// <summary>
        /// Initializes a new instance of the ProjectFormatException class.
        /// </summary>
        /// <param name="place">The XPath or element@attribute that is missing or invalid.</param>
        public ProjectFormatException(string place)
            : base(string.Format(MessageFormat, place))
        {
        }

        /// <summary>
        /// Initializes a new instance of the ProjectFormatException class.
        /// </summary>
        /// <param name="place">The XPath or element@attribute that is missing or invalid.</param>
        /// <param name="innerException">The exception that caused this one.</param>
        public ProjectFormatException(string place, Exception innerException)
            : base(string.Format(MessageFormat, place), innerException)
        {
        }
    }
}
