/*
 * Handler signatures for drag start and for drag and drop validation, each with its own args type.
 */
namespace Calrerix.Studio.Core.Controls
{
	public delegate void DragStartEventHandler(object sender, DragStartEventArgs e);

	public delegate void ValidateDragEventHandler(object sender, ValidateDragEventArgs e);

	public delegate void ValidateDropEventHandler(object sender, ValidateDropEventArgs e);
}
