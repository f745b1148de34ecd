/*
 * Declares a component set up with a virtual parent element and an owning tab document, which then
 * exposes that parent.
 */
using System.Windows;

namespace Calrerix.Controls.Design
{
    public interface IDesignerComponent
    {
        FrameworkElement VirtualParent { get; }
        void InitComponent(FrameworkElement virtualParent, IParentTabDocument tabDoc);
    }
}
