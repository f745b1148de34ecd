/*
 * Keeps the names already given in one scope (the controls of a form, the captions of a
 * collection, the keys of a localization) and hands out new names that are not among them.
 * Names are compared without regard to case, so no two names differ only in case. A new name is
 * a base name followed by the first free number, and it is registered at once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;

namespace Calrerix.Studio.Core
{
    /// <summary>
    /// A set of names in use that creates unique new names.
    /// </summary>
    [DebuggerDisplay("{_cacheName}: {_names.Count} names")]
    public class UniqueNamesCache
    {
        #region Fields

        private readonly string _cacheName;
        private readonly HashSet<string> _names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        #endregion

        #region Constructors

        /// <summary>
        /// Creates an empty cache.
        /// </summary>
        /// <param name="cacheName">A name telling what the cache holds, e.g. "Localization".</param>
        public UniqueNamesCache(string cacheName)
        {
            _cacheName = cacheName;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Registers a name. An empty name (an unnamed object) is not registered.
        /// </summary>
        public void Add(string name)
        {
            if (!string.IsNullOrEmpty(name))
                _names.Add(name);
        }

        /// <summary>
        /// Registers the name of a control.
        /// </summary>
        public void Add(FrameworkElement element)
        {
            Add(element.Name);
        }

        /// <summary>
        /// Unregisters a name.
        /// </summary>
        public void Remove(string name)
        {
            if (name != null)
                _names.Remove(name);
        }

        /// <summary>
        /// Unregisters the name of a control.
        /// </summary>
        public void Remove(FrameworkElement element)
        {
            Remove(element.Name);
        }

        /// <summary>
        /// Replaces a registered name by another one (a rename).
        /// </summary>
        public void Change(string oldName, string newName)
        {
            Remove(oldName);
            Add(newName);
        }

        /// <summary>
        /// Tells whether a name is registered.
        /// </summary>
        public bool Exists(string name)
        {
            return name != null && _names.Contains(name);
        }

        /// <summary>
        /// Unregisters all names.
        /// </summary>
        public void Clear()
        {
            _names.Clear();
        }

        /// <summary>
        /// Creates and registers a new name for an object of a type: the type name followed by
        /// the first free number from startIndex on, e.g. "NDTextBox3".
        /// </summary>
        public string New(Type type, uint startIndex = 1)
        {
            return New(type.Name, startIndex);
        }

        /// <summary>
        /// Creates and registers a new name: baseName followed by the first free number from
        /// startIndex on, e.g. "Value1".
        /// </summary>
        public string New(string baseName, uint startIndex = 1)
        {
            for (uint index = startIndex; ; index++)
            {
                string name = baseName + index;
                if (!Exists(name))
                {
                    _names.Add(name);
                    return name;
                }
            }
        }

        /// <summary>
        /// Creates and registers a new name from a name in use: its number, if it ends in one, is
        /// counted on ("button2" gives "button3"), otherwise numbering starts at 1 ("OK" gives
        /// "OK1").
        /// </summary>
        public string NewIndexed(string name)
        {
            int digits = name.Length;
            while (digits > 0 && char.IsDigit(name[digits - 1]))
                digits--;

            uint number;
            if (digits < name.Length && uint.TryParse(name.Substring(digits), out number) && number < uint.MaxValue)
                return New(name.Substring(0, digits), number + 1);

            return New(name, 1);
        }

        #endregion
    }
}
