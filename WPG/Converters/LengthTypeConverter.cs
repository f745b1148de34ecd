/*
 * Formats and parses one length of a property editor (used item by item by ThicknessTypeConverter).
 * A length is a number, optionally followed by a unit: px (device-independent pixels, the default),
 * in (96 px), cm (96/2.54 px) or pt (96/72 px); "Auto" stands for NaN. Text is read and written
 * with the invariant culture.
 */
using System;
using System.Globalization;
using Calrerix.Studio.Properties;

namespace WPG.Converters
{
    public static class LengthTypeConverter
    {
        private const string Auto = "Auto";

        private static readonly string[] _units = { "px", "in", "cm", "pt" };
        private static readonly double[] _pixelsPerUnit = { 1.0, 96.0, 96.0 / 2.54, 96.0 / 72.0 };

        /// <summary>
        /// Writes a length in pixels, without a unit; NaN gives "Auto".
        /// </summary>
        public static string ToString(double value)
        {
            if (double.IsNaN(value))
                return Auto;
            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads a length and returns it in pixels; "Auto" (any letter case) gives NaN.
        /// </summary>
        /// <exception cref="FormatException">The text is not a number with an optional unit.</exception>
        public static double FromString(string value)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            string text = value.Trim().ToLowerInvariant();
            if (text == Auto.ToLowerInvariant())
                return double.NaN;

            double factor = 1.0;
            for (int i = 0; i < _units.Length; i++)
            {
                if (text.EndsWith(_units[i], StringComparison.Ordinal))
                {
                    factor = _pixelsPerUnit[i];
                    text = text.Substring(0, text.Length - _units[i].Length).TrimEnd();
                    break;
                }
            }

            double number;
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                throw new FormatException(string.Format(Resources.ErrLengthConvert, value));

            return number * factor;
        }
    }
}
