namespace Calrerix.XAML.Designer.Validations
{
    using System.Globalization;
    using System.Text;
    using System.Text.RegularExpressions;
    using Calrerix.Forms.Silverlight.Controls;
    using Calrerix.XAML.Designer.Properties;

    /// <summary>
    /// Designer area for regular expression validation role.
    /// </summary>
    public class DesignRegularExpressionRole : ValidationRole
    {
        private const string EncodeDelimiter = ";";

        private const string EncodeDelimiterReplacement = "\\;\\";

        private string _pattern;

        private bool _cannotBeBlank;

        /// <summary>
        /// Initializes a new instance of the DesignRegularExpressionRole class.
        /// </summary>
        public DesignRegularExpressionRole()
        {
            this.CanTextLower = true;
            this.CanTextUpper = true;
            this.CanTextDigits = true;
            this.CanTextWhitespace = true;
            this.CanTextOther = true;
            this.IsTextUnlimited = true;
            this.IsNumDigitsUnlimited = true;
            this.IsNumDecsUnlimited = true;
            this.ValidationError = Resources.ErrDefaultRegExpErr;
            this.NumberDecimalDelimiter = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
        }

        /// <summary>
        /// Gets or sets encoded regular expression.
        /// </summary>
        public string Pattern
        {
            get { return _pattern; }

            set { _pattern = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether blank values should be rejected by validation process.
        /// </summary>
        public bool CannotBeBlank
        {
            get { return _cannotBeBlank; }

            set { _cannotBeBlank = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether role is of text type.
        /// </summary>
        public bool IsText { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether role is of numeric type.
        /// </summary>
        public bool IsNumeric { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether role is predefined.
        /// </summary>
        public bool IsPredefined { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether role is customized.
        /// </summary>
        public bool IsCustom { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether lower case characters are allowed for text.
        /// </summary>
        public bool CanTextLower { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether upper case characters are allowed for text.
        /// </summary>
        public bool CanTextUpper { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether digits are allowed for text.
        /// </summary>
        public bool CanTextDigits { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether whitespaces are allowed for text.
        /// </summary>
        public bool CanTextWhitespace { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether other characters are allowed for text.
        /// </summary>
        public bool CanTextOther { get; set; }

        /// <summary>
        /// Gets or sets minimum length allowed for text.
        /// </summary>
        public int? MinTextLength { get; set; }

        /// <summary>
        /// Gets or sets maximum length allowed for text.
        /// </summary>
        public int? MaxTextLength { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether there is no limits to text length.
        /// </summary>
        public bool IsTextUnlimited { get; set; }

        /// <summary>
        /// Gets or sets a value indicating numeric number format.
        /// </summary>
        public bool? NumberValueType { get; set; }

        /// <summary>
        /// Gets or sets minimum number of digits allowed for integer part of number.
        /// </summary>
        public int? MinNumberDigits { get; set; }

        /// <summary>
        /// Gets or sets maximum number of digits allowed for integer part of number.
        /// </summary>
        public int? MaxNumberDigits { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether there is no limits to integer part length.
        /// </summary>
        public bool IsNumDigitsUnlimited { get; set; }

        /// <summary>
        /// Gets or sets decimal separator.
        /// </summary>
        public string NumberDecimalDelimiter { get; set; }

        /// <summary>
        /// Gets or sets minimum number of decimal digits allowed for fractional part of number.
        /// </summary>
        public int? MinNumberDecimals { get; set; }

        /// <summary>
        /// Gets or sets maximum number of decimal digits allowed for fractional part of number.
        /// </summary>
        public int? MaxNumberDecimals { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether there is no limits to fractional part length.
        /// </summary>
        public bool IsNumDecsUnlimited { get; set; }

        /// <summary>
        /// Validates control.
        /// </summary>
        /// <param name="control">Control to be validated.</param>
        public override void Validate(object control)
        {
        }

        /// <summary>
        /// Copy another design regular expression role properties.
        /// </summary>
        /// <param name="role">Instance to copy properties from.</param>
        public void CopyFrom(DesignRegularExpressionRole role)
        {
            if (role != null)
            {
                CannotBeBlank = role.CannotBeBlank;
                IsText = role.IsText;
                IsNumeric = role.IsNumeric;
                IsPredefined = role.IsPredefined;
                IsCustom = role.IsCustom;
                CanTextLower = role.CanTextLower;
                CanTextUpper = role.CanTextUpper;
                CanTextDigits = role.CanTextDigits;
                CanTextWhitespace = role.CanTextWhitespace;
                CanTextOther = role.CanTextOther;
                MinTextLength = role.MinTextLength;
                MaxTextLength = role.MaxTextLength;
                IsTextUnlimited = role.IsTextUnlimited;
                NumberValueType = role.NumberValueType;
                MinNumberDigits = role.MinNumberDigits;
                MaxNumberDigits = role.MaxNumberDigits;
                IsNumDigitsUnlimited = role.IsNumDigitsUnlimited;
                NumberDecimalDelimiter = role.NumberDecimalDelimiter;
                MinNumberDecimals = role.MinNumberDecimals;
                MaxNumberDecimals = role.MaxNumberDecimals;
                IsNumDecsUnlimited = role.IsNumDecsUnlimited;
                Pattern = role.Pattern;
                ValidationError = role.ValidationError;
            }
        }

        /// <summary>
        /// Encodes current instance configuration as a string.
        /// </summary>
        /// <returns>Encoded as string description of current instance configuration..</returns>
        public string Encode()
        {
            var result = new StringBuilder("[");

            result.Append(string.Join(EncodeDelimiter, new string[]
                {
                    // Common properties
                    EncodeBool(_cannotBeBlank),

                    // Type
                    EncodeType(),

                    // Text properties
                    EncodeBool(CanTextLower),
                    EncodeBool(CanTextUpper),
                    EncodeBool(CanTextDigits),
                    EncodeBool(CanTextWhitespace),
                    EncodeBool(CanTextOther),
                    EncodeInt(MinTextLength),
                    EncodeInt(MaxTextLength),
                    EncodeBool(IsTextUnlimited),

                    // Numeric properties
                    EncodeBool(NumberValueType),
                    EncodeInt(MinNumberDigits),
                    EncodeInt(MaxNumberDigits),
                    EncodeBool(IsNumDigitsUnlimited),
                    EncodeStr(NumberDecimalDelimiter),
                    EncodeInt(MinNumberDecimals),
                    EncodeInt(MaxNumberDecimals),
                    EncodeBool(IsNumDecsUnlimited)
                }));

            result.Append("]");

            return result.ToString();
        }

        private string EncodeBool(bool value)
        {
            return value ? "1" : "0";
        }

        private string EncodeBool(bool? value)
        {
            return value.HasValue ? EncodeBool(value.Value) : string.Empty;
        }

        private string EncodeInt(int? value)
        {
            return value.HasValue ? value.Value.ToString() : string.Empty;
        }

        private string EncodeStr(string value)
        {
            return value.Replace(EncodeDelimiter, EncodeDelimiterReplacement);
        }

        private string EncodeType()
        {
            return IsText ? "1" :
                   IsNumeric ? "2" :
                   IsPredefined ? "3" :
                   IsCustom ? "4" :
                   string.Empty;
        }

        /// <summary>
        /// Decodes string to instance configuration.
        /// </summary>
        /// <param name="encodedRole">String to decode from.</param>
        public void Decode(string encodedRole)
        {
            if (encodedRole != null)
            {
                // Clean [] symbols.
                encodedRole = encodedRole.Trim('[', ']');

                // A delimiter inside a value is encoded as \;\ (EncodeStr): a ';' between two '\' is no field border.
                string[] properties = Regex.Split(encodedRole, @"(?<!\\);|;(?!\\)");
                if (properties.Length >= 18)
                {
                    // Decode properties.
                    CannotBeBlank = DecodeBool(properties[0], false).Value;
                    DecodeType(properties[1]);
                    CanTextLower = DecodeBool(properties[2], true).Value;
                    CanTextUpper = DecodeBool(properties[3], true).Value;
                    CanTextDigits = DecodeBool(properties[4], true).Value;
                    CanTextWhitespace = DecodeBool(properties[5], true).Value;
                    CanTextOther = DecodeBool(properties[6], true).Value;
                    MinTextLength = DecodeInt(properties[7]);
                    MaxTextLength = DecodeInt(properties[8]);
                    IsTextUnlimited = DecodeBool(properties[9], true).Value;
                    NumberValueType = DecodeBool(properties[10], null);
                    MinNumberDigits = DecodeInt(properties[11]);
                    MaxNumberDigits = DecodeInt(properties[12]);
                    IsNumDigitsUnlimited = DecodeBool(properties[13], true).Value;
                    NumberDecimalDelimiter = DecodeStr(properties[14]);
                    MinNumberDecimals = DecodeInt(properties[15]);
                    MaxNumberDecimals = DecodeInt(properties[16]);
                    IsNumDecsUnlimited = DecodeBool(properties[17], true).Value;
                }
                else
                {
                    IsText = false;
                    IsNumeric = false;
                    IsPredefined = false;
                    IsCustom = true;
                }
            }
        }

        private bool? DecodeBool(string value, bool? defaultValue)
        {
            if (value == "0")
            {
                return false;
            }

            if (value == "1")
            {
                return true;
            }

            return defaultValue;
        }

        private int? DecodeInt(string value)
        {
            int resValue;
            if (int.TryParse(value, out resValue))
            {
                return resValue;
            }

            return null;
        }

        private string DecodeStr(string value)
        {
            return value.Replace(EncodeDelimiterReplacement, EncodeDelimiter);
        }

        private void DecodeType(string value)
        {
            IsText = value == "1";
            IsNumeric = value == "2";
            IsPredefined = value == "3";
            IsCustom = value == "4";
        }
    }
}
