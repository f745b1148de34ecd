using System.Windows;

namespace Calrerix.Studio.Windows
{
    /// <summary>
    /// What SchemaMassMapWindow keeps per document between two openings: its place, size and state,
    /// the selected schema node (as a node path) and the selected control.
    /// </summary>
    public class MassMapWindowStatus
    {
        private readonly Rect _bounds;
        private readonly WindowState _state;
        private readonly string _selectedNodePath;
        private readonly FrameworkElement _selectedControl;

        /// <summary>
        /// Takes the status of an open window.
        /// </summary>
        public MassMapWindowStatus(SchemaMassMapWindow window)
        {
            // RestoreBounds keeps the normal size and place of a maximized window
            _bounds = window.WindowState == WindowState.Normal
                ? new Rect(window.Left, window.Top, window.Width, window.Height)
                : window.RestoreBounds;
            _state = window.WindowState == WindowState.Minimized ? WindowState.Normal : window.WindowState;
            _selectedNodePath = window.SelectedNodePath;
            _selectedControl = window.SelectedControl;
        }

        /// <summary>
        /// Gives a window the kept place, size and state and, if asked, the kept selection.
        /// </summary>
        public void Apply(SchemaMassMapWindow window, bool restoreSelection)
        {
            if (!_bounds.IsEmpty)
            {
                window.Left = _bounds.Left;
                window.Top = _bounds.Top;
                window.Width = _bounds.Width;
                window.Height = _bounds.Height;
            }
            window.WindowState = _state;

            if (restoreSelection)
            {
                window.SelectedNodePath = _selectedNodePath;
                if (_selectedControl != null)
                    window.SelectedControl = _selectedControl;
            }
        }
    }
}
