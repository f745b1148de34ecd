/*
 * Measurement units Points, Pixels, Mm and Inches, numbered 0 to 3 in order.
 */
namespace Calrerix.Studio.Core.Designers
{
	public enum Units
	{
		Points,
		Pixels,
		Mm,
		Inches
	}
}
