using System.ComponentModel;

namespace Calrerix.Studio.Core
{
    /// <summary>
    /// Event arguments that allow cancellation while changing
    /// the value of the property of some instance.
    /// </summary>
    public class PropertyValueChangingEventArgs : CancelEventArgs
    {
        public readonly string PropertyName;
        public readonly object NewValue;

        /// <summary>
        /// Initializes a new instance of this class.
        /// </summary>
        /// <param name="propertyName">Name of the changed property.</param>
        /// <param name="newValue">New value of the changed property.</param>
        public PropertyValueChangingEventArgs(string propertyName, object newValue)
            : base(false)
        {
            PropertyName = propertyName;
            NewValue = newValue;
        }
    }

    /// <summary>
    /// Event argument containing property name and the changed value.
    /// </summary>
    public class PropertyValueChangedEventArgs : PropertyChangedEventArgs
    {
        public readonly object OldValue;

        /// <summary>Initializes a new instance of this class.</summary>
        public PropertyValueChangedEventArgs(string propertyName, object oldValue)
            : base(propertyName)
        {
            OldValue = oldValue;
        }
    }
}
