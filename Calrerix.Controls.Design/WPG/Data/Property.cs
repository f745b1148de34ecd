using System;
using System.ComponentModel;
using System.Globalization;

namespace WPG.Data
{
    /// <summary>
    /// One property of one object, as the property grid and its value editors (DataContext) see it.
    /// The value is read and written through the PropertyDescriptor; a text given for a property of
    /// another type is converted with the descriptor's TypeConverter (invariant culture). Writing a
    /// value equal to the current one changes nothing and raises nothing.
    /// ValueChanged is raised for writes through Value and, while anyone listens to ValueChanged or
    /// PropertyChanged, for changes made to the object elsewhere (the descriptor's value-changed
    /// notification: dependency properties, INotifyPropertyChanged, XxxChanged events).
    /// </summary>
    public class Property : INotifyPropertyChanged
    {
        private readonly object _instance;
        private readonly PropertyDescriptor _descriptor;
        private EventHandler<ValueChangedEventArgs> _valueChanged;
        private PropertyChangedEventHandler _propertyChanged;
        private bool _listening;
        private object _lastValue;

        // set while this object writes the value itself, so its own write is not reported twice
        internal bool SettingValue;

        public Property(object instance, PropertyDescriptor property)
        {
            _instance = instance;
            _descriptor = property;
        }

        public string Name
        {
            get { return _descriptor.Name; }
        }

        public object OwnerInstance
        {
            get { return _instance; }
        }

        public Type PropertyType
        {
            get { return _descriptor.PropertyType; }
        }

        public virtual bool IsReadOnly
        {
            get { return _descriptor.IsReadOnly; }
        }

        public virtual object Value
        {
            get { return _descriptor.GetValue(_instance); }
            set
            {
                object newValue = ConvertValue(value);
                object oldValue = _descriptor.GetValue(_instance);
                if (Equals(oldValue, newValue))
                    return;

                SettingValue = true;
                try
                {
                    _descriptor.SetValue(_instance, newValue);
                }
                finally
                {
                    SettingValue = false;
                }
                OnValueSet(oldValue);
            }
        }

        /// <summary>
        /// Raised when the value changed (written through Value or changed on the object).
        /// </summary>
        public event EventHandler<ValueChangedEventArgs> ValueChanged
        {
            add
            {
                _valueChanged += value;
                UpdateListening();
            }
            remove
            {
                _valueChanged -= value;
                UpdateListening();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                _propertyChanged += value;
                UpdateListening();
            }
            remove
            {
                _propertyChanged -= value;
                UpdateListening();
            }
        }

        /// <summary>
        /// Raised only for writes through Value: what the grid reports as an edit.
        /// </summary>
        internal event EventHandler<ValueChangedEventArgs> Edited;

        internal PropertyDescriptor Descriptor
        {
            get { return _descriptor; }
        }

        /// <summary>
        /// Tells the editors to read the value again (e.g. after a failed write left them showing
        /// the rejected value).
        /// </summary>
        public void OnPropertyValueChanged()
        {
            _propertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value"));
        }

        /// <summary>
        /// A text for a property that doesn't take text becomes a value of the property's type.
        /// </summary>
        internal object ConvertValue(object value)
        {
            string text = value as string;
            if (text == null || PropertyType.IsAssignableFrom(typeof(string)))
                return value;
            return _descriptor.Converter.ConvertFromString(null, CultureInfo.InvariantCulture, text);
        }

        /// <summary>
        /// The text the default editor shows for a value of this property.
        /// </summary>
        internal string ConvertToText(object value)
        {
            if (value == null)
                return string.Empty;
            string text = value as string;
            if (text != null)
                return text;
            return _descriptor.Converter.ConvertToString(null, CultureInfo.InvariantCulture, value);
        }

        /// <summary>
        /// After a write through Value: tells the listeners and the grid.
        /// </summary>
        internal void OnValueSet(object oldValue)
        {
            var args = new ValueChangedEventArgs(this, oldValue);
            if (_listening)
                _lastValue = Value;
            _valueChanged?.Invoke(this, args);
            OnPropertyValueChanged();
            Edited?.Invoke(this, args);
        }

        /// <summary>
        /// The value changed on the object without going through Value.
        /// </summary>
        internal void OnValueChangedOutside()
        {
            if (SettingValue)
                return;
            object oldValue = _lastValue;
            _lastValue = Value;
            _valueChanged?.Invoke(this, new ValueChangedEventArgs(this, oldValue));
            OnPropertyValueChanged();
        }

        internal virtual void StartListening()
        {
            _descriptor.AddValueChanged(_instance, OnDescriptorValueChanged);
        }

        internal virtual void StopListening()
        {
            _descriptor.RemoveValueChanged(_instance, OnDescriptorValueChanged);
        }

        private void OnDescriptorValueChanged(object sender, EventArgs e)
        {
            OnValueChangedOutside();
        }

        // listens to the object only while someone listens to this property
        private void UpdateListening()
        {
            bool listen = _valueChanged != null || _propertyChanged != null;
            if (listen == _listening)
                return;

            _listening = listen;
            if (listen)
            {
                _lastValue = Value;
                StartListening();
            }
            else
            {
                StopListening();
                _lastValue = null;
            }
        }
    }
}
