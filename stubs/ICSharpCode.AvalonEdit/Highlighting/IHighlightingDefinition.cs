// Stand-in for AvalonEdit: only the members this project calls.
namespace ICSharpCode.AvalonEdit.Highlighting
{
    /// <summary>
    /// A syntax highlighting definition.
    /// </summary>
    public interface IHighlightingDefinition
    {
        string Name { get; }
    }
}
