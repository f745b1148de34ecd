/*
 * Raised by the designers when a control or configured object gets a name that is empty or
 * already used by another one in the same form.
 */
using System;
using System.Windows;

namespace Calrerix.Studio.Core.Exceptions
{
    /// <summary>
    /// A name that is empty or not unique.
    /// </summary>
    public class UniqueNameException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the UniqueNameException class for a control.
        /// </summary>
        /// <param name="element">The control whose name is empty or not unique.</param>
        public UniqueNameException(FrameworkElement element)
            : this(element.Name, element.GetType())
        {
        }

        /// <summary>
        /// Initializes a new instance of the UniqueNameException class.
        /// </summary>
        /// <param name="name">The name that is empty or not unique.</param>
        /// <param name="type">The type of the object that has the name.</param>
        public UniqueNameException(string name, Type type)
            : base(string.Format("The name \"{0}\" of the {1} is empty or already used.", name, type.Name))
        {
        }
    }
}
