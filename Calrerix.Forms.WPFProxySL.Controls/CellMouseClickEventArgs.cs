/*
 * Carries the RowCell that a mouse button event refers to, and passes the mouse, timestamp, button
 * and optional stylus on to MouseButtonEventArgs.
 */
using System.Windows.Input;

namespace Calrerix.Forms.Silverlight.Controls
{
    public class CellMouseClickEventArgs : MouseButtonEventArgs
    {
        public readonly RowCell Cell;

        public CellMouseClickEventArgs(RowCell cell, MouseDevice mouse, int timestamp, MouseButton button, StylusDevice stylusDevice = null)
            : base(mouse, timestamp, button, stylusDevice)
        {
            Cell = cell;
        }
    } // end class CellMouseClickEventArgs
} // end ns
