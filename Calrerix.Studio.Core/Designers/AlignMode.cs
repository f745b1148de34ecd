/*
 * Alignment choices as distinct bit values, horizontal first, then vertical.
 */
namespace Calrerix.Studio.Core.Designers
{
	public enum AlignMode
	{
		Left = 1,
		Center = 2,
		Right = 4,
		Top = 8,
		Middle = 16,
		Bottom = 32
	}
}
