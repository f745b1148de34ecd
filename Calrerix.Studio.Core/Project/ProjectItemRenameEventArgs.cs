/*
 * Carries the result of a name validation and the name it was run on to rename handlers, and can
 * be cancelled through CancelEventArgs, which starts uncancelled.
 */
using System.ComponentModel;

namespace Calrerix.Studio.Core.Project
{
    /// <summary>
    /// Item rename event arguments
    /// </summary>
    public class ProjectItemRenameEventArgs : CancelEventArgs
    {
        /// <summary>
        /// Provides a result of the validation
        /// </summary>
        public readonly NameValidateResult Result;

        /// <summary>
        /// Provides either valid name or not
        /// </summary>
        public readonly string Name;

        /// <summary>
        /// Creates a new instance of the class
        /// </summary>
        public ProjectItemRenameEventArgs(NameValidateResult result, string name)
            : base(false)
        {
            Result = result;
            Name = name;
        }
    }
}
