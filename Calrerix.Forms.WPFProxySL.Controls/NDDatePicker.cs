/*
 * Extends the WPF DatePicker so its text follows a short, long or custom .NET date pattern and
 * shows a configurable watermark when no date is selected. Changes to SelectedDateFormat and
 * CustomFormat both go through SetDateFormat. SetDateFormat maps the choice onto the base picker's
 * Short or Long mode, then SetDateText writes the formatted string to Text and to the inner text
 * box. That text box is reached by reflection in OnApplyTemplate, so updates made before a
 * template exists only show once OnApplyTemplate or Loaded replays them.
 */
using Calrerix.Controls.Design;
using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Xml.Serialization;

namespace Calrerix.Forms.Silverlight.Controls
{
    public class NDDatePicker : DatePicker, IDesignCustomControl
    {
        #region Constructors

        private const string DEFAULT_INVALID_FORMAT_MSG = "Invalid date format (expected format '{0}')!";

        static NDDatePicker()
        {
            // SelectedDateFormat uses its own NDDatePickerFormat enum so that a Custom choice
            // exists; its callback, like CustomFormat's on the next line, runs SetDateFormat, so
            // changing either one re-renders the text.
            NDDatePicker.SelectedDateFormatProperty = DependencyProperty.Register("SelectedDateFormat", typeof(NDDatePickerFormat), typeof(NDDatePicker), new PropertyMetadata(NDDatePickerFormat.Short, NDDatePicker.OnSelectedDateFormatChanged));
            // The default is the invariant culture's short pattern (MM/dd/yyyy), the same value
            // SetDateFormat writes for Short, so the initial Short setting and this default
            // already agree.
            NDDatePicker.CustomFormatProperty = DependencyProperty.Register("CustomFormat", typeof(string), typeof(NDDatePicker), new PropertyMetadata(CultureInfo.InvariantCulture.DateTimeFormat.ShortDatePattern, NDDatePicker.OnCustomFormatChanged));
            NDDatePicker.RenderTypeProperty = DependencyProperty.Register("RenderType", typeof(ClientRenderType), typeof(NDDatePicker), new PropertyMetadata(ClientRenderType.Custom));
            // Registered on NDDatePicker under the same name as DatePicker.Text, so this property
            // hides the base one; SetDateText writes the formatted string here and not into the
            // base Text.
            NDDatePicker.TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(NDDatePicker), new PropertyMetadata(string.Empty));
            NDDatePicker.IsNullAllowedProperty = DependencyProperty.Register("IsNullAllowed", typeof(bool), typeof(NDDatePicker), new PropertyMetadata(false));
            NDDatePicker.SourceNullValueProperty = DependencyProperty.Register("SourceNullValue", typeof(DateTime?), typeof(NDDatePicker), new PropertyMetadata((PropertyChangedCallback)null));
            NDDatePicker.InvalidDateFormatMessageProperty = DependencyProperty.Register("InvalidDateFormatMessage", typeof(string), typeof(NDDatePicker), new PropertyMetadata(DEFAULT_INVALID_FORMAT_MSG));

            NDDatePicker.WatermarkFormatProperty = DependencyProperty.Register("WatermarkFormat", typeof(string), typeof(NDDatePicker), new PropertyMetadata(null, OnWatermarkChanged));
            NDDatePicker.WatermarkForegroundProperty = DependencyProperty.Register("WatermarkForeground", typeof(System.Windows.Media.Brush), typeof(NDDatePicker), new PropertyMetadata(new System.Windows.Media.BrushConverter().ConvertFrom("#FF9370DB"), OnWatermarkChanged));

            // Override DatePicker control formatting data that are not bindable:
            var firstDayOfWeek = CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
            // Read once during type initialization, so every instance uses the first day of the
            // week of the culture current at that moment.
            DatePicker.FirstDayOfWeekProperty.OverrideMetadata(typeof(NDDatePicker), new FrameworkPropertyMetadata(firstDayOfWeek));
        }

        public static readonly DependencyProperty IsNullAllowedProperty;
        public static readonly DependencyProperty SourceNullValueProperty;
        public static readonly DependencyProperty InvalidDateFormatMessageProperty;
        public static readonly DependencyProperty WatermarkFormatProperty;
        public static readonly DependencyProperty WatermarkForegroundProperty;

        public static readonly DependencyProperty SelectedDateFormatProperty;
        public static readonly DependencyProperty CustomFormatProperty;
        public static readonly DependencyProperty RenderTypeProperty;
        public static readonly DependencyProperty TextProperty;

        /// <summary>
        /// The base template's text box, fetched in OnApplyTemplate; it is null until a template is
        /// applied, and every member that touches it checks for that first.
        /// </summary>
        private DatePickerTextBox _textBox;
        private string _customFormat;

        /// <summary>
        /// Before a template is applied PropagateWatermark does nothing, and OnApplyTemplate later
        /// pushes the current values.
        /// </summary>
        private static void OnWatermarkChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var dp = d as NDDatePicker;
            dp.PropagateWatermark();
        }

        [System.ComponentModel.Category("Behavior")]
        public string InvalidDateFormatMessage
        {
            get { return (string)GetValue(NDDatePicker.InvalidDateFormatMessageProperty); }
            set { SetValue(NDDatePicker.InvalidDateFormatMessageProperty, value); }
        }
        [System.ComponentModel.Category("Behavior")]
        public bool IsNullAllowed
        {
            get { return (bool)GetValue(NDDatePicker.IsNullAllowedProperty); }
            set { SetValue(NDDatePicker.IsNullAllowedProperty, value); }
        }
        [System.ComponentModel.Category("Behavior")]
        public DateTime? SourceNullValue
        {
            get { return (DateTime?)GetValue(NDDatePicker.SourceNullValueProperty); }
            set { SetValue(NDDatePicker.SourceNullValueProperty, value); }
        }
        [System.ComponentModel.Category("Appearance")]
        public string WatermarkFormat
        {
            get { return (string)GetValue(NDDatePicker.WatermarkFormatProperty); }
            set { SetValue(NDDatePicker.WatermarkFormatProperty, value); }
        }
        [System.ComponentModel.Category("Appearance")]
        public System.Windows.Media.Brush WatermarkForeground
        {
            get { return (System.Windows.Media.Brush)GetValue(NDDatePicker.WatermarkForegroundProperty); }
            set { SetValue(NDDatePicker.WatermarkForegroundProperty, value); }
        }

        public NDDatePicker()
        {
            _customFormat = CultureInfo.InvariantCulture.DateTimeFormat.ShortDatePattern;
            this.Loaded += NDDatePicker_Loaded;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // DatePicker keeps its text box in a private field; reading it reuses the instance the
            // base class already wired up, and the template part named TextBox is looked up only
            // when that field is empty.
            FieldInfo modFiTextBox = typeof(DatePicker).GetField("_textBox", BindingFlags.NonPublic | BindingFlags.Instance);
            if (modFiTextBox != null)
                _textBox = modFiTextBox.GetValue(this) as DatePickerTextBox;
            // Fallback:
            if (_textBox == null)
            {
                _textBox = this.Template.FindName("TextBox", this) as DatePickerTextBox;
                modFiTextBox.SetValue(this, _textBox);
            }
            // Watermark and text changes made before the template existed had no text box to
            // reach, so both are replayed here.
            if (_textBox != null)
            {
                PropagateWatermark();
                SetDateText();
            }
        }

        /// <summary>
        /// Returns what the inner text box shows, which can differ from Text after the user types;
        /// returns null before a template is applied.
        /// </summary>
        public string GetText()
        {
            if (_textBox == null)
                return null;
            return _textBox.Text;
        }
        protected void PropagateWatermark()
        {
            if (_textBox != null)
            {
                // The Watermark property of DatePickerTextBox is not public, so it is set by
                // reflection; if it is not found, the watermark stays as the template made it.
                PropertyInfo modPiWatermark = typeof(DatePickerTextBox).GetProperty("Watermark", BindingFlags.NonPublic | BindingFlags.Instance);
                if (modPiWatermark != null)
                {
                    // A new TextBlock is built on every call, so each change replaces the whole
                    // watermark; a null WatermarkFormat gives an empty watermark.
                    TextBlock tbWatermark = new TextBlock()
                    {
                        Text = WatermarkFormat,
                        Foreground = WatermarkForeground
                    };
                    modPiWatermark.SetValue(_textBox, tbWatermark, null);
                }
            }
        }

        [System.ComponentModel.Category("Behavior")]
        public NDDatePickerFormat SelectedDateFormat
        {
            get { return (NDDatePickerFormat)GetValue(NDDatePicker.SelectedDateFormatProperty); }
            set { SetValue(NDDatePicker.SelectedDateFormatProperty, value); }
        }
        private static void OnSelectedDateFormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NDDatePicker dp = (NDDatePicker)d;
            dp.SetDateFormat((NDDatePickerFormat)e.NewValue);
        }
        [System.ComponentModel.Category("Behavior")]
        public string CustomFormat
        {
            get { return (string)GetValue(NDDatePicker.CustomFormatProperty); }
            set { SetValue(NDDatePicker.CustomFormatProperty, value); }
        }
        private static void OnCustomFormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NDDatePicker dp = d as NDDatePicker;
            dp.SetDateFormat(dp.SelectedDateFormat);
        }
        [System.ComponentModel.Category("Behavior")]
        public ClientRenderType RenderType
        {
            get { return (ClientRenderType)GetValue(NDDatePicker.RenderTypeProperty); }
            set { SetValue(NDDatePicker.RenderTypeProperty, value); }
        }
        public string Text
        {
            get { return (string)GetValue(NDDatePicker.TextProperty); }
            set { SetValue(NDDatePicker.TextProperty, value); }
        }

        public FrameworkElement CreateSerializedObject()
        {
            return this;
        }
        public void ConfigureForSave(FrameworkElement serializedObject)
        {
        }
        public void ConfigureFromLoad(FrameworkElement obj)
        {
        }

        /// <summary>
        /// Gives the pattern in effect: CustomFormat for Custom, otherwise the invariant long or
        /// short pattern, so Short yields MM/dd/yyyy whatever the current culture is; any other
        /// enum value gives null.
        /// </summary>
        public string GetDateFormatText()
        {
            switch (SelectedDateFormat)
            {
                case NDDatePickerFormat.Custom:
                    return CustomFormat;
                case NDDatePickerFormat.Long:
                    return CultureInfo.InvariantCulture.DateTimeFormat.LongDatePattern;
                case NDDatePickerFormat.Short:
                    return CultureInfo.InvariantCulture.DateTimeFormat.ShortDatePattern;
            }
            return null;
        }

        /// <summary>
        /// The base picker only knows Short and Long, so Custom runs it in Short mode while
        /// SetDateText does the real formatting. For Long and Short, CustomFormat is overwritten
        /// with the matching invariant pattern. That write re-enters once through
        /// OnCustomFormatChanged, and the second pass writes the same value, so no further callback
        /// fires. A CustomFormat value therefore lasts only while SelectedDateFormat is Custom:
        /// setting yyyy-MM under Short is at once replaced by MM/dd/yyyy.
        /// </summary>
        private void SetDateFormat(NDDatePickerFormat format)
        {
            switch (format)
            {
                case NDDatePickerFormat.Custom:
                    base.SelectedDateFormat = DatePickerFormat.Short;
                    break;
                case NDDatePickerFormat.Long:
                    base.SelectedDateFormat = DatePickerFormat.Long;
                    CustomFormat = GetDateFormatText();
                    break;
                case NDDatePickerFormat.Short:
                    base.SelectedDateFormat = DatePickerFormat.Short;
                    CustomFormat = GetDateFormatText();
                    break;
            }
            SetDateText();
        }

        /// <summary>
        /// Clearing the date brings the watermark back and skips formatting; any other selection is
        /// formatted with the current pattern.
        /// </summary>
        protected override void OnSelectedDateChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectedDateChanged(e);
            if (SelectedDate == null)
            {
                SetDateText();
                PropagateWatermark();
                return;
            }
            SetDateText();
        }

        protected override bool ShouldSerializeProperty(DependencyProperty dp)
        {
            // DisplayDate is left out when the control is saved.
            if (dp.Name == "DisplayDate")
                return false;
            return base.ShouldSerializeProperty(dp);
        }

        private void SetDateText()
        {
            string text = null;
            if (SelectedDate.HasValue)
            {
                // Slightly tweak date pattern
                string formatText = GetDateFormatText().Replace(".", "\\.").Replace("/", "\\/").Replace(":", "\\:");
                // The escapes make '.', '/' and ':' literal; without them, '/' and ':' would
                // become the current culture's date and time separators. For example MM/dd/yyyy
                // becomes MM\/dd\/yyyy, so the slashes stay even under a culture whose separator
                // is a dot. Month and day names from the long pattern still follow the current
                // culture.
                text = SelectedDate.Value.ToString(formatText);
            }
            Text = text;
            if (_textBox != null)
                _textBox.Text = text;
        }

        /// <summary>
        /// Reformats once the control is in the tree, which covers a SelectedDate assigned before
        /// any template or format callback could render it.
        /// </summary>
        private void NDDatePicker_Loaded(object sender, RoutedEventArgs e)
        {
            SetDateText();
        }

        public void Undo(object actionKey, object[] undoData)
        {
        }

        public void Redo(object actionKey, object[] redoData)
        {
        }

        public void InitDesign(IDesignFormContainer formContainer)
        {
        }
        #endregion
    }
}
