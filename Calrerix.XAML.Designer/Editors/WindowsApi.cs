using System.Runtime.InteropServices;

namespace Calrerix.XAML.Designer.Editors
{
    /// <summary>
    /// Windows API used by the designers (the studio keeps its own, internal copy).
    /// </summary>
    internal static class WindowsApi
    {
        /// <summary>
        /// Returns the system double-click interval in milliseconds.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetDoubleClickTime", ExactSpelling = true, CharSet = CharSet.Auto)]
        public static extern int GetDoubleClickTime();
    }
}
