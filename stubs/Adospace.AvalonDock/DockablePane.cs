// Stand-in for the AvalonDock docking library (not served): only the members this project calls.
using System.Windows.Controls;

namespace Adospace.AvalonDock
{
    /// <summary>
    /// A pane of tool windows (<see cref="DockableContent"/>), tabs at the bottom.
    /// </summary>
    public class DockablePane : Pane
    {
        public DockablePane()
        {
            TabStripPlacement = Dock.Bottom;
        }
    }
}
