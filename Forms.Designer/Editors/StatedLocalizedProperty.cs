/*
 * Extends a localized property with a change state that is assigned through SetValue. Refresh
 * compares the stored original value with another property's, sets the state to Changed or None to
 * match, and then takes on the other property's original value.
 */
using Calrerix.Studio.Core.Localization;

namespace Calrerix.Studio.Editors {
    /// <summary>
    /// Property with state support (for <see cref="LocalizationDesigner"/>
    /// </summary>
    internal class StatedLocalizedProperty : LocalizedProperty {
        private EPropertyState _state;

        public StatedLocalizedProperty() { }
        public StatedLocalizedProperty(string name, string origValue, string value) : base(name, origValue, value) {
            Value = value;
        }

        /// <summary>Copying constructor</summary>
        public StatedLocalizedProperty(LocalizableProperty baseProp) : base(baseProp) { }

        public EPropertyState State {
            get { return _state; }
            set { SetValue("State", ref _state, value); }
        }

        /// <summary>
        /// Sets resource's values
        /// </summary>
        public void SetValues(LocalizedProperty newProp) {
            OriginalValue = newProp.OriginalValue;
            Value = newProp.Value;
        }

        internal void Refresh(StatedLocalizedProperty prop) {
            // The comparison must run before the assignment below; for example, stored "A" against
            // incoming "B" gives Changed, and OriginalValue then becomes "B".
            if (_origValue != prop.OriginalValue) {
                State = EPropertyState.Changed;
            } else {
                State = EPropertyState.None;
            }
            OriginalValue = prop.OriginalValue;
        }
    }
}
