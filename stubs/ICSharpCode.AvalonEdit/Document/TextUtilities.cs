// Stand-in for AvalonEdit: only the members this project calls.
namespace ICSharpCode.AvalonEdit.Document
{
    public static class TextUtilities
    {
        /// <summary>
        /// Gets the run of spaces and tabs that starts at <paramref name="offset"/>.
        /// </summary>
        public static ISegment GetWhitespaceAfter(ITextSource textSource, int offset)
        {
            int end = offset;
            while (end < textSource.TextLength)
            {
                char c = textSource.GetCharAt(end);
                if (c != ' ' && c != '\t')
                    break;
                end++;
            }
            return new SimpleSegment(offset, end - offset);
        }
    }
}
