// Stand-in for AvalonEdit: only the members this project calls.
using System;
using System.Windows.Input;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.CodeCompletion
{
    /// <summary>
    /// A completion window showing a <see cref="CompletionList"/>; the selected entry is completed into the text
    /// area when the list asks for insertion. The text area keeps the keyboard focus: while the window is shown,
    /// typing goes into the text and narrows the list, the text area's Up/Down/PageUp/PageDown move the selection,
    /// Enter/Tab ask for insertion and Escape (or a key once the caret has left the text) closes the window.
    /// </summary>
    public class CompletionWindow : CompletionWindowBase
    {
        /// <summary>Entries PageUp/PageDown move over.</summary>
        private const int PageSize = 8;

        public CompletionWindow(TextArea textArea)
            : base(textArea)
        {
            CompletionList = new CompletionList();
            CompletionList.InsertionRequested += CompletionList_InsertionRequested;
            Content = CompletionList;
        }

        public CompletionList CompletionList { get; }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            TextArea.PreviewKeyDown += TextArea_PreviewKeyDown;
            TextArea.Document.Changed += Document_Changed;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            TextArea.PreviewKeyDown -= TextArea_PreviewKeyDown;
            TextArea.Document.Changed -= Document_Changed;
        }

        private void TextArea_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.OriginalSource != TextArea.TextBox)
                return;

            int caret = TextArea.Caret.Offset;
            if (e.Key == Key.Escape || caret < StartOffset || caret > EndOffset)
            {
                e.Handled = e.Key == Key.Escape;
                Close();
            }
            else if (e.Key == Key.Enter || e.Key == Key.Tab)
            {
                CompletionList.RequestInsertion(e);
                e.Handled = true;
            }
            else if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.PageUp || e.Key == Key.PageDown)
            {
                var list = CompletionList.ListBox;
                int step = e.Key == Key.Up ? -1 : e.Key == Key.Down ? 1 : e.Key == Key.PageUp ? -PageSize : PageSize;
                list.SelectedIndex = Math.Min(list.Items.Count - 1, Math.Max(0, list.SelectedIndex + step));
                if (list.SelectedItem != null)
                    list.ScrollIntoView(list.SelectedItem);
                e.Handled = true;
            }
        }

        /// <summary>A change in the completed text narrows the list to it; a change elsewhere closes the window.</summary>
        private void Document_Changed(int offset, int removedLength, int insertedLength)
        {
            if (offset < StartOffset || offset + removedLength > EndOffset)
            {
                Close();
                return;
            }

            EndOffset += insertedLength - removedLength;
            CompletionList.Narrow(TextArea.Document.GetText(StartOffset, EndOffset - StartOffset));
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
