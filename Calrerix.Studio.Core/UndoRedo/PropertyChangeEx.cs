/*
 * A property change that also names the property, so one undo step can cover different
 * properties of different objects. FromChangeEx captures the value the property holds now, which
 * is what a redo has to restore after the change has been undone.
 */
namespace Calrerix.Studio.Core.UndoRedo
{
	/// <summary>
	/// A property change of one object that names the changed property.
	/// </summary>
	public class PropertyChangeEx : PropertyChange
	{
		public PropertyChangeEx(string propertyName, object instance, object oldValue)
			: base(instance, oldValue)
		{
			PropertyName = propertyName;
		}

		/// <summary>
		/// Gets the name of the changed property.
		/// </summary>
		public string PropertyName { get; private set; }

		/// <summary>
		/// Creates a change of the same property and object whose old value is the property's
		/// current value.
		/// </summary>
		public static PropertyChangeEx FromChangeEx(PropertyChangeEx change)
		{
			return new PropertyChangeEx(change.PropertyName, change.Instance,
				TypeHelper.GetPropertyValue(change.Instance, change.PropertyName));
		}
	}
}
