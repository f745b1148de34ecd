/*
 * Converts colours between RGB and HSV (hue 0..360 degrees, saturation and value 0..1), as the
 * colour picker of the designer shows them: a hue bar and a saturation/value field.
 */
using System;
using System.Windows.Media;

namespace Calrerix.Studio.Core.Media
{
    /// <summary>
    /// A colour given by hue, saturation and value.
    /// </summary>
    public struct HsvColor
    {
        /// <summary>
        /// Gets the hue in degrees, 0..360.
        /// </summary>
        public double Hue { get; }

        /// <summary>
        /// Gets the saturation, 0..1.
        /// </summary>
        public double Saturation { get; }

        /// <summary>
        /// Gets the value (brightness), 0..1.
        /// </summary>
        public double Value { get; }

        public HsvColor(double hue, double saturation, double value)
        {
            Hue = hue;
            Saturation = saturation;
            Value = value;
        }
    }

    /// <summary>
    /// RGB / HSV colour conversions.
    /// </summary>
    public static class ColorConvert
    {
        /// <summary>
        /// Gives the opaque RGB colour of a hue, saturation and value.
        /// </summary>
        /// <param name="hue">Hue in degrees, 0..360 (360 is the same as 0).</param>
        /// <param name="saturation">Saturation, 0..1.</param>
        /// <param name="value">Value, 0..1.</param>
        public static Color ToRgb(double hue, double saturation, double value)
        {
            double chroma = value * saturation;
            double sector = (hue % 360d) / 60d;
            double x = chroma * (1d - Math.Abs(sector % 2d - 1d));
            double r = 0, g = 0, b = 0;

            switch ((int)sector)
            {
                case 0: r = chroma; g = x; break;
                case 1: r = x; g = chroma; break;
                case 2: g = chroma; b = x; break;
                case 3: g = x; b = chroma; break;
                case 4: r = x; b = chroma; break;
                default: r = chroma; b = x; break;
            }

            double m = value - chroma;
            return Color.FromRgb(ToByte(r + m), ToByte(g + m), ToByte(b + m));
        }

        /// <summary>
        /// Gives the hue, saturation and value of a colour (its alpha is not part of them).
        /// </summary>
        public static HsvColor ToHsv(Color color)
        {
            double r = color.R / 255d, g = color.G / 255d, b = color.B / 255d;
            double max = Math.Max(r, Math.Max(g, b));
            double min = Math.Min(r, Math.Min(g, b));
            double delta = max - min;

            double hue = 0;
            if (delta > 0)
            {
                if (max == r)
                    hue = 60d * (((g - b) / delta) % 6d);
                else if (max == g)
                    hue = 60d * ((b - r) / delta + 2d);
                else
                    hue = 60d * ((r - g) / delta + 4d);
                if (hue < 0)
                    hue += 360d;
            }

            return new HsvColor(hue, max > 0 ? delta / max : 0, max);
        }

        private static byte ToByte(double channel)
        {
            return (byte)Math.Round(Math.Max(0d, Math.Min(1d, channel)) * 255d);
        }
    }
}
