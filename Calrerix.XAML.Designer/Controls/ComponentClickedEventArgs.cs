/*
 * Carries a clicked ComponentItem with its Alt, Control and Shift states. The fields can be built
 * from a WPF ModifierKeys set or from three separate booleans, and handlers read them the same way
 * either way.
 */
using System;
using System.Windows.Input;

namespace Calrerix.XAML.Designer.Controls
{
    public delegate void ComponentClickedEventHandler(object sender, ComponentClickedEventArgs e);

    public class ComponentClickedEventArgs : EventArgs
    {
        public readonly ComponentItem Item;
        public readonly bool Alt;
        public readonly bool Control;
        public readonly bool Shift;

        public ComponentClickedEventArgs(ComponentItem item, ModifierKeys modifiers)
        {
            this.Item = item;
            // HasFlag tests each key alone, so Alt+Shift sets both fields and the Windows key is
            // ignored.
            this.Alt = modifiers.HasFlag(ModifierKeys.Alt);
            this.Control = modifiers.HasFlag(ModifierKeys.Control);
            this.Shift = modifiers.HasFlag(ModifierKeys.Shift);
        }

        public ComponentClickedEventArgs(ComponentItem item, bool alt, bool control, bool shift)
        {
            this.Item = item;
            this.Alt = alt;
            this.Control = control;
            this.Shift = shift;
        }
    }
}
