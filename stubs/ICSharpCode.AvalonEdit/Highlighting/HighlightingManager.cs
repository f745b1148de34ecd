// Stand-in for AvalonEdit: only the members this project calls.
namespace ICSharpCode.AvalonEdit.Highlighting
{
    /// <summary>
    /// Resolves definitions that a highlighting file imports by name.
    /// </summary>
    public interface IHighlightingDefinitionReferenceResolver
    {
    }

    /// <summary>
    /// The shared resolver (this stand-in knows no built-in definitions).
    /// </summary>
    public sealed class HighlightingManager : IHighlightingDefinitionReferenceResolver
    {
        private HighlightingManager()
        {
        }

        public static HighlightingManager Instance { get; } = new HighlightingManager();
    }
}
