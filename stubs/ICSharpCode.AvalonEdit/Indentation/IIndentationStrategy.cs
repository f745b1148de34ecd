// Stand-in for AvalonEdit: only the members this project calls.
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Indentation
{
    /// <summary>
    /// Indents lines; the text area calls <see cref="IndentLine"/> for the new line after Enter.
    /// </summary>
    public interface IIndentationStrategy
    {
        void IndentLine(TextDocument document, DocumentLine line);

        void IndentLines(TextDocument document, int beginLine, int endLine);
    }
}
