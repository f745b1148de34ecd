/*
 * The extra HTML attributes of an element (Html5.Attributes), written as in an HTML start tag:
 * name="value", name='value', name=value or a bare name, separated by whitespace. Names start with a
 * letter, '_' or ':' and go on with letters, digits, '-', '_', ':' or '.'; a name may appear once
 * (ignoring case). Parsing reports the first fault as an AttributesParseError: InvalidName (empty name
 * or a bad first character), InvalidNameChar (a bad character later in the name), Value ('=' without a
 * value, an unclosed quote, or a quote, '<', '>', '=' or '`' in an unquoted value), Whitespace (no
 * whitespace after a quoted value) and Duplicates. ToString writes the attributes back in their order,
 * values in double quotes (single quotes for a value that holds a double quote).
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace Calrerix.Forms.Silverlight.Controls.PropertyClasses
{
    [TypeConverter(typeof(HtmlAttributesConverter))]
    public class HtmlAttributes
    {
        private readonly List<KeyValuePair<string, string>> _attributes = new List<KeyValuePair<string, string>>();

        private HtmlAttributes()
        {
        }

        /// <summary>
        /// Number of attributes.
        /// </summary>
        public int Count
        {
            get { return _attributes.Count; }
        }

        /// <summary>
        /// True if the text is a valid attribute list ("" is: no attributes).
        /// </summary>
        public static bool TryParse(string text)
        {
            HtmlAttributes attributes;
            return Parse(text, out attributes) == AttributesParseError.OK;
        }

        /// <summary>
        /// Parses an attribute list; throws a FormatException naming the fault if it is not valid.
        /// </summary>
        public static implicit operator HtmlAttributes(string text)
        {
            if (text == null)
                return null;

            HtmlAttributes attributes;
            AttributesParseError error = Parse(text, out attributes);
            if (error != AttributesParseError.OK)
                throw new FormatException(string.Format("Invalid HTML attributes ({0}): {1}", error, text));
            return attributes;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            foreach (var attribute in _attributes)
            {
                if (sb.Length > 0)
                    sb.Append(' ');
                sb.Append(attribute.Key);
                if (attribute.Value != null)
                {
                    char quote = attribute.Value.IndexOf('"') >= 0 ? '\'' : '"';
                    sb.Append('=').Append(quote).Append(attribute.Value).Append(quote);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Parses an attribute list; returns OK and the attributes, or the first fault (attributes null).
        /// </summary>
        internal static AttributesParseError Parse(string text, out HtmlAttributes attributes)
        {
            attributes = null;
            var result = new HtmlAttributes();
            int pos = 0;
            int length = text.Length;

            while (true)
            {
                while (pos < length && char.IsWhiteSpace(text[pos]))
                    pos++;
                if (pos >= length)
                    break;

                // name
                int nameStart = pos;
                while (pos < length && !char.IsWhiteSpace(text[pos]) && text[pos] != '=')
                    pos++;
                string name = text.Substring(nameStart, pos - nameStart);
                AttributesParseError nameError = CheckName(name);
                if (nameError != AttributesParseError.OK)
                    return nameError;
                if (result._attributes.Any(a => string.Equals(a.Key, name, StringComparison.OrdinalIgnoreCase)))
                    return AttributesParseError.Duplicates;

                // optional "= value" (after a bare name, pos is at the next attribute)
                while (pos < length && char.IsWhiteSpace(text[pos]))
                    pos++;
                string value = null;
                if (pos < length && text[pos] == '=')
                {
                    pos++;
                    while (pos < length && char.IsWhiteSpace(text[pos]))
                        pos++;
                    if (pos >= length)
                        return AttributesParseError.Value;

                    char quote = text[pos];
                    if (quote == '"' || quote == '\'')
                    {
                        int close = text.IndexOf(quote, pos + 1);
                        if (close < 0)
                            return AttributesParseError.Value;
                        value = text.Substring(pos + 1, close - pos - 1);
                        pos = close + 1;
                        if (pos < length && !char.IsWhiteSpace(text[pos]))
                            return AttributesParseError.Whitespace;
                    }
                    else
                    {
                        int valueStart = pos;
                        while (pos < length && !char.IsWhiteSpace(text[pos]))
                        {
                            if ("\"'<>=`".IndexOf(text[pos]) >= 0)
                                return AttributesParseError.Value;
                            pos++;
                        }
                        value = text.Substring(valueStart, pos - valueStart);
                    }
                }

                result._attributes.Add(new KeyValuePair<string, string>(name, value));
            }

            attributes = result;
            return AttributesParseError.OK;
        }

        private static AttributesParseError CheckName(string name)
        {
            if (name.Length == 0 || !(char.IsLetter(name[0]) || name[0] == '_' || name[0] == ':'))
                return AttributesParseError.InvalidName;

            for (int i = 1; i < name.Length; i++)
            {
                char c = name[i];
                if (!(char.IsLetterOrDigit(c) || c == '-' || c == '_' || c == ':' || c == '.'))
                    return AttributesParseError.InvalidNameChar;
            }
            return AttributesParseError.OK;
        }
    }
}
