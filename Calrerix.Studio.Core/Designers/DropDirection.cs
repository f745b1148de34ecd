/*
 * Drop direction options: horizontal, vertical or diagonal.
 */
namespace Calrerix.Studio.Core.Designers
{
	public enum DropDirection
	{
		Horizontal,
		Vertical,
		Diagonal
	}
}
