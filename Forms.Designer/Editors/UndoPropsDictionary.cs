/*
 * A named dictionary type that maps LocalizedProperty keys to string values. It adds nothing to
 * the base type except constructors that forward to it.
 */
using System.Collections.Generic;
using Calrerix.Studio.Core.Localization;

namespace Calrerix.Studio.Editors
{
    internal class UndoPropsDictionary : Dictionary<LocalizedProperty, string>
    {
        public UndoPropsDictionary()
        {
        }

        public UndoPropsDictionary(int capacity) : base(capacity)
        {
        }

        /// <summary>
        /// Copies the entries of the given dictionary into the new instance.
        /// </summary>
        public UndoPropsDictionary(IDictionary<LocalizedProperty, string> dictionary) : base(dictionary)
        {
        }
    }
}
