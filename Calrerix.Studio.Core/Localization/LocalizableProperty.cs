/*
 * A localizable property of a form: its resource name (e.g. "txtName.Text") and the value the
 * form itself holds, which translations start from.
 */
using Calrerix.Studio.Core.Project;

namespace Calrerix.Studio.Core.Localization
{
    /// <summary>
    /// A localizable property and its original (untranslated) value.
    /// </summary>
    public class LocalizableProperty : BaseObject
    {
        protected string _name;
        protected string _origValue;

        public LocalizableProperty()
        {
        }

        public LocalizableProperty(string name, string originalValue)
        {
            _name = name;
            _origValue = originalValue;
        }

        /// <summary>
        /// Gets or sets the resource name of the property.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { SetValue("Name", ref _name, value); }
        }

        /// <summary>
        /// Gets or sets the untranslated value.
        /// </summary>
        public string OriginalValue
        {
            get { return _origValue; }
            set { SetValue("OriginalValue", ref _origValue, value); }
        }
    }
}
