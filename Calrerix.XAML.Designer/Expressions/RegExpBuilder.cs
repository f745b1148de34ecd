using System.Text;

namespace Calrerix.XAML.Designer.Expressions
{
    /// <summary>
    /// Provides helpful methods for composing regular expressions for data validation.
    /// </summary>
    public class RegExpBuilder
    {
        /// <summary>
        /// Returns a string containing a regular expression for a text with the given character and length constraints.
        /// </summary>
        public static string BuildText(
            bool notBlank, int? minLen, int? maxLen, bool maxUnlim,
            bool canLowr, bool canUppr, bool canDigs, bool canWspc, bool canOthr)
        {
            // Start expression
            StringBuilder sb = new StringBuilder("^");

            // Set letters constraint
            string lpat = canLowr && canUppr ? @"\p{L}" : canLowr ? @"\p{Ll}" : canUppr ? @"\p{Lu}" : "";
            if (canLowr && canUppr && canDigs && canWspc && canOthr) // - Any characters
                sb.Append('.');
            else if (canOthr) // - Specific characters
            {
                StringBuilder nsb = new StringBuilder();
                if (!canLowr && !canUppr)
                    nsb.Append(@"\p{L}");
                else if (!canLowr)
                    nsb.Append(@"\p{Ll}");
                else if (!canUppr)
                    nsb.Append(@"\p{Lu}");
                if (!canDigs)
                    nsb.Append(@"\p{Nd}");
                if (!canWspc)
                    nsb.Append(@"\p{Zs}");
                if (nsb.Length > 0)
                {
                    sb.Append("[^");
                    sb.Append(nsb);
                    sb.Append(']');
                }
            }
            else if (!canOthr) // - Any needed characters
            {
                StringBuilder oc = new StringBuilder();
                if (canLowr | canUppr)
                    oc.Append(lpat);
                if (canDigs)
                    oc.Append(@"\p{Nd}");
                if (canWspc)
                    oc.Append(@"\p{Zs}");
                if (oc.Length > 0)
                {
                    sb.Append('[');
                    sb.Append(oc);
                    sb.Append(']');
                }
            }

            // Set length constraint
            if (sb.Length > 1)
                sb.Append(BuildQuantifier(notBlank, minLen, maxLen, maxUnlim));

            // End expression
            sb.Append('$');

            // Return resulting string
            return sb.ToString();
        }

        /// <summary>
        /// Returns a string containing a regular expression for a number in string format.
        /// </summary>
        public static string BuildNumber(
            bool notBlank, bool? value, int? minDigs, int? maxDigs, bool digsUnlim,
            int? minDecs, int? maxDecs, bool decsUnlim, string decDelim)
        {
            // Start expression
            StringBuilder sb = new StringBuilder("^");
            decDelim = System.Text.RegularExpressions.Regex.Escape(decDelim);
            if (decDelim.Length > 1)
                decDelim = string.Format("({0})", decDelim);

            // Optionally use signs
            if (value == true)
                sb.Append(@"\+?"); // - Only positive
            else if (value == false)
                sb.Append(@"-"); // - Only negative
            else
                sb.Append(@"[\+-]?"); // - Any values

            // Set integer part length constraint
            sb.Append(@"\p{Nd}");
            sb.Append(BuildQuantifier(notBlank, minDigs, maxDigs, digsUnlim));

            // Set fractional part length constraint
            if (minDecs == null)
                minDecs = 0;
            if (maxDecs == null)
                maxDecs = minDecs;
            if (minDecs > 0 || maxDecs > 0 || decsUnlim)
            {
                // - Optional if zero-value
                bool opt = minDecs == 0 && (maxDecs > 0 || decsUnlim);
                if (opt)
                    sb.Append('(');
                sb.Append(decDelim);
                sb.Append(@"\p{Nd}");
                sb.Append(BuildQuantifier(false, minDecs, maxDecs, decsUnlim));
                if (opt)
                    sb.Append(")?");
            }

            // End expression
            sb.Append('$');

            // Return resulting string
            return sb.ToString();
        }

        /// <summary>
        /// Returns a string containing a number quantifier based on provided parameters.
        /// </summary>
        public static string BuildQuantifier(bool notBlank, int? minLen, int? maxLen, bool maxUnlim)
        {
            if (minLen == null)
                minLen = notBlank ? 1 : 0;
            if (notBlank && (minLen == null || minLen == 0))
                minLen = 1;
            if (maxLen == null)
                maxLen = minLen;
            if (maxUnlim)
            {
                switch (minLen)
                {
                    case 0: return "*";
                    case 1: return "+";
                    default: return string.Format("{{{0},}}", minLen);
                }
            }
            else
            {
                if (minLen == maxLen)
                {
                    if (minLen != 1)
                        return string.Format("{{{0}}}", minLen);
                }
                else
                    return string.Format("{{{0},{1}}}", minLen, maxLen);
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns a string containing a blank string based on <paramref name="notBlank"/>.
        /// </summary>
        public static string BuildBlank(bool notBlank)
        {
            return notBlank ? "^.+$" : "^.*$";
        }
    }
}
