/*
 * Extends the AvalonEdit text editor with C# highlighting, brace-based auto-indent, code folding,
 * a search panel, Ctrl+wheel zoom, go-to-line, line comment and uncomment commands, and member
 * completion. The highlighting is loaded once from an embedded XSHD resource. Each text change
 * restarts a two-second timer whose tick recomputes foldings, so folding runs only after typing
 * pauses. Typing "." or pressing Ctrl+Space resolves the symbol at the caret from the current text
 * plus the syntax trees of every registered provider, then fills a completion window from
 * CodeCompletionManager.
 */
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Folding;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using ICSharpCode.AvalonEdit.Indentation;
using ICSharpCode.AvalonEdit.Search;
using Microsoft.CodeAnalysis;
using Calrerix.Studio.Core.Code;
using Calrerix.Studio.Core.CodeEditor.IntelliSense;
using System;
using System.Xml;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Calrerix.Controls.Design;
using System.Collections.Generic;
using Keyboard = System.Windows.Input.Keyboard;
using Window = System.Windows.Window;
using System.Text;
using System.Windows.Documents;

namespace Calrerix.Studio.Core.CodeEditor
{
    public class CodeEditor : TextEditor
    {
        /// <summary>
        /// Shared by every editor instance and loaded once by the static constructor.
        /// </summary>
        private static ICSharpCode.AvalonEdit.Highlighting.IHighlightingDefinition _hilightDef;
        private FoldingManager _foldingManager;
        private CSharpFoldingStrategy _foldingStrategy;
        private DispatcherTimer _foldingUpdateTimer;
        private CompletionWindow _completionWindow;
        private SearchPanel _searchPanel;
        /// <summary>
        /// Font size treated as 100% zoom. It is static, so each new editor overwrites it with its
        /// own FontSize during construction.
        /// </summary>
        private static double _fontSize100;
        /// <summary>
        /// Sources of extra syntax trees passed to completion alongside the current text.
        /// RegisterCodeProvider keeps this list free of duplicates.
        /// </summary>
        private List<ISyntaxTreesProvider> _syntaxTreesProviders;

        /// <summary>
        /// Zoom in percent, default 100. OnZoomChanged keeps it within 20..400 and rescales
        /// FontSize.
        /// </summary>
        public static readonly DependencyProperty ZoomProperty =
            DependencyProperty.Register("Zoom", typeof(int), typeof(CodeEditor), new PropertyMetadata(100, OnZoomChanged));

        /// <summary>
        /// A missing or malformed highlighting resource is rethrown wrapped, so the type
        /// initializer fails and no CodeEditor can be created.
        /// </summary>
        static CodeEditor()
        {
            try
            {
                var stream = Application.GetResourceStream(new Uri("/Calrerix.Studio.Core;component/CodeEditor/CSharpHighlightingEx.xshd", UriKind.Relative)).Stream;
                using (var reader = new XmlTextReader(stream))
                {
                    _hilightDef = HighlightingLoader.Load(reader, ICSharpCode.AvalonEdit.Highlighting.HighlightingManager.Instance);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Hilighting strategy threw an exception!", e);
            }
        }

        public CodeEditor()
        {
            ShowLineNumbers = true;
            Options.HighlightCurrentLine = true;
            TextArea.SelectionCornerRadius = 0d;

            this.TextArea.IndentationStrategy = new BlockIndentationStrategy(this.Options);
            this.SyntaxHighlighting = _hilightDef;

            this.TextArea.TextEntering += textArea_TextEntering;
            this.TextArea.TextEntered += textArea_TextEntered;
            this.TextChanged += Editor_TextChanged;

            CommandBindings.Add(new CommandBinding(CodeEditorCommands.GotoLine, OnGotoExecuted));
            CommandBindings.Add(new CommandBinding(CodeEditorCommands.Comment, OnCommentExecuted));
            CommandBindings.Add(new CommandBinding(CodeEditorCommands.Uncomment, OnUncommentExecuted));
            CommandBindings.Add(new CommandBinding(CodeEditorCommands.CodeCompletion, OnCodeCompletion));
            InputBindings.Add(new KeyBinding(CodeEditorCommands.CodeCompletion, Key.Space, ModifierKeys.Control));

            // Captured before any zoom is applied, as the base that ApplyZoom scales.
            _fontSize100 = FontSize;

            _foldingStrategy = new CSharpFoldingStrategy();
            _foldingManager = FoldingManager.Install(this.TextArea);

            // Works as a debounce timer. Editor_TextChanged restarts it on every edit and
            // UpdateFoldings stops it, so foldings are recomputed once, two seconds after the last
            // edit.
            _foldingUpdateTimer = new DispatcherTimer();
            _foldingUpdateTimer.Interval = TimeSpan.FromSeconds(2);
            _foldingUpdateTimer.Tick += foldingUpdateTimer_Tick;

            _searchPanel = SearchPanel.Install(this.TextArea);
            _searchPanel.Effect = new DropShadowEffect()
            {
                Color = System.Windows.Media.Colors.Silver,
                Direction = 225,
                ShadowDepth = 2
            };
            _searchPanel.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Silver);
            _searchPanel.BorderThickness = new Thickness(1, 1, 0, 0);
            _searchPanel.FontFamily = new System.Windows.Media.FontFamily("Segoe UI");
            
            _syntaxTreesProviders = new List<ISyntaxTreesProvider>();
        }

        public int Zoom
        {
            get { return (int)GetValue(ZoomProperty); }
            set { SetValue(ZoomProperty, value); }
        }

        /// <summary>
        /// Clamps to 20..400. Setting 410 writes back 400, which re-enters this callback with 400
        /// and applies it. The outer call then applies 400 again, so FontSize ends at the clamped
        /// value either way.
        /// </summary>
        private static void OnZoomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            int zoom = (int)e.NewValue;

            if (zoom < 20)
                zoom = 20;

            if (zoom > 400)
                zoom = 400;

            if (zoom != (int)e.NewValue)
                ((CodeEditor)d).Zoom = zoom;

            ((CodeEditor)d).ApplyZoom(zoom);
        }

        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            // Ctrl+wheel changes zoom by 5 per wheel event, up for a positive Delta. It marks the
            // event handled so the text does not scroll; other wheel input scrolls as usual.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                ChangeZoom(e.Delta > 0);
                e.Handled = true;
            }
            else
                base.OnPreviewMouseWheel(e);
        }

        public void Find()
        {
            _searchPanel.Open();
            Dispatcher.BeginInvoke(DispatcherPriority.Input, (Action)_searchPanel.Reactivate);
        }

        /// <summary>
        /// Clamps only the lower bounds (line to 1, column to 0). It then moves the caret with an
        /// empty selection and scrolls that line into view.
        /// </summary>
        public void GotoLine(int lineNumber, int column = 0)
        {
            if (column < 0)
                column = 0;

            if (lineNumber < 1)
                lineNumber = 1;

            int offset = this.Document.GetOffset(lineNumber, column);
            Select(offset, 0);

            this.ScrollToLine(lineNumber);
        }

        public void RegisterCodeProvider(ISyntaxTreesProvider provider)
        {
            if(!_syntaxTreesProviders.Contains(provider))
                _syntaxTreesProviders.Add(provider);
        }

        private void ChangeZoom(bool? delta)
        {
            if (delta == true)
                Zoom += 5;
            else if (delta == false)
                Zoom -= 5;
            else
                Zoom = 100;
        }

        /// <summary>
        /// Example: a base size of 12 at zoom 150 gives 12 * 150 / 100 = 18.
        /// </summary>
        private void ApplyZoom(int zoom)
        {
            FontSize = _fontSize100 * zoom / 100;
        }

        private void UpdateFoldings()
        {
            _foldingUpdateTimer.Stop();

            if (_foldingStrategy != null)
                _foldingStrategy.UpdateFoldingsAsync(_foldingManager, this.Document);
        }

        /// <summary>
        /// Creates a fresh completion window on each call. For member requests it parses the whole
        /// editor text with CSharpCodeModel, adds the trees from every registered provider, and
        /// resolves the type or symbol at pos. If nothing is found it returns before Show. A token
        /// found at pos sets the window's replace range and preselects the hint with the token's
        /// text.
        /// </summary>
        private void ShowCompletionHints(bool requestObjectMember, int pos)
        {
            _completionWindow = new CompletionWindow(this.TextArea);
            _completionWindow.AllowsTransparency = true;
            _completionWindow.MaxHeight = 160;
            _completionWindow.MinWidth = 200;
            _completionWindow.SizeToContent = SizeToContent.WidthAndHeight;
            System.Windows.Controls.VirtualizingPanel.SetIsVirtualizing(_completionWindow.CompletionList.ListBox, false);

            SyntaxToken? token = null;

            if (requestObjectMember)
            {
                var model = new CSharpCodeModel(this.Text, ECodeFramework.WPF);

                List<Microsoft.CodeAnalysis.SyntaxTree> syntaxTrees = new List<SyntaxTree>();
                foreach (var st in _syntaxTreesProviders)
                    syntaxTrees.AddRange(st.GetSyntaxTrees());

                var typeOrMember = model.GetTypeOrSymbolAtPosition(pos, syntaxTrees, out token);

                if (typeOrMember == null)
                    return;

                if (token != null)
                {
                    _completionWindow.StartOffset = token.Value.SpanStart;
                    _completionWindow.EndOffset = token.Value.Span.End;
                }

                var hints = CodeCompletionManager.GetHints(typeOrMember, true);
                if (hints != null)
                {
                    foreach (var hint in hints)
                        _completionWindow.CompletionList.CompletionData.Add(hint);

                    if (token != null)
                        _completionWindow.CompletionList.SelectItem(token.Value.Text);
                }
            }

            _completionWindow.Show();
            // Clearing the field on close stops textArea_TextEntering from committing items into a
            // closed window.
            _completionWindow.Closed += (a, b) => _completionWindow = null;
            // When the window activates, the token's span is rewritten with its ValueText.
            _completionWindow.Activated += (a, b) =>
            {
                if (token != null && !token.Value.Span.IsEmpty)
                    this.TextArea.Document.Replace(token.Value.SpanStart, token.Value.Span.Length, token.Value.ValueText);
            };
        }

        #region EVENTS

        private void OnGotoExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Seeds the dialog with the caret line and uses the line count as the upper bound. The
            // caret moves only when the dialog returns true.
            var wnd = new GotoWindow(this.TextArea.Caret.Line, this.LineCount);
            wnd.Owner = Window.GetWindow(this.Parent);

            if (wnd.ShowDialog() == true)
                GotoLine(wnd.Line);
        }

        private void OnCodeCompletion(object sender, ExecutedRoutedEventArgs e)
        {
            ShowCompletionHints(true, CaretOffset);
        }

        /// <summary>
        /// Walks upward from the line holding the selection end, for as long as a line ends after
        /// the selection start. Each line's text and delimiter is prepended to a buffer, with "//"
        /// inserted before its first non-whitespace character; blank lines stay as they are. The
        /// whole run, from the first line's start through the last line's delimiter, is then
        /// replaced in one edit. For example, "  a\nb\n" becomes "  //a\n//b\n".
        /// </summary>
        private void OnCommentExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            int start = SelectionStart;
            int end = SelectionStart + SelectionLength;

            var endLine = Document.GetLineByOffset(end);
            var baseLine = endLine;
            var replText = new StringBuilder();

            while (endLine != null && endLine.EndOffset > start)
            {
                replText.Insert(0, Document.GetText(endLine.Offset, endLine.TotalLength));
                end = endLine.Offset;

                for (int i = endLine.Offset; i < endLine.EndOffset; i++)
                    if (!char.IsWhiteSpace(Document.GetCharAt(i)))
                    {
                        // At this point the buffer starts with this line's text, so the offset
                        // inside the line is also the index inside the buffer.
                        replText.Insert(i - endLine.Offset, "//");
                        break;
                    }

                endLine = endLine.PreviousLine;
            }

            Select(end, (baseLine.EndOffset + baseLine.DelimiterLength) - end);
            this.SelectedText = replText.ToString();
        }

        /// <summary>
        /// Uses the same upward walk as commenting but edits the document in place. It removes "//"
        /// only where it is a line's first non-whitespace text. Working from the bottom up leaves
        /// the offsets of the lines above unchanged. The variable end ends at the lowest removal
        /// offset, and the final selection runs from there to the end of the line holding the
        /// original selection end.
        /// </summary>
        private void OnUncommentExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            int start = SelectionStart;
            int end = SelectionStart + SelectionLength;

            var endLine = Document.GetLineByOffset(end);
            var baseLine = endLine;

            while (endLine != null && endLine.EndOffset > start)
            {
                // The i + 1 bound leaves room for the two-character read below.
                for (int i = endLine.Offset; i + 1 < endLine.EndOffset; i++)
                    if (!char.IsWhiteSpace(Document.GetCharAt(i)))
                    {
                        if (Document.GetText(i, 2) == "//")
                        {
                            Document.Remove(i, 2);
                            end = i;
                        }
                        break;
                    }

                endLine = endLine.PreviousLine;
            }

            Select(end, baseLine.EndOffset - end);
        }

        private void Editor_TextChanged(object sender, EventArgs e)
        {
            if (_foldingUpdateTimer.IsEnabled)
                _foldingUpdateTimer.Stop();

            _foldingUpdateTimer.Start();
        }

        private void foldingUpdateTimer_Tick(object sender, EventArgs e)
        {
            UpdateFoldings();
        }

        private void textArea_TextEntered(object sender, TextCompositionEventArgs e)
        {
            if (e.Text == ".")
                ShowCompletionHints(true, this.CaretOffset);
        }

        private void textArea_TextEntering(object sender, TextCompositionEventArgs e)
        {
            if (e.Text.Length > 0 && _completionWindow != null)
            {
                if (!char.IsLetterOrDigit(e.Text[0]) && e.Text[0] != '_')
                {
                    // Whenever a non-letter is typed while the completion window is open,
                    // insert the currently selected element.
                    _completionWindow.CompletionList.RequestInsertion(e);
                }
            }
        }

        #endregion
    }
}
