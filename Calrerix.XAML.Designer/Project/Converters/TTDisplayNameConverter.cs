/*
 * Binding converter that shows a name in double quotes, or a dash when it is null or empty;
 * converting back is not supported.
 */
using System;
using System.Windows.Data;

namespace Calrerix.XAML.Designer.Project.Converters
{
    public class TTDisplayNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // For example, Form1 becomes "Form1" with the quotes included.
            if (!string.IsNullOrEmpty((string)value))
                return string.Format("\"{0}\"", value);
            else
                return "-";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
