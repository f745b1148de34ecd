/*
 * Base of the objects the studio binds to its views (project tree items, localized properties):
 * it raises PropertyChanged, and SetValue changes a backing field and reports the change only
 * when the value really differs.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Calrerix.Studio.Core.Project
{
    /// <summary>
    /// An object that notifies its property changes.
    /// </summary>
    public class BaseObject : INotifyPropertyChanged
    {
        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for a property.
        /// </summary>
        /// <param name="propertyName">The name of the property that changed.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Sets a backing field and raises PropertyChanged, unless the field holds an equal value
        /// already.
        /// </summary>
        /// <param name="propertyName">The name of the property the field backs.</param>
        /// <param name="field">The backing field.</param>
        /// <param name="value">The new value.</param>
        /// <returns>True when the value changed.</returns>
        protected bool SetValue<T>(string propertyName, ref T field, T value)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
