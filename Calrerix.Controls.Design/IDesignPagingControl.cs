/*
 * Declares callbacks that take the index of a page that was added or removed.
 */
namespace Calrerix.Controls.Design
{
    public interface IDesignPagingControl
    {
        void OnPageAdded(int pageIndex);
        void OnPageRemoved(int pageIndex);
    }
}
