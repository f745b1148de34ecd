using System.ComponentModel;

namespace Calrerix.Forms.Silverlight.Controls
{
    /// <summary>
    /// An item of a combo box list: the text shown and the value stored.
    /// </summary>
    public class TextValueItem : INotifyPropertyChanged
    {
        private string _text;
        private string _value;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Used by XAML loading and cloning of saved forms.
        /// </summary>
        public TextValueItem()
        {
        }

        public TextValueItem(string text, string value)
        {
            _text = text;
            _value = value;
        }

        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                OnPropertyChanged("Text");
                OnPropertyChanged("DisplayValue");
            }
        }

        public string Value
        {
            get { return _value; }
            set
            {
                _value = value;
                OnPropertyChanged("Value");
                OnPropertyChanged("DisplayValue");
            }
        }

        /// <summary>
        /// The caption in item lists: the text, or the value when there is no text.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string DisplayValue
        {
            get { return string.IsNullOrEmpty(_text) ? _value : _text; }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
