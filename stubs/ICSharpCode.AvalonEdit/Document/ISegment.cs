// Stand-in for AvalonEdit: only the members this project calls.
namespace ICSharpCode.AvalonEdit.Document
{
    /// <summary>
    /// A range of text in a document.
    /// </summary>
    public interface ISegment
    {
        int Offset { get; }

        int Length { get; }

        int EndOffset { get; }
    }

    /// <summary>
    /// A fixed range of text.
    /// </summary>
    internal sealed class SimpleSegment : ISegment
    {
        public SimpleSegment(int offset, int length)
        {
            Offset = offset;
            Length = length;
        }

        public int Offset { get; }

        public int Length { get; }

        public int EndOffset
        {
            get { return Offset + Length; }
        }
    }
}
