/*
 * A window type whose static WriteLine accepts text and discards it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Calrerix.Studio.Core.Debugging
{
    public class DebugWindow : Window
    {
        public static void WriteLine(string text)
        {
        }
    }
}
