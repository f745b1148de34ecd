// Stand-in for AvalonEdit: only the members this project calls.
using System.Collections.Generic;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.Folding
{
    /// <summary>
    /// Keeps the foldings of a text area (this stand-in does not draw them).
    /// </summary>
    public class FoldingManager
    {
        private readonly List<NewFolding> _foldings = new List<NewFolding>();

        private FoldingManager()
        {
        }

        public static FoldingManager Install(TextArea textArea)
        {
            return new FoldingManager();
        }

        /// <summary>
        /// Replaces the foldings by the given ones; <paramref name="firstErrorOffset"/> (-1: none) is not used here.
        /// </summary>
        public void UpdateFoldings(IEnumerable<NewFolding> newFoldings, int firstErrorOffset)
        {
            _foldings.Clear();
            _foldings.AddRange(newFoldings);
        }
    }
}
