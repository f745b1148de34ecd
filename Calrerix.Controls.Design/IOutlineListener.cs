/*
 * Declares the callbacks a listener registered through IOutlineSource.RegisterOutlineListener
 * receives. These cover element additions, removals by index, moves between panels, branch renames
 * and a full reset.
 */
using System.Windows;
using System.Windows.Controls;

namespace Calrerix.Controls.Design
{
    public interface IOutlineListener
    {
        void ReportAdd(FrameworkElement parent, OutlineSourceInfo srcInfo);
        void ReportRemove(FrameworkElement parent, int index);
        void ReportMove(Panel oldParent, int oldIndex, Panel newParent, int newIndex);
        void ReportBranchNameChange(int index, string newName);
        void ReportReset();
    }
}
