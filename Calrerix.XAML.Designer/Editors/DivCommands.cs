/*
 * Declares the routed Wrap command, owned by DivCommands, for command bindings.
 */
using System.Windows.Input;

namespace Calrerix.XAML.Designer.Editors
{
	public class DivCommands
	{
		public static RoutedCommand Wrap = new RoutedCommand("Wrap", typeof(DivCommands));
	}
}
