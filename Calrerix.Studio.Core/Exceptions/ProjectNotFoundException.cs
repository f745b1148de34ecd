/*
 * Raised when a project file to open does not exist.
 */

namespace Calrerix.Studio.Core.Exceptions
{
    /// <summary>
    /// A project file that does not exist.
    /// </summary>
    public class ProjectNotFoundException : ProjectException
    {
        /// <summary>
        /// Initializes a new instance of the ProjectNotFoundException class.
        /// </summary>
        public ProjectNotFoundException()
            : base("The project file was not found.")
        {
        }
    }
}
