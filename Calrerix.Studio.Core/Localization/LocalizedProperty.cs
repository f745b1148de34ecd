/*
 * A localizable property together with its translated value, as one entry of a localization
 * (.resx) file. Entries whose name starts with "$" are custom strings the user added, not
 * properties of the form.
 */
namespace Calrerix.Studio.Core.Localization
{
    /// <summary>
    /// A localizable property and its translation.
    /// </summary>
    public class LocalizedProperty : LocalizableProperty
    {
        /// <summary>
        /// Name prefix of custom strings.
        /// </summary>
        private const string CUSTOM_STRING_PREFIX = "$";

        private string _value;

        public LocalizedProperty()
        {
        }

        public LocalizedProperty(string name, string origValue, string value)
            : base(name, origValue)
        {
            _value = value;
        }

        /// <summary>
        /// Copies name and original value of a localizable property; the translation stays empty.
        /// </summary>
        public LocalizedProperty(LocalizableProperty baseProp)
            : base(baseProp.Name, baseProp.OriginalValue)
        {
        }

        /// <summary>
        /// Gets or sets the translated value.
        /// </summary>
        public string Value
        {
            get { return _value; }
            set { SetValue("Value", ref _value, value); }
        }

        /// <summary>
        /// Gets whether the entry is a custom string rather than a property of the form.
        /// </summary>
        public bool IsCustomString
        {
            get { return _name != null && _name.StartsWith(CUSTOM_STRING_PREFIX); }
        }
    }
}
