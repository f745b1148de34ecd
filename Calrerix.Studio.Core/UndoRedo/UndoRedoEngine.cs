/*
 * Keeps the undo history of one document on a MonitoredStack: the current index is the last
 * applied action, Do pushes (dropping the redo tail), Undo steps back, Redo steps forward.
 * RegisterSave marks the current index as the saved state; before each handler call the engine
 * tells the handler's data whether the document will then differ from that state. A saved state
 * that sat in a dropped redo tail can never be reached again.
 */
using System;

namespace Calrerix.Studio.Core.UndoRedo
{
	/// <summary>
	/// Undo/redo history of a document.
	/// </summary>
	public class UndoRedoEngine
	{
		/// <summary>
		/// Saved-state index meaning "no reachable state is the saved one".
		/// </summary>
		private const int NoSavedState = int.MinValue;

		private readonly MonitoredStack<UndoRedoAction> _actions;

		/// <summary>
		/// Stack index of the last action applied when the document was saved; -1 = before any
		/// action (a freshly opened document counts as saved).
		/// </summary>
		private int _savedIndex;

		public UndoRedoEngine()
		{
			_actions = new MonitoredStack<UndoRedoAction>();
			_savedIndex = -1;
		}

		/// <summary>
		/// Gets whether there is an action to undo.
		/// </summary>
		public bool CanUndo
		{
			get { return _actions.CurrentIndex >= 0; }
		}

		/// <summary>
		/// Gets whether there is an undone action to redo.
		/// </summary>
		public bool CanRedo
		{
			get { return _actions.CurrentIndex + 1 < _actions.Count; }
		}

		/// <summary>
		/// Registers an action: runs its do handler (if any) and puts it on top of the history.
		/// Undone actions can't be redone afterwards.
		/// </summary>
		public void Do(UndoRedoAction action)
		{
			if (action == null)
				throw new ArgumentNullException("action");

			// the redo tail goes, and with it a saved state kept there
			if (_savedIndex > _actions.CurrentIndex)
				_savedIndex = NoSavedState;

			// the handler runs before the push, so a failing action is not recorded
			if (action.DoHandler != null)
				Invoke(action.DoHandler, action.DoData, _actions.CurrentIndex + 1);

			_actions.Push(action);
		}

		/// <summary>
		/// Reverts the last applied action. Does nothing when there's none.
		/// </summary>
		public void Undo()
		{
			if (!CanUndo)
				return;

			UndoRedoAction action = _actions.CurrentItem;
			Invoke(action.UndoHandler, action.UndoData, _actions.CurrentIndex - 1);
			_actions.Pop();
		}

		/// <summary>
		/// Applies the last undone action again. Does nothing when there's none.
		/// </summary>
		public void Redo()
		{
			if (!CanRedo)
				return;

			UndoRedoAction action = _actions.PeekNext();
			if (action.RedoHandler != null)
				Invoke(action.RedoHandler, action.RedoData, _actions.CurrentIndex + 1);
			else
				Invoke(action.DoHandler, action.DoData, _actions.CurrentIndex + 1);
			_actions.PopNext();
		}

		/// <summary>
		/// Marks the current state as saved.
		/// </summary>
		public void RegisterSave()
		{
			_savedIndex = _actions.CurrentIndex;
		}

		/// <summary>
		/// Calls a handler, telling its data whether the document differs from the saved state
		/// once the stack stands at newIndex.
		/// </summary>
		private void Invoke(UndoRedoActionHandler handler, UndoRedoData data, int newIndex)
		{
			if (data != null)
				data.IsModified = newIndex != _savedIndex;

			if (handler != null)
				handler(data);
		}
	}
}
