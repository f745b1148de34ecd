/*
 * Raised when a value in a project definition is present but unusable, e.g. a GUID that does not
 * parse or an unknown code framework. The message is complete as given.
 */

namespace Calrerix.Studio.Core.Exceptions
{
    /// <summary>
    /// An invalid value in a project definition.
    /// </summary>
    public class ProjectDefValueException : ProjectException
    {
        /// <summary>
        /// Initializes a new instance of the ProjectDefValueException class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public ProjectDefValueException(string message)
            : base(message)
        {
        }
    }
}
