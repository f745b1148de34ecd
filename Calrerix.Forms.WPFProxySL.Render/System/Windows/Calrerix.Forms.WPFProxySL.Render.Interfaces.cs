/*
 * Declares the handler signature for unhandled application exceptions in the System.Windows
 * namespace.
 */
using System.Windows;

namespace System.Windows
{
	public delegate void ApplicationUnhandledExceptionEventHandler(object sender, ApplicationUnhandledExceptionEventArgs e);
}
