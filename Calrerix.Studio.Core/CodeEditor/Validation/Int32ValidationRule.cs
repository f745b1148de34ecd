/*
 * Accepts a value whose text parses as an Int32 within MinValue..MaxValue inclusive. ErrorMessage
 * is used as a format string, with {0} receiving MinValue and {1} receiving MaxValue.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Globalization;

namespace Calrerix.Studio.Core.CodeEditor.Validation
{
	public class Int32ValidationRule : ValidationRule
	{
		#region Public Properties
		public int    MinValue     { get; set; }
		public int    MaxValue     { get; set; }
		public string ErrorMessage { get; set; }
		#endregion

		#region Constructors
		public Int32ValidationRule()
		{
			// The full Int32 range means only unparsable text fails.
			MinValue = int.MinValue;
			MaxValue = int.MaxValue;
			ErrorMessage = "Value is invalid!";
		}

		public Int32ValidationRule(int min, int max, string errMessage)
		{
			MinValue = min;
			MaxValue = max;
			ErrorMessage = errMessage;
		}
		#endregion

		#region Public Methods
		public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
			ValidationResult result = new ValidationResult(true, null);
			// Null becomes empty text, which int.TryParse rejects.
			string str = (value ?? String.Empty).ToString();
			int intValue;

			// With MinValue 1 and MaxValue 10, "12" and "abc" both fail, while "7" passes.
			if(!int.TryParse(str, out intValue) || intValue < MinValue || intValue > MaxValue)
				result = new ValidationResult(false, String.Format(ErrorMessage, MinValue, MaxValue));

			return result;
		}
		#endregion
	}
}
