/*
 * Routed event arguments carrying a session data key and its action, both settable only inside
 * this class.
 */
using System.Windows;

namespace Calrerix.Forms.Silverlight.Render.Interfaces
{
    public class SessionDataChangedEventArgs : RoutedEventArgs
    {
        public string Key { get; private set; }
        public SessionDataAction Action { get; private set; }

        public SessionDataChangedEventArgs()
        {
        }
    }
}
