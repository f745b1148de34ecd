/*
 * Handler signatures for editable-property changes and for property value changing and changed
 * events, each with its own args.
 */
namespace Calrerix.Studio.Core
{
	public delegate void EditablePropertyChangedEventHandler(object sender, EditablePropertyChangedEventArgs e);

	public delegate void PropertyValueChangedEventHandler(object sender, PropertyValueChangedEventArgs e);

	public delegate void PropertyValueChangingEventHandler(object sender, PropertyValueChangingEventArgs e);
}
