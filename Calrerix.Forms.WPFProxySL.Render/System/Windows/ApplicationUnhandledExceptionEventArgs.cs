namespace System.Windows
{
	/// <summary>
	/// Data of ApplicationUnhandledExceptionEventHandler (a Silverlight application event with no WPF
	/// counterpart). Nothing in the designer raises it.
	/// </summary>
	public class ApplicationUnhandledExceptionEventArgs : EventArgs
	{
	}
}
