/*
 * Declares routed commands owned by the CodeEditor type. GotoLine is bound to Ctrl+G and
 * CodeCompletion to Ctrl+Space.
 */
using System.Windows.Input;
using ICSharpCode.AvalonEdit;

namespace Calrerix.Studio.Core.CodeEditor
{
  public static class CodeEditorCommands
  {
    public static RoutedCommand GotoLine = new RoutedCommand("GotoLine", typeof(CodeEditor),
      new InputGestureCollection() { new KeyGesture(Key.G, ModifierKeys.Control) });

    /// <summary>
    /// Comment and Uncomment have no default key gestures, so they must be bound or invoked
    /// elsewhere.
    /// </summary>
    public static readonly RoutedCommand Comment = new RoutedCommand("Comment", typeof(CodeEditor));
    public static readonly RoutedCommand Uncomment = new RoutedCommand("Uncomment", typeof(CodeEditor));

    public static RoutedCommand CodeCompletion = new RoutedCommand("CodeCompletion", typeof(CodeEditor),
      new InputGestureCollection() { new KeyGesture(Key.Space, ModifierKeys.Control)});
  }
}
