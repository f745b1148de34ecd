// Stand-in for the AvalonDock docking library (not served): only the members this project calls.
using System;

namespace Adospace.AvalonDock
{
    /// <summary>
    /// A control shown inside a dockable content that names it (the pane shows the caption as its title).
    /// </summary>
    public interface IDockableContent
    {
        string Caption { get; }

        event EventHandler CaptionChanged;
    }
}
