/*
 * Raised when a toolbox definition cannot be used: the root element is not a toolbox definition,
 * a required node or attribute is missing (the argument names it), or loading failed (the cause
 * is kept as the inner exception).
 */
using System;

namespace Calrerix.Studio.Core.Exceptions
{
    /// <summary>
    /// A toolbox definition that does not follow the toolbox definition format.
    /// </summary>
    public class ToolboxDefFormatException : Exception
    {
        private const string DefaultMessage = "Invalid toolbox definition format.";

        /// <summary>
        /// Initializes a new instance of the ToolboxDefFormatException class.
        /// </summary>
        public ToolboxDefFormatException()
            : base(DefaultMessage)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ToolboxDefFormatException class.
        /// </summary>
        /// <param name="innerException">The exception that caused this one.</param>
        public ToolboxDefFormatException(Exception innerException)
            : base(DefaultMessage, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ToolboxDefFormatException class.
        /// </summary>
        /// <param name="place">The XPath or element@attribute that is missing.</param>
        public ToolboxDefFormatException(string place)
            : base(string.Format("Invalid toolbox definition format: {0}", place))
        {
        }
    }
}
