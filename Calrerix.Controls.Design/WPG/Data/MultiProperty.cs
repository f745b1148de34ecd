using System.Collections.Generic;

namespace WPG.Data
{
    /// <summary>
    /// One property shared by several objects (same name and type on each). Its value is the
    /// objects' common value, or null when they differ; writing it writes every object whose value
    /// differs and keeps, for undo, which objects changed and the value each had (GetChanges).
    /// </summary>
    public class MultiProperty : Property
    {
        private readonly Property[] _properties;
        private Change[] _changes = new Change[0];

        public MultiProperty(Property[] properties)
            : base(properties[0].OwnerInstance, properties[0].Descriptor)
        {
            _properties = properties;
        }

        /// <summary>
        /// An object changed by the last write, with the value it had before.
        /// </summary>
        public class Change
        {
            internal Change(object instance, object oldValue)
            {
                Instance = instance;
                OldValue = oldValue;
            }

            public object Instance { get; }

            public object OldValue { get; }
        }

        /// <summary>
        /// The property on each object.
        /// </summary>
        public Property[] GetProperties()
        {
            return _properties;
        }

        /// <summary>
        /// The objects the last write through Value changed, with their old values.
        /// </summary>
        public Change[] GetChanges()
        {
            return _changes;
        }

        public override bool IsReadOnly
        {
            get
            {
                foreach (Property p in _properties)
                {
                    if (p.IsReadOnly)
                        return true;
                }
                return false;
            }
        }

        public override object Value
        {
            get
            {
                object value = _properties[0].Value;
                for (int i = 1; i < _properties.Length; i++)
                {
                    if (!Equals(value, _properties[i].Value))
                        return null;
                }
                return value;
            }
            set
            {
                object newValue = ConvertValue(value);
                object oldValue = Value;
                var changes = new List<Change>();

                SettingValue = true;
                try
                {
                    foreach (Property p in _properties)
                    {
                        object old = p.Value;
                        if (!Equals(old, newValue))
                        {
                            p.Value = newValue;
                            changes.Add(new Change(p.OwnerInstance, old));
                        }
                    }
                }
                finally
                {
                    SettingValue = false;
                    // objects already written before a failing one still get their undo entry
                    if (changes.Count > 0)
                    {
                        _changes = changes.ToArray();
                        OnValueSet(oldValue);
                    }
                }
            }
        }

        internal override void StartListening()
        {
            foreach (Property p in _properties)
                p.ValueChanged += OnPartValueChanged;
        }

        internal override void StopListening()
        {
            foreach (Property p in _properties)
                p.ValueChanged -= OnPartValueChanged;
        }

        private void OnPartValueChanged(object sender, ValueChangedEventArgs e)
        {
            OnValueChangedOutside();
        }
    }
}
