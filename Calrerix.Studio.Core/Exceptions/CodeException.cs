/*
 * Raised by the C# code generators when the code they work on cannot take the change, e.g. no
 * class fit for a new method, or a class whose closing brace is missing. The message is built
 * from a format and its arguments.
 */
using System;

namespace Calrerix.Studio.Core.Exceptions
{
    /// <summary>
    /// An error in the code a code generator works on.
    /// </summary>
    public class CodeException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the CodeException class.
        /// </summary>
        /// <param name="format">A composite format string of the message.</param>
        /// <param name="args">The objects to format.</param>
        public CodeException(string format, params object[] args)
            : base(string.Format(format, args))
        {
        }
    }
}
