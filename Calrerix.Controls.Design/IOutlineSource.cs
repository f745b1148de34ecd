/*
 * Declares a provider of an outline tree. Callers read a root entry and its child entries as
 * OutlineSourceInfo, register a listener for later changes, and ask the source to focus or hide a
 * given element.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;


namespace Calrerix.Controls.Design
{
    public interface IOutlineSource
    {
        OutlineSourceInfo GetOutlineSourceRoot();
        IEnumerable<OutlineSourceInfo> GetOutlineSourceChildren();
        void RegisterOutlineListener(IOutlineListener changesListener);
        void OutlineFocusControl(int PageIndex, Panel parent, FrameworkElement element);
        void OutlineHideControl(FrameworkElement element, bool show);
    }
}
