/*
 * The values an undo/redo handler needs, kept by position as the registering code listed them
 * (page, selection, old values...). The engine sets IsModified right before it calls a handler:
 * true when the document, once the handler has run, differs from its last saved state.
 */
namespace Calrerix.Studio.Core.UndoRedo
{
	/// <summary>
	/// Positional data of one direction of an undo/redo action.
	/// </summary>
	public class UndoRedoData
	{
		private readonly object[] _values;

		/// <summary>
		/// Creates the data.
		/// </summary>
		/// <param name="values">The values, read back by the handler through the indexer.</param>
		public UndoRedoData(params object[] values)
		{
			_values = values;
		}

		/// <summary>
		/// Gets the value at a position.
		/// </summary>
		public object this[int index]
		{
			get { return _values[index]; }
		}

		/// <summary>
		/// Gets whether the document differs from its saved state after the handler receiving
		/// this data has run.
		/// </summary>
		public bool IsModified { get; internal set; }
	}
}
