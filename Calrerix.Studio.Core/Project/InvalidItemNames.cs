/*
 * Checks project item names against a list of reserved names and a caller-supplied set of
 * forbidden characters. It also builds the user message that lists both, and replaces forbidden
 * characters in an item's Text.
 */
using System;
using System.Text;

namespace Calrerix.Studio.Core.Project
{
    /// <summary>
    /// Class to operate with item names
    /// </summary>
    public static class InvalidItemNames
    {
        public static string[] InvalidNames = new string[] {
            "CON", "AUX", "PRN", "COM1", "LPT2", ".", ".." };

        /// <summary>
        /// msgFormat may use placeholders {0} to {2}: the invalid characters joined by spaces, then
        /// two lists StrHelper.Join builds from InvalidNames, the second joined with the StrOr
        /// resource.
        /// </summary>
        public static string BuildMessage(string msgFormat, char[] invalidChars)
        {
            return string.Format(msgFormat, StrHelper.Join(" ", invalidChars),
                StrHelper.Join(", ",
                InvalidNames, InvalidNames.Length - 2, "'"),
                StrHelper.Join(Properties.Resources.StrOr, InvalidNames, -2, "\""));
        }

        public static bool Contains(string itemName)
        {
            foreach(string invnam in InvalidNames)
            {
                // The comparison is case-insensitive and covers the whole name: con matches CON,
                // but con.txt does not.
                if (string.Compare(invnam, itemName, true) == 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// itemName must not be null. A name passes only if it contains none of invalidChars and is
        /// not reserved.
        /// </summary>
        public static bool Validate(string itemName, char[] invalidChars)
        {
            return itemName.IndexOfAny(invalidChars) == -1 && 
                !Contains(itemName);
        }

        public static void Replace(ProjectItemBase item, char[] invalidChars, string replace)
        {
            StringBuilder sb = new StringBuilder(item.Text);
            foreach (char ch in invalidChars)
            {
                sb.Replace(new string(ch, 1), replace);
            }

            // do not set item's Name yet
            item.Text = sb.ToString();
        }
    }
}
