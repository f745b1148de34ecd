/*
 * Binding converter that shows a positive integer version as its number text, and anything else
 * (null, zero, negative or non-integer) as the draft message resource; ConvertToString gives the
 * same mapping outside bindings.
 */
using System;
using System.Windows.Data;

namespace Calrerix.XAML.Designer.Project.Converters
{
    public class TTVersionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null && value is int && (int)value > 0)
                return value.ToString();
            else
                return Properties.Resources.MsgDraft;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public static string ConvertToString(int? version)
        {
            TTVersionConverter instance = new TTVersionConverter();
            // A null int? boxes to null, so it gets the draft message.
            return (string)instance.Convert(version, typeof(string), null, null);
        }
    }
}
