/*
 * Limits top-level tree items to the width of the tree's visible scroll area. The tree passes
 * itself to each container it makes, and each container finds the named scroll viewer in the
 * tree's template.
 */
using Calrerix.Studio.Core.Controls;
using System.Windows;
using System.Windows.Controls;

namespace Calrerix.Studio.Controls
{
    public class WidthTreeView : ExtendedTreeView
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new WidthTreeViewItem(this);
        }
    }

    public class WidthTreeViewItem : TreeViewItem
    {
        WidthTreeView _tree;
        ScrollViewer _scroll;
        internal WidthTreeViewItem(WidthTreeView tree)
        {
            _tree = tree;
            // This lookup runs once per container, so the tree's template must already hold this
            // scroll viewer when containers are created.
            _scroll = (ScrollViewer)_tree.Template.FindName("_tv_scrollviewer_", _tree);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // The viewport width replaces the offered width, so content is measured to fit the
            // visible area.
            constraint.Width = _scroll.ViewportWidth;
            return base.MeasureOverride(constraint);
        }
        protected override DependencyObject GetContainerForItemOverride()
        {
            // Nested items get a plain base container, so only top-level items are width-limited.
            return base.GetContainerForItemOverride();
        }
    }
}
