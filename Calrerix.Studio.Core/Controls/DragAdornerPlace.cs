/*
 * Drag adorner position relative to an item: none, above, over or under.
 */
namespace Calrerix.Studio.Core.Controls
{
	public enum DragAdornerPlace
	{
		None,
		Above,
		Over,
		Under
	}

}
