/*
 * Event arguments that carry one Size, taken before a change, which handlers can only read through
 * OldSize.
 */
using System;
using System.Windows;

namespace Calrerix.XAML.Designer.Editors.Adorners
{
    class FinalSizeEventArgs : EventArgs
    {
        public FinalSizeEventArgs(Size oldSize)
        {
            OldSize = oldSize;
        }

        /// <summary>
        /// Старый ActualSize.
        /// </summary>
        public Size OldSize { get; private set; }
    }
}
