// Stand-in for AvalonEdit: only the members this project calls.
namespace ICSharpCode.AvalonEdit.Editing
{
    /// <summary>
    /// The caret of a <see cref="TextArea"/>.
    /// </summary>
    public sealed class Caret
    {
        private readonly TextArea _textArea;

        internal Caret(TextArea textArea)
        {
            _textArea = textArea;
        }

        /// <summary>1-based number of the line the caret is on.</summary>
        public int Line
        {
            get { return _textArea.Document.GetLineByOffset(Offset).LineNumber; }
        }

        internal int Offset
        {
            get { return _textArea.TextBox.CaretIndex; }
            set { _textArea.TextBox.CaretIndex = value; }
        }
    }
}
