// Stand-in for the AvalonDock docking library (not served): only the members this project calls.
namespace Adospace.AvalonDock
{
    /// <summary>
    /// A tool window (project tree, properties, toolbox ...) shown as a tab of a <see cref="DockablePane"/>.
    /// Its layout is saved and restored by the <see cref="DockingManager"/>.
    /// </summary>
    public class DockableContent : ManagedContent
    {
    }
}
