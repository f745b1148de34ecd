/*
 * Declares the handler shape for events that carry FinalSizeEventArgs.
 */
using System.Windows;
using System.Windows.Controls;

namespace Calrerix.XAML.Designer.Editors.Adorners
{
	internal delegate void FinalSizeEventHandler(object sender, FinalSizeEventArgs e);
}
