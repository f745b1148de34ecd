/*
 * Extends the AvalonEdit text editor with C# highlighting, block indentation, code folding, a
 * styled search panel, Ctrl+wheel zoom, and goto, comment and uncomment commands. The highlighting
 * definition is loaded once from an embedded XSHD resource and shared by every instance. Each text
 * change restarts a two-second timer, and its tick recomputes the foldings, so folding runs only
 * after edits pause. Zoom is a dependency property coerced to 20–400 percent, and its change
 * handler scales the font size captured at construction. Typing "." opens a completion window, and
 * typing a non-letter-or-digit while it is open inserts the selected entry.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.IO;
using System.Xml;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using System.Windows.Threading;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Folding;
using ICSharpCode.AvalonEdit.Search;

namespace Calrerix.Studio.Core.CodeEditor
{
	public class Editor : ICSharpCode.AvalonEdit.TextEditor
	{
		#region Data
		/// <summary>
		/// Static, so the static constructor loads it once and every editor reuses it.
		/// </summary>
		static ICSharpCode.AvalonEdit.Highlighting.IHighlightingDefinition _hilightDef;
		ICSharpCode.AvalonEdit.Folding.FoldingManager _foldingManager;
		CSharpFoldingStrategy      _foldingStrategy;
		DispatcherTimer            _foldingUpdateTimer;
		CompletionWindow           _completionWindow;
		SearchPanel                _searchPanel;

		/// <summary>
		/// Font size at 100% zoom, which ApplyZoom scales from. Because it is static and each
		/// constructor overwrites it, all editors use the FontSize of the most recently constructed
		/// one.
		/// </summary>
		static double _fontSize100;

		/// <summary>
		/// Defaults to 100; CoerceZoom clamps every value before OnZoomChanged sees it.
		/// </summary>
		public static readonly DependencyProperty
		ZoomProperty = DependencyProperty.Register("Zoom", typeof(int), typeof(Editor), new PropertyMetadata(100, OnZoomChanged, CoerceZoom));
		#endregion

		#region Constructors
		/// <summary>
		/// Any load failure is rethrown wrapped with the original as inner exception; since this is
		/// a static constructor, it surfaces as a TypeInitializationException on first use of
		/// Editor.
		/// </summary>
		static Editor()
		{
			try
			{
				Uri xshd = new Uri("/Calrerix.Studio.Core;component/CodeEditor/CSharpHighlighting.xshd", UriKind.Relative);
				var stream = Application.GetResourceStream(xshd);
				using (XmlTextReader reader = new XmlTextReader(stream.Stream))
				{
					_hilightDef = ICSharpCode.AvalonEdit.Highlighting.Xshd.HighlightingLoader.Load(reader, ICSharpCode.AvalonEdit.Highlighting.HighlightingManager.Instance);
				}
			}
			catch(Exception e)
			{
				throw new Exception("Hilighting strategy threw an exception!", e);
			}
		}

		public Editor()
		{
			ShowLineNumbers                 = true;
			this.Options.HighlightCurrentLine = true;
			TextArea.SelectionCornerRadius  = 0;
			TextArea.IndentationStrategy    = new BlockIndentationStrategy(Options);

			SyntaxHighlighting = _hilightDef;

			// TextArea event handlers
			TextArea.TextEntering += textArea_TextEntering;
			TextArea.TextEntered  += textArea_TextEntered;

			// Text change handler
			TextChanged           += Editor_TextChanged;
			
			// Command hanlers
			CommandBindings.Add(new CommandBinding(CodeCommands.GotoLine, OnGotoExecuted));
			CommandBindings.Add(new CommandBinding(CodeCommands.Comment, OnCommentExecuted));
			CommandBindings.Add(new CommandBinding(CodeCommands.Uncomment, OnUncommentExecuted));

			// Read before any zoom is applied, so it holds the unscaled size.
			_fontSize100 = this.FontSize;

			_foldingStrategy      = new CSharpFoldingStrategy();
			_foldingManager       = ICSharpCode.AvalonEdit.Folding.FoldingManager.Install(this.TextArea);
			// Not started here; Editor_TextChanged starts it on the first edit.
			_foldingUpdateTimer   = new DispatcherTimer();
			_foldingUpdateTimer.Interval = TimeSpan.FromSeconds(2);
			_foldingUpdateTimer.Tick    += foldingUpdateTimer_Tick;

			// Style search panel
			_searchPanel = SearchPanel.Install(this.TextArea);
			_searchPanel.Effect = new DropShadowEffect() { Color = Colors.Silver, Direction = 225, ShadowDepth = 2 };
			_searchPanel.BorderBrush = new SolidColorBrush(Colors.Silver);
			_searchPanel.BorderThickness = new Thickness(1, 1, 0, 0);
			_searchPanel.FontFamily = new System.Windows.Media.FontFamily("Segoe UI");
		}
		#endregion

		#region Public Properties
		public int Zoom
		{
			get { return (int)base.GetValue(ZoomProperty); }
			set { SetValue(ZoomProperty, value); }
		}

		/// <summary>
		/// The 20/400 bounds repeat CoerceZoom, so ApplyZoom always receives a value in range.
		/// </summary>
		static void OnZoomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			int zoom = (int)e.NewValue;
			if(zoom < 20) zoom   = 20;
			if(zoom > 400) zoom = 400;
			var editor = (Editor)d;
			editor.ApplyZoom(zoom);
		}

		static object CoerceZoom(DependencyObject d, object value)
		{
			// For example, 500 becomes 400 and 10 becomes 20, so stepping past a limit leaves Zoom
			// at that limit.
			return Math.Max(20, Math.Min(400, (int)value));
		}
		#endregion

		#region Public Methods
		protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
		{
			// Exact equality means only Ctrl alone zooms; Ctrl+Shift scrolling falls through to
			// normal scrolling.
			if(Keyboard.Modifiers == ModifierKeys.Control)
			{
				// Wheel up (positive Delta) zooms in by 5, anything else zooms out; null is never
				// passed from here.
				ChangeZoom(e.Delta > 0);
				e.Handled = true;
			}
			else
				base.OnPreviewMouseWheel(e);
		}
		/// <summary>
		/// Inicializar ventana de busqueda.
		/// </summary>
		public void Find()
		{
			_searchPanel.Open();
			// Deferred to Input priority so the reactivation runs after Open has returned.
			Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(_searchPanel.Reactivate));
		}

		/// <summary>
		/// Negative columns and lines below 1 are clamped, then the caret moves with an empty
		/// selection and the view scrolls to the line.
		/// </summary>
		public void GotoLine(int lineNumber, int column = 0)
		{
			if(column < 0)     column = 0;
			if(lineNumber < 1) lineNumber = 1;
			var offset = Document.GetOffset(lineNumber, column);
			Select(offset, 0);
			ScrollToLine(lineNumber);
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// true adds 5, false subtracts 5, null resets to 100; for example 100 becomes 105, and 400
		/// plus 5 is coerced back to 400.
		/// </summary>
		void ChangeZoom(bool? delta)
		{
			if(delta == true)
			{
				this.Zoom += 5;
			}
			else if(delta == false)
			{
				this.Zoom -= 5;
			}
			else
			{
				this.Zoom = 100;
			}
		}

		void ApplyZoom(int zoom)
		{
			// For example, a base of 12 at zoom 150 gives 12 * 150 / 100 = 18.
			FontSize = _fontSize100 * zoom / 100.0;
		}
    
		void UpdateFoldings()
		{
			// Stopping makes each burst of edits trigger one folding pass until the next text
			// change restarts the timer.
			_foldingUpdateTimer.Stop();
      if(_foldingStrategy != null)
			{
				_foldingStrategy.UpdateFoldingsAsync(_foldingManager, this.Document);
			}
		}
		#endregion

		#region Events
		void OnGotoExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			// The dialog receives the current caret line and the total line count.
			GotoWindow gotoWindow  = new GotoWindow(this.TextArea.Caret.Line, this.LineCount);
			gotoWindow.Owner       = System.Windows.Window.GetWindow(this.Parent);
			var gotoResult         = gotoWindow.ShowDialog();
			if(gotoResult == true)
			{
				GotoLine(gotoWindow.Line, 0);
			}
		}

		/// <summary>
		/// Works from the line holding the selection end upward, rebuilding each line with "//"
		/// placed before its first non-whitespace character, then replaces the whole span in one
		/// edit. For example, "  a" and "b" become "  //a" and "//b"; whitespace-only lines stay
		/// unchanged.
		/// </summary>
		void OnCommentExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			int selStart     = this.SelectionStart;
			int selEnd       = selStart + this.SelectionLength;
			DocumentLine end = this.Document.GetLineByOffset(selEnd);
			DocumentLine endLine = end;

			StringBuilder res    = new StringBuilder();
			// Stops at the first line ending at or before the selection start, so only lines
			// touched by the selection are processed.
			while(end != null && end.EndOffset > selStart)
			{
				// Lines are prepended because they are visited bottom-up; TotalLength includes the
				// delimiter, so line breaks are preserved.
				res.Insert(0, this.Document.GetText(end.Offset, end.TotalLength));
				selEnd = end.Offset;
				for(int offset = end.Offset; offset < end.EndOffset; offset++)
				{
					if(!Char.IsWhiteSpace(this.Document.GetCharAt(offset)))
					{
						// res currently begins with this line, so the in-line index is also the
						// index in res.
						res.Insert(offset - end.Offset, "//");
						break;
					}
				}
				end = end.PreviousLine;
			}
			// selEnd now holds the start of the topmost processed line, so the selection spans
			// whole lines through the end line's delimiter.
			this.Select(selEnd, endLine.EndOffset + endLine.DelimiterLength - selEnd);
			this.SelectedText = res.ToString();
		}

		/// <summary>
		/// Removes the first "//" found in each selected line's leading whitespace. Lines are
		/// edited bottom-up, so removals never shift the offsets of lines still to be visited.
		/// </summary>
		void OnUncommentExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			int selStart     = this.SelectionStart;
			int selEnd       = selStart + this.SelectionLength;
			DocumentLine end = this.Document.GetLineByOffset(selEnd);
			DocumentLine endLine = end;

			while(end != null && end.EndOffset > selStart)
			{
				// Stopping one short of EndOffset keeps the two-character read inside the line.
				for(int offset = end.Offset; offset < end.EndOffset - 1; offset++)
				{
					string text = this.Document.GetText(offset, 2);
					if(text == "//")
					{
						this.Document.Remove(offset, 2);
						// Ends as the offset of the topmost removal; if nothing was removed it
						// remains the original selection end.
						selEnd = offset;
						break;
					}
					if(!Char.IsWhiteSpace(this.Document.GetCharAt(offset)))
						break;
				}
				end = end.PreviousLine;
			}

			this.Select(selEnd, endLine.EndOffset - selEnd);
		}

		void Editor_TextChanged(object sender, EventArgs e)
		{
			// Stopping before starting makes the two seconds count from the latest change.
			if(_foldingUpdateTimer.IsEnabled)
			{
				_foldingUpdateTimer.Stop();
			}
			_foldingUpdateTimer.Start();
		}

		private void textArea_TextEntered(object sender, TextCompositionEventArgs e)
		{
			if(e.Text == ".")
			{
				_completionWindow              = new CompletionWindow(TextArea);
				_completionWindow.AllowsTransparency = true;
				IList<ICompletionData> list          = _completionWindow.CompletionList.CompletionData;
				_completionWindow.Show();
				// Clearing the field on close stops textArea_TextEntering from forwarding
				// keystrokes to a closed window.
				_completionWindow.Closed += (object s, EventArgs args) =>
				{
					_completionWindow = null;
				};
			}
		}

		private void textArea_TextEntering(object sender, TextCompositionEventArgs e)
		{
			if(e.Text.Length > 0 && _completionWindow != null)
			{
				// For example, typing "(" inserts the selected item and then the "(" itself,
				// because e.Handled stays false.
				if(!char.IsLetterOrDigit(e.Text[0]))
				{
					// Whenever a non-letter is typed while the completion window is open,
					// insert the currently selected element.
					_completionWindow.CompletionList.RequestInsertion(e);
				}
			}
			// Do not set e.Handled=true.
			// We still want to insert the character that was typed.
		}

		/// <summary>
		/// Only path that starts a folding update.
		/// </summary>
		void foldingUpdateTimer_Tick(object sender, EventArgs e)
		{
			UpdateFoldings();
		}
		#endregion

	}
}
