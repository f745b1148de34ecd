// Stand-in for AvalonEdit: only the members this project calls.
namespace ICSharpCode.AvalonEdit
{
    /// <summary>
    /// Options of a <see cref="TextEditor"/>.
    /// </summary>
    public class TextEditorOptions
    {
        public bool HighlightCurrentLine { get; set; }

        /// <summary>Text of one indentation step (a tab).</summary>
        public string IndentationString
        {
            get { return "\t"; }
        }
    }
}
