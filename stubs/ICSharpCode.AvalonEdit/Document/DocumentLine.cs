// Stand-in for AvalonEdit: only the members this project calls.
namespace ICSharpCode.AvalonEdit.Document
{
    /// <summary>
    /// A line of a <see cref="TextDocument"/>. The document keeps the same object up to date while the text
    /// changes around it.
    /// </summary>
    public sealed class DocumentLine : ISegment
    {
        private readonly TextDocument _document;

        internal DocumentLine(TextDocument document)
        {
            _document = document;
        }

        /// <summary>Offset of the first character of the line.</summary>
        public int Offset { get; private set; }

        /// <summary>Length of the line without its delimiter.</summary>
        public int Length { get; private set; }

        /// <summary>Offset just behind the last character, before the delimiter.</summary>
        public int EndOffset
        {
            get { return Offset + Length; }
        }

        /// <summary>Length of the delimiter: 0 for the last line, 1 for "\n" or "\r", 2 for "\r\n".</summary>
        public int DelimiterLength { get; private set; }

        /// <summary>Length of the line with its delimiter.</summary>
        public int TotalLength
        {
            get { return Length + DelimiterLength; }
        }

        /// <summary>1-based number of the line.</summary>
        public int LineNumber { get; private set; }

        /// <summary>The line before this one, or null for the first line.</summary>
        public DocumentLine PreviousLine
        {
            get { return LineNumber > 1 ? _document.GetLineByNumber(LineNumber - 1) : null; }
        }

        internal void Set(int offset, int length, int delimiterLength, int lineNumber)
        {
            Offset = offset;
            Length = length;
            DelimiterLength = delimiterLength;
            LineNumber = lineNumber;
        }
    }
}
