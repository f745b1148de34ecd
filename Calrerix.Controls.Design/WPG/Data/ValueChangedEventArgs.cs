using System;

namespace WPG.Data
{
    /// <summary>
    /// Tells which property changed and the value it had before.
    /// </summary>
    public class ValueChangedEventArgs : EventArgs
    {
        public ValueChangedEventArgs(Property property, object oldValue)
        {
            Property = property;
            OldValue = oldValue;
        }

        public Property Property { get; }

        public object OldValue { get; }
    }
}
