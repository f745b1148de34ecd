using System.Linq;

using System.Windows;
using System.Windows.Input;

namespace Calrerix.Studio.Core.CodeEditor
{
    /// <summary>
    /// Provides a set of commonly used commands
    /// </summary>
    public static class CodeCommands
    {
        public static RoutedCommand GotoLine = new RoutedCommand("GotoLine", typeof(Editor), new InputGestureCollection{
            new KeyGesture(Key.G, ModifierKeys.Control)
        });

        /// <summary>Comments out the selected text.</summary>
        public static readonly RoutedCommand Comment = new RoutedCommand("Comment", typeof(Editor));

        /// <summary>Removes the comment characters from the selected text.</summary>
        public static readonly RoutedCommand Uncomment = new RoutedCommand("Uncomment", typeof(Editor));
    }
}
