/*
 * Pulls a cell value out of a Row for a binding, using the converter parameter as the column name.
 * On the way back it pairs the edited value with that name in a PropertyValueChange. The special
 * column "Line#Id" turns a zero-based Id into a one-based label. The optional inner converter is
 * applied only to values that are neither a Row nor a PropertyValueChange, and on every
 * ConvertBack.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace Calrerix.Forms.Silverlight.Controls
{
    public class RowIndexConverter : IValueConverter
    {
        IValueConverter _valueConverter;
        /// <summary>
        /// Write-only; while it is null, values pass through unchanged.
        /// </summary>
        public IValueConverter ValueConverter { set { _valueConverter = value; } }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Row row = value as Row;
            string colName = parameter as string;

            object rowValue = null;
            if (row != null)
            {
                // e.g. an Id of 0 or "0" yields "1. ", while an Id that is neither an int nor a
                // numeric string is returned as is.
                if (colName == "Line#Id")
                {
                    rowValue = row["Id"];
                    if (rowValue is int)
                    {
                        rowValue = string.Format("{0}. ", ((int)rowValue) + 1);
                    }
                    else
                    {
                        int resInt;
                        if (rowValue is string && int.TryParse((string)rowValue, out resInt))
                        {
                            rowValue = string.Format("{0}. ", resInt + 1);
                        }
                    }
                }
                else
                {
                    rowValue = row[colName];
                }
                
            }
            else if (value is PropertyValueChange)
            {
                // A PropertyValueChange coming back through the binding is unwrapped to its value.
                rowValue = ((PropertyValueChange)value).Value;
            }
            else
            {
                rowValue = value;
                if (_valueConverter != null)
                {
                    rowValue = _valueConverter.Convert(rowValue, targetType, parameter, culture);
                }
            }

            return rowValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object returnValue = value;

            if (_valueConverter != null)
            {
                returnValue = _valueConverter.ConvertBack(returnValue, targetType, parameter, culture);
            }

            // The converter parameter becomes the name; a parameter that isn't a string gives a
            // null name.
            return new PropertyValueChange(parameter as string, returnValue);
        }
    }
}
