/*
 * Line dash patterns, from dashed and dotted variants to solid.
 */
namespace Calrerix.Studio.Core.Designers
{
	public enum LineStyle
	{
		Dash,
		DashDot,
		DashDotDot,
		Dot,
		Solid
	}
}
