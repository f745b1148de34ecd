/*
 * Snap direction options, horizontal or vertical, valued 1 and 2.
 */
namespace Calrerix.Studio.Core.Designers
{
	public enum SnapMode
	{
		Horizontal = 1,
		Vertical = 2
	}
}
