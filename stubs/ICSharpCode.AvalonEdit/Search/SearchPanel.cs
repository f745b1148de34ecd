// Stand-in for AvalonEdit: only the members this project calls.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.Search
{
    /// <summary>
    /// A search box over the top right corner of a text area: Enter selects the next match (ignoring case,
    /// starting again at the top), Escape closes the panel.
    /// </summary>
    public class SearchPanel : Control
    {
        private readonly TextArea _textArea;
        private readonly TextBox _searchBox;
        private readonly Border _border;

        private SearchPanel(TextArea textArea)
        {
            OverridesDefaultStyle = true;
            _textArea = textArea;
            Focusable = false;
            Visibility = Visibility.Collapsed;
            HorizontalAlignment = HorizontalAlignment.Right;
            VerticalAlignment = VerticalAlignment.Top;
            Margin = new Thickness(0, 0, SystemParameters.VerticalScrollBarWidth, 0);

            _searchBox = new TextBox() { Width = 150 };
            _searchBox.KeyDown += SearchBox_KeyDown;

            _border = new Border() { Background = SystemColors.WindowBrush, Padding = new Thickness(4), Child = _searchBox };
            _border.SetBinding(Border.BorderBrushProperty, new Binding("BorderBrush") { Source = this });
            _border.SetBinding(Border.BorderThicknessProperty, new Binding("BorderThickness") { Source = this });
            AddVisualChild(_border);
        }

        public static SearchPanel Install(TextArea textArea)
        {
            var panel = new SearchPanel(textArea);
            textArea.AddOverlay(panel);
            return panel;
        }

        public void Open()
        {
            Visibility = Visibility.Visible;
        }

        /// <summary>Puts the keyboard focus into the search box of the open panel.</summary>
        public void Reactivate()
        {
            if (Visibility != Visibility.Visible)
                return;
            _searchBox.Focus();
            _searchBox.SelectAll();
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return _border;
        }

        private void SearchBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Shift is ignored, so nothing searches backwards, while AvalonEdit's panel finds the
            // previous match on Shift+Enter.
            if (e.Key == Key.Enter)
            {
                FindNext();
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                Visibility = Visibility.Collapsed;
                _textArea.TextBox.Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Matching here is always ordinal and case-insensitive on the plain search text, with no
        /// regex, match-case or whole-word options and no marking of the other matches, unlike
        /// AvalonEdit's SearchPanel, which offers those options and highlights every match.
        /// </summary>
        private void FindNext()
        {
            string term = _searchBox.Text;
            if (term.Length == 0)
                return;

            TextBox textBox = _textArea.TextBox;
            string text = _textArea.Document.Text;
            int index = text.IndexOf(term, Math.Min(textBox.SelectionStart + textBox.SelectionLength, text.Length), StringComparison.OrdinalIgnoreCase);
            if (index < 0)
                index = text.IndexOf(term, StringComparison.OrdinalIgnoreCase);
            if (index < 0)
                return;

            textBox.Select(index, term.Length);
            int line = _textArea.Document.GetLineByOffset(index).LineNumber;
            if (line <= textBox.LineCount)
                textBox.ScrollToLine(line - 1);
        }
    }
}
