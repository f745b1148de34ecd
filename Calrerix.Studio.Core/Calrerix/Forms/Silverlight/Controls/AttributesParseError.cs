/*
 * Attribute parse results: OK is zero, each other value names an error.
 */
namespace Calrerix.Forms.Silverlight.Controls
{
	public enum AttributesParseError
	{
		OK = 0,
		Whitespace = 1,
		InvalidNameChar = 2,
		InvalidName = 3,
		Duplicates = 4,
		Value = 5
	}
}
