/*
 * Reads WPF Window's private _showingAsDialog field by reflection to tell whether ShowDialog
 * opened the window; returns null when that field isn't found.
 */
using System.Windows;
using System.Reflection;

namespace Calrerix.Studio
{
    static class WindowExtensions
    {
        public static bool? IsModal(this Window window)
        {
            FieldInfo fi = typeof(Window).GetField("_showingAsDialog", BindingFlags.NonPublic | BindingFlags.Instance);
            if (fi != null)
            {
                return (bool)fi.GetValue(window);
            }

            return null;
        }

    }
}
