using System;
using System.Text;

namespace Calrerix.Studio.Core
{
    public class StrHelper
    {
        #region Methods

        /// <summary>
        /// Объединяет одномерный массив символов в строку, вставляя заданный разделитель между каждым элементом.
        /// </summary>
        public static string Join(string separator, char[] chars)
        {
            if (chars == null)
            {
                return string.Empty;
            }

            if (string.IsNullOrEmpty(separator))
            {
                return new string(chars);
            }

            var str = new StringBuilder();

            foreach (var ch in chars)
            {
                if (!char.IsControl(ch))
                {
                    if (str.Length > 0)
                    {
                        str.Append(separator);
                    }
                    str.Append(ch);
                }
            }

            return str.ToString();
        }

        /// <summary>
        /// Объединяет все элементы массива в строку, вставляя заданный разделитель между каждым элементом. 
        /// Параметры count и index задают, сколько элементов массива объединить и с какого элемента начать объединение, соответственно.
        /// </summary>
        /// <param name="separator">Parameter value.</param>
        /// <param name="value">Parameter value.</param>
        /// <param name="count">Parameter value.</param>
        ///<param name="quotes">Parameter value.</param>
        public static string Join(string separator, string[] value, int count, string quotes)
        {
            if (value == null)
            {
                return string.Empty;
            }

            if (separator == null)
            {
                separator = string.Empty;
            }

            int startIndex = 0;
            var total = count;
            if (total < 0)
            {
                startIndex = value.Length + total;
                total = -total;
            }

            if (string.IsNullOrEmpty(quotes))
            {
                return string.Join(separator, value, startIndex, total);
            }

            var str = new StringBuilder();
            for (var i = startIndex; i < startIndex + total; i++)
            {
                if (str.Length > 0)
                {
                    str.Append(separator);
                }
                str.AppendFormat("{0}{1}{0}", quotes, value[i]);
            }
            return str.ToString();
        }

        /// <summary>
        /// Builds the error message.
        /// </summary>
        /// <param name="ex">The ex.</param>
        /// <returns></returns>
        public static string BuildErrorMessage(Exception ex)
        {
            var str = new StringBuilder();
            for (; ex != null; ex = ex.InnerException)
            {
                if (str.Length > 0)
                {
                    str.AppendLine();
                }
                str.Append(ex.Message);
            }
            return str.ToString();
        }

        /// <summary>
        /// Splits strings into two strings by delimiter, placing delimiter in the second string.
        /// </summary>
        /// <param name="text"></param>
        ///<param name="delimiter"></param>
        /// <returns>First and second result strings.</returns>
        public static string[] SplitLeft(string text, char delimiter)
        {
            text = text.Trim(delimiter);
            var i = text.IndexOf(delimiter);
            if (i > 0)
            {
                return new[] { text.Substring(0, i), text.Substring(i) };
            }
            return new[] { text };
        }

        /// <summary>
        /// Преобразовывает <see cref="double"/> в <see cref="string"/> для отображения в GUI с учетом специфики, когда значение может быть <see cref="double.NaN"/>.
        /// </summary>
        /// <param name="d">Значение <see cref="double"/>.</param>
        /// <returns>Текстовое представление.</returns>
        public static string DoubleToString(double d)
        {
            return double.IsNaN(d) ? "Auto" : d.ToString();
        }

        public static string DoubleToString(double d, double alternative)
        {
            return double.IsNaN(d) ? $"Auto ({alternative})" : d.ToString();
        }

        /// <summary>
        /// Trims the end of the string.
        /// </summary>
        /// <param name="s"></param>
        /// <param name="trimText"></param>
        /// <returns></returns>
        public static string TrimEndText(string s, string trimText)
        {
            if (s != null && trimText != null)
            {
                if (s.EndsWith(trimText))
                    return s.Substring(0, s.Length - trimText.Length);
            }
            return s;
        }

        /// <summary>
        /// Gets integer from string value using two different approaches.
        /// </summary>
        /// <param name="name">Value to parse.</param>
        /// <returns>Integer value.</returns>
        /// <example><code>GetEndIndex("AnimationSource2") -> 2</code></example>
        /// <example><code>GetEndIndex("ChannelNumber 10") -> 10</code></example>
        public static int GetEndIndex(string name)
        {
            if (!string.IsNullOrEmpty(name))
            {
                int i = name.Length;
                char c;
                do
                {
                    if (i <= 0)
                    {
                        i = -1;
                        break;
                    }
                    c = name[i - 1];
                    --i;
                } 
                while (IsAsciiDigit(c));

                name = name.Substring(i + 1);
                if (int.TryParse(name, out i))
                    return i;
            }
            return 0;
        }

        private static bool IsAsciiDigit(char c)
        {
            return c >= '0' && c <= '9';
        }

        #endregion
    }
}
