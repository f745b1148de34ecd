// Stand-in for AvalonEdit: only the members this project calls.
using System;
using System.Collections.Generic;

namespace ICSharpCode.AvalonEdit.Document
{
    /// <summary>
    /// The text shown by a <see cref="TextEditor"/>, split into lines ("\r\n", "\n" or "\r").
    /// Offsets are 0-based; line numbers and columns are 1-based.
    /// </summary>
    public sealed class TextDocument : ITextSource
    {
        private string _text = string.Empty;
        private readonly List<DocumentLine> _lines = new List<DocumentLine>();

        public TextDocument()
        {
            UpdateLines(0, 0, 0);
        }

        /// <summary>
        /// Raised after every change with the offset, the removed length and the inserted length.
        /// </summary>
        internal event Action<int, int, int> Changed;

        public string Text
        {
            get { return _text; }
            set { Replace(0, _text.Length, value); }
        }

        public int TextLength
        {
            get { return _text.Length; }
        }

        internal int LineCount
        {
            get { return _lines.Count; }
        }

        public char GetCharAt(int offset)
        {
            return _text[offset];
        }

        public string GetText(int offset, int length)
        {
            return _text.Substring(offset, length);
        }

        public string GetText(ISegment segment)
        {
            return GetText(segment.Offset, segment.Length);
        }

        public void Remove(int offset, int length)
        {
            Replace(offset, length, string.Empty);
        }

        public void Replace(ISegment segment, string text)
        {
            Replace(segment.Offset, segment.Length, text);
        }

        public void Replace(int offset, int length, string text)
        {
            if (offset < 0 || length < 0 || offset + length > _text.Length)
                throw new ArgumentOutOfRangeException(nameof(offset));

            _text = _text.Substring(0, offset) + text + _text.Substring(offset + length);
            UpdateLines(offset, length, text.Length);
            Changed?.Invoke(offset, length, text.Length);
        }

        /// <summary>
        /// Gets the offset of a 1-based line and column; a column outside the line gives its start or end.
        /// </summary>
        public int GetOffset(int line, int column)
        {
            DocumentLine documentLine = GetLineByNumber(line);
            if (column <= 0)
                return documentLine.Offset;
            if (column > documentLine.Length)
                return documentLine.EndOffset;
            return documentLine.Offset + column - 1;
        }

        internal DocumentLine GetLineByNumber(int number)
        {
            if (number < 1 || number > _lines.Count)
                throw new ArgumentOutOfRangeException(nameof(number), number, "Value must be between 1 and " + _lines.Count);
            return _lines[number - 1];
        }

        public DocumentLine GetLineByOffset(int offset)
        {
            if (offset < 0 || offset > _text.Length)
                throw new ArgumentOutOfRangeException(nameof(offset), offset, "Value must be between 0 and " + _text.Length);

            // last line that starts at or before the offset
            int low = 0, high = _lines.Count - 1;
            while (low < high)
            {
                int middle = (low + high + 1) / 2;
                if (_lines[middle].Offset <= offset)
                    low = middle;
                else
                    high = middle - 1;
            }
            return _lines[low];
        }

        /// <summary>
        /// Splits the text into lines again after a change, keeping the line objects of the lines whose start
        /// survived the change (moved by the change's length when they lie behind it).
        /// </summary>
        private void UpdateLines(int offset, int removedLength, int insertedLength)
        {
            var kept = new Dictionary<int, DocumentLine>();
            foreach (var line in _lines)
            {
                int start = line.Offset;
                if (start > offset && start <= offset + removedLength)
                    continue;
                if (start > offset)
                    start += insertedLength - removedLength;
                kept[start] = line;
            }

            _lines.Clear();
            int lineStart = 0;
            while (true)
            {
                int end = lineStart;
                while (end < _text.Length && _text[end] != '\r' && _text[end] != '\n')
                    end++;

                int delimiterLength = 0;
                if (end < _text.Length)
                    delimiterLength = _text[end] == '\r' && end + 1 < _text.Length && _text[end + 1] == '\n' ? 2 : 1;

                DocumentLine line;
                if (!kept.TryGetValue(lineStart, out line))
                    line = new DocumentLine(this);
                line.Set(lineStart, end - lineStart, delimiterLength, _lines.Count + 1);
                _lines.Add(line);

                if (delimiterLength == 0)
                    break;
                lineStart = end + delimiterLength;
            }
        }
    }
}
