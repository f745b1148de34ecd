/*
 * Converts property-editor values between display text and WPF types for data binding.
 * ThicknessTypeConverter writes a Thickness as the shortest comma list of one, two or four lengths
 * and parses such lists back. LengthTypeConverter formats and parses each single length.
 * DoubleTypeConverter shows NaN as "Auto" and reads "auto" back as NaN. EnumToItemsConverter turns
 * an enum Type into the array of its values.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Data;
using Calrerix.Studio.Properties;

namespace WPG.Converters
{

    /// <summary>
    /// ThicknessTypeConverter converts instances of Thickness type to and from String type.
    /// 
    /// Acceptable patterns for Thickness from String are
    ///     "4"
    ///     "4,4"
    ///     "4,4,4,4"
    /// where "4" is any number used as left, top, right, and bottom, respectively.  Each number
    /// may be followed by any one of the acceptable unit types.
    /// 
    /// Acceptable patterns for Thickness ToString conversion are
    ///     "4"      64-bits are same
    ///     "4,4"    Left/Right=32bit, Top/Bottom=32bit; else
    ///     "4,4,4,4"
    /// where "4" is any number
    /// 
    /// Acceptable patterns for Thickness ToString conversion are
    ///     "4px"        All equal, without px being optional
    ///     "0.5mm,4px"  Horizontal/Vertical
    ///     "4px,4mm,7pt,7in"
    /// where the number is any unit type.
    /// 
    /// </summary>
    public class ThicknessTypeConverter : IValueConverter
    {
        /// <summary>
        /// Convert Thickness to String.
        /// 
        /// If 64 bits: one number is output, else
        /// If left/right 32 bits and top/bottom 32 bit: two numbers, else
        /// all numbers output.
        /// </summary>
        /// <param name="value">Object to convert; must be non-null</param>
        /// <param name="targetType">Type to convert to; must be null or String type</param>
        /// <param name="parameter">Unused</param>
        /// <param name="culture">Unused</param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value returns null before targetType is checked, so a null value never throws
            // even when the target type is null too.
            if (value == null)
                return null;
            if (targetType == null)
                throw new ArgumentNullException("targetType");

            // Only Thickness-to-string is handled; every other pairing of value and target type
            // falls through to the ArgumentException below.
            if (value is Thickness && targetType == typeof(string))
            {
                Thickness th = (Thickness)value;

                // See what the targetType is and perform the conversion.
                if (targetType == typeof(string))
                    return ToString(th);
            }
            // Any other 'value' or 'targetType' is an error.
            throw new ArgumentException(string.Format(Resources.ErrConvertType, value.GetType().FullName, targetType.FullName));
        }

        /// <summary>
        /// Convert String or Double to Thickness.
        /// </summary>
        /// <param name="value">Object value to convert</param>
        /// <param name="targetType">Type to convert to (not used)</param>
        /// <param name="parameter">Converter parameter (not used)</param>
        /// <param name="culture">Culture (not used)</param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // String input goes through FromString with the invariant culture, whatever culture
            // the binding passes. A double becomes a Thickness with all four sides equal.
            if (value is string)
                return FromString((string)value, CultureInfo.InvariantCulture);

            if (value is double)
                return new Thickness((double)value);

            // Any other value must be convertible to double with the invariant culture, or
            // System.Convert throws.
            return new Thickness(System.Convert.ToDouble(value, CultureInfo.InvariantCulture));
        }

        #region Helpers

        // ToString
        internal static string ToString(Thickness th)
        {
            char separator = ',';

            // we expect same separator to be used in FromString below in split.  

            StringBuilder sb = new StringBuilder(64);

            sb.Append(LengthTypeConverter.ToString(th.Left));

            // Only Left is written when all four sides match; for example Thickness(4) gives one
            // item.
            if (th.Left != th.Top || th.Left != th.Right || th.Left != th.Bottom)
            {
                sb.Append(separator);
                sb.Append(LengthTypeConverter.ToString(th.Top));

                // When Left equals Right and Top equals Bottom, output stops after two items:
                // Thickness(1,2,1,2) gives the Left and Top items only. Otherwise Right and Bottom
                // follow, in Left, Top, Right, Bottom order.
                if (th.Left != th.Right || th.Top != th.Bottom)
                {
                    sb.Append(separator);
                    sb.Append(LengthTypeConverter.ToString(th.Right));

                    sb.Append(separator);
                    sb.Append(LengthTypeConverter.ToString(th.Bottom));
                }
            }

            return sb.ToString();
        }


        // ConvertFrom and ConvertTo raise issues with non-invariant cultures

        // FromString
        internal static Thickness FromString(string value, CultureInfo cultureInfo)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            // Commas and spaces are both separators, and the empty items that adjacent separators
            // leave are dropped. So "4, 4" splits into two items.
            string[] strarr = value.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            double[] doublearr = new double[strarr.Length];

            if (strarr.Length != 1 && strarr.Length != 2 && strarr.Length != 4)
                throw new FormatException(string.Format(Resources.ErrThicknessConvert, value));

            for (int i = 0; i < strarr.Length; i++)
            {
                // Each item, including any unit suffix, is converted by
                // LengthTypeConverter.FromString.
                doublearr[i] = LengthTypeConverter.FromString(strarr[i]);
            }

            switch (strarr.Length)
            {
                case 1:
                    return new Thickness(doublearr[0]);

                // Two items mean horizontal, then vertical: the first fills Left and Right, the
                // second Top and Bottom. This matches the two-item form that ToString writes.
                case 2:
                    return new Thickness(doublearr[0], doublearr[1], doublearr[0], doublearr[1]);

                case 4:
                    return new Thickness(doublearr[0], doublearr[1], doublearr[2], doublearr[3]);

                // The length check above already limits the count to 1, 2 or 4, but the switch
                // still needs a result on every path.
                default:
                    throw new FormatException(string.Format(Resources.ErrThicknessConvert, value));
            }
        }

        #endregion Helpers
    }

    public class DoubleTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                // Equals is used rather than == because NaN == NaN is false, while double.Equals
                // treats NaN as equal to itself. The cast throws if value is not a double.
                if (!((double)value).Equals(double.NaN))
                    return ((double)value).ToString(CultureInfo.InvariantCulture);

                return "Auto";
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null becomes 0. The text "auto", in any letter case, becomes NaN, which Convert
            // shows as Auto.
            if (value == null)
                return 0d;

            if (value is string)
            {
                if (((string)value).ToLowerInvariant() == "auto")
                    return double.NaN;

                // double.Parse throws FormatException on text that is not a number; a non-string
                // value falls through to null.
                return double.Parse((string)value, CultureInfo.InvariantCulture);
            }

            return null;
        }

    }

    public class EnumToItemsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // value must be a Type describing an enum, and Enum.GetValues returns an array of its
            // members for use as an items source. The converter only works one way, so ConvertBack
            // throws.
            return Enum.GetValues((Type)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
