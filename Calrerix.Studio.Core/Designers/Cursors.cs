/*
 * Provides custom design-area cursors. Each cursor is created from embedded resource bytes on
 * first access, then cached in a static field. DragMulti reads and fills the same cache field as
 * DragCopy, so both return one shared cursor instance.
 */
using System.Windows;

namespace Calrerix.Studio.Core.Designers
{
    /// <summary>
    /// Custom cursors for design area.
    /// </summary>
    public static class Cursors
    {
        public static System.Windows.Input.Cursor Drag
        {
            get
            {
                if (_Drag == null)
                {
                    _Drag = LoadCursor(Calrerix.Studio.Core.Properties.Resources.CursorDrag);
                }
                return _Drag;
            }
        }
        /// <summary>
        /// This is a public cache field, so assigning it directly replaces the cursor that Drag
        /// returns.
        /// </summary>
        public static System.Windows.Input.Cursor _Drag;

        public static System.Windows.Input.Cursor DragCopy
        {
            get
            {
                if (_DragCopy == null)
                {
                    _DragCopy = LoadCursor(Calrerix.Studio.Core.Properties.Resources.CursorDragCopy);
                }
                return _DragCopy;
            }
        }
        public static System.Windows.Input.Cursor _DragCopy;

        public static System.Windows.Input.Cursor DragMulti
        {
            get
            {
                if (_DragCopy == null)
                {
                    _DragCopy = LoadCursor(Calrerix.Studio.Core.Properties.Resources.CursorDragCopy);
                }
                return _DragCopy;
            }
        }

        private static System.Windows.Input.Cursor LoadCursor(byte[] cursorData)
        {
            // The Cursor constructor parses the cursor data from a memory stream wrapping the
            // resource bytes.
            return new System.Windows.Input.Cursor(new System.IO.MemoryStream(cursorData));
        }
    }
}
