// Stand-in for AvalonEdit: only the members this project calls.
namespace ICSharpCode.AvalonEdit.Folding
{
    /// <summary>
    /// A foldable range of text, as computed by a folding strategy.
    /// </summary>
    public class NewFolding
    {
        public NewFolding(int start, int end)
        {
            StartOffset = start;
            EndOffset = end;
        }

        public int StartOffset { get; }

        public int EndOffset { get; }

        /// <summary>Text shown while the range is folded.</summary>
        public string Name { get; set; }
    }
}
