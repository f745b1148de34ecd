/*
 * Font size units; Undefined and Px share value 0, so they compare equal.
 */
namespace Calrerix.Studio.Core.Designers
{
	public enum FontSizeUnit
	{
		Undefined = 0,
		Cm = 2,
		In = 1,
		Px = 0,
		Pt = 3
	}
}
