/*
 * One undoable step: a name for menus and three handler/data pairs. The do handler applies the
 * step when it is registered (null when the caller has applied it already), the undo handler
 * reverts it, and the redo handler applies it again; without a redo handler the do handler is
 * used for redo as well.
 */
namespace Calrerix.Studio.Core.UndoRedo
{
	/// <summary>
	/// An action registered with the <see cref="UndoRedoEngine"/>.
	/// </summary>
	public class UndoRedoAction
	{
		/// <summary>
		/// Creates the action.
		/// </summary>
		/// <param name="name">Name of the action (shown to the user).</param>
		/// <param name="doHandler">Applies the action when it is registered (may be null).</param>
		/// <param name="doData">Data for the do handler.</param>
		/// <param name="undoHandler">Reverts the action.</param>
		/// <param name="undoData">Data for the undo handler.</param>
		/// <param name="redoHandler">Applies the action again (null: the do handler is used).</param>
		/// <param name="redoData">Data for the redo handler.</param>
		public UndoRedoAction(string name,
			UndoRedoActionHandler doHandler, UndoRedoData doData,
			UndoRedoActionHandler undoHandler, UndoRedoData undoData,
			UndoRedoActionHandler redoHandler, UndoRedoData redoData)
		{
			Name = name;
			DoHandler = doHandler;
			DoData = doData;
			UndoHandler = undoHandler;
			UndoData = undoData;
			RedoHandler = redoHandler;
			RedoData = redoData;
		}

		/// <summary>
		/// Gets the name of the action.
		/// </summary>
		public string Name { get; private set; }

		internal UndoRedoActionHandler DoHandler { get; private set; }
		internal UndoRedoData DoData { get; private set; }
		internal UndoRedoActionHandler UndoHandler { get; private set; }
		internal UndoRedoData UndoData { get; private set; }
		internal UndoRedoActionHandler RedoHandler { get; private set; }
		internal UndoRedoData RedoData { get; private set; }
	}
}
