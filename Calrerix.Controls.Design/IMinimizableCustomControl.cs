using System;

namespace Calrerix.Controls.Design
{
    /// <summary>
    /// Interface for defining a control that can be placed into minimized state
    /// </summary>
    public interface IMinimizableCustomControl
    {
        bool CanMinimize { get; }
        bool IsMinimized { get; set; }

        event EventHandler IsMinimizedChanged;
    }
}
