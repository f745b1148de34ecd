// Stand-in for AvalonEdit: only the members this project calls.
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;

namespace ICSharpCode.AvalonEdit
{
    /// <summary>
    /// A text editor control showing one <see cref="TextDocument"/> in its <see cref="TextArea"/>.
    /// </summary>
    public class TextEditor : Control
    {
        public TextEditor()
        {
            OverridesDefaultStyle = true;
            FontFamily = new FontFamily("Consolas");
            Options = new TextEditorOptions();
            Document = new TextDocument();
            TextArea = new TextArea(Document);
            AddVisualChild(TextArea);
            Document.Changed += (offset, removedLength, insertedLength) =>
            {
                IsModified = true;
                TextChanged?.Invoke(this, EventArgs.Empty);
            };
        }

        public TextDocument Document { get; }

        public TextArea TextArea { get; }

        public TextEditorOptions Options { get; }

        public string Text
        {
            get { return Document.Text; }
            set
            {
                Document.Text = value;
                CaretOffset = 0;
            }
        }

        /// <summary>Set by every change of the text; the owner clears it when saved.</summary>
        public bool IsModified { get; set; }

        /// <summary>
        /// Unlike AvalonEdit, this stub only stores ShowLineNumbers and SyntaxHighlighting and
        /// nothing reads them, so no line number margin appears and no text is coloured. AvalonEdit
        /// shows a line number margin when ShowLineNumbers is set and colours the text by the
        /// highlighting definition.
        /// </summary>
        public bool ShowLineNumbers { get; set; }

        public IHighlightingDefinition SyntaxHighlighting { get; set; }

        public int CaretOffset
        {
            get { return TextArea.Caret.Offset; }
            set { TextArea.Caret.Offset = value; }
        }

        public int SelectionStart
        {
            get { return TextArea.TextBox.SelectionStart; }
        }

        public int SelectionLength
        {
            get { return TextArea.TextBox.SelectionLength; }
        }

        /// <summary>Setting replaces the selection by the text and selects it.</summary>
        public string SelectedText
        {
            get { return Document.GetText(SelectionStart, SelectionLength); }
            set
            {
                int start = SelectionStart;
                Document.Replace(start, SelectionLength, value);
                Select(start, value.Length);
            }
        }

        public int LineCount
        {
            get { return Document.LineCount; }
        }

        public event EventHandler TextChanged;

        public void Select(int start, int length)
        {
            TextArea.TextBox.Select(start, length);
        }

        /// <summary>Scrolls the 1-based line into view (once the text is laid out).</summary>
        public void ScrollToLine(int line)
        {
            if (line >= 1 && line <= TextArea.TextBox.LineCount)
                TextArea.TextBox.ScrollToLine(line - 1);
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return TextArea;
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (e.NewFocus == this)
                TextArea.TextBox.Focus();
        }
    }
}
