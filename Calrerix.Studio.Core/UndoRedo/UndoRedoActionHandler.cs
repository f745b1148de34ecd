/*
 * Callback receiving the UndoRedoData of an undo or redo action.
 */
namespace Calrerix.Studio.Core.UndoRedo
{
	public delegate void UndoRedoActionHandler(UndoRedoData data);
}
