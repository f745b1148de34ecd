/*
 * Declares a native user32 call that returns the system double-click interval in milliseconds.
 */
using System.Runtime.InteropServices;

namespace Calrerix.Studio
{
    internal static class WindowsApi
    {
        [DllImport("user32.dll", EntryPoint = "GetDoubleClickTime", ExactSpelling = true, CharSet = CharSet.Auto)]
        public static extern int GetDoubleClickTime();
    }
}
