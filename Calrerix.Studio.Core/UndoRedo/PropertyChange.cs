/*
 * The value a property of one object had before the property grid (or a designer command)
 * changed it; designers keep these to undo property edits.
 */
namespace Calrerix.Studio.Core.UndoRedo
{
	/// <summary>
	/// A property change of one object: the object and the property's previous value.
	/// </summary>
	public class PropertyChange
	{
		public PropertyChange(object instance, object oldValue)
		{
			Instance = instance;
			OldValue = oldValue;
		}

		/// <summary>
		/// Gets the changed object.
		/// </summary>
		public object Instance { get; private set; }

		/// <summary>
		/// Gets the property value before the change.
		/// </summary>
		public object OldValue { get; private set; }
	}
}
