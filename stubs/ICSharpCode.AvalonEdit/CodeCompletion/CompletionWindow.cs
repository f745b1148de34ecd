// Stand-in for AvalonEdit: only the members this project calls.
using System;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.CodeCompletion
{
    /// <summary>
    /// A completion window showing a <see cref="CompletionList"/>; the selected entry is completed into the text
    /// area when the list asks for insertion.
    /// </summary>
    public class CompletionWindow : CompletionWindowBase
    {
        public CompletionWindow(TextArea textArea)
            : base(textArea)
        {
            CompletionList = new CompletionList();
            CompletionList.InsertionRequested += CompletionList_InsertionRequested;
            Content = CompletionList;
        }

        public CompletionList CompletionList { get; }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            CompletionList.ListBox.Focus();
        }

        private void CompletionList_InsertionRequested(object sender, EventArgs e)
        {
            Close();
            var data = CompletionList.ListBox.SelectedItem as ICompletionData;
            if (data != null)
                data.Complete(TextArea, new SimpleSegment(StartOffset, Math.Max(EndOffset, StartOffset) - StartOffset), e);
        }
    }
}
