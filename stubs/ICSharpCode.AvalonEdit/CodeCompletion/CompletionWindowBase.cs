// Stand-in for AvalonEdit: only the members this project calls.
using System.Windows;
using System.Windows.Input;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.CodeCompletion
{
    /// <summary>
    /// A borderless window under the caret of a text area, shown without taking the keyboard focus from it; once
    /// clicked, Escape or leaving it closes it.
    /// <see cref="StartOffset"/>..<see cref="EndOffset"/> is the text that a chosen entry replaces.
    /// </summary>
    public class CompletionWindowBase : Window
    {
        private bool _closing;

        public CompletionWindowBase(TextArea textArea)
        {
            TextArea = textArea;
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            ShowActivated = false;
            Owner = GetWindow(textArea);
            StartOffset = EndOffset = textArea.Caret.Offset;

            var source = PresentationSource.FromVisual(textArea.TextBox);
            Rect caret = source != null ? textArea.TextBox.GetRectFromCharacterIndex(textArea.Caret.Offset) : Rect.Empty;
            if (!caret.IsEmpty)
            {
                Point position = source.CompositionTarget.TransformFromDevice.Transform(textArea.TextBox.PointToScreen(caret.BottomLeft));
                WindowStartupLocation = WindowStartupLocation.Manual;
                Left = position.X;
                Top = position.Y;
            }
        }

        public int StartOffset { get; set; }

        public int EndOffset { get; set; }

        internal TextArea TextArea { get; }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                Close();
            }
        }

        protected override void OnDeactivated(System.EventArgs e)
        {
            base.OnDeactivated(e);
            if (!_closing)
                Close();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            _closing = !e.Cancel;
        }
    }
}
