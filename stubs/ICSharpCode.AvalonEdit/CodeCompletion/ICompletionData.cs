// Stand-in for AvalonEdit: only the members this project calls.
using System;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.CodeCompletion
{
    /// <summary>
    /// An entry of a <see cref="CompletionList"/>.
    /// </summary>
    public interface ICompletionData
    {
        ImageSource Image { get; }

        /// <summary>Text the entry stands for (used to find it).</summary>
        string Text { get; }

        /// <summary>What the list shows.</summary>
        object Content { get; }

        /// <summary>Tool tip of the entry.</summary>
        object Description { get; }

        double Priority { get; }

        /// <summary>Puts the entry into the text in place of <paramref name="completionSegment"/>.</summary>
        void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs);
    }
}
