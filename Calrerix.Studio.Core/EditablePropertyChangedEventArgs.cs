/*
 * Carries, for an event, the object whose property changed and that property's name, both fixed at
 * construction and read-only afterwards.
 */
using System;

namespace Calrerix.Studio.Core
{
    public class EditablePropertyChangedEventArgs : EventArgs
    {
        private readonly string _ProperyName;
        private readonly object _Instance;

        /// <summary>
        /// Both arguments are stored as given; neither is checked for null.
        /// </summary>
        public EditablePropertyChangedEventArgs(object instance, string properyName)
            : base()
        {
            _Instance = instance;
            _ProperyName = properyName;
        }

        public object Instance
        {
            get { return _Instance; }
        }

        public string PropertyName
        {
            get { return _ProperyName; }
        }
    }
}
