/*
 * A tree view item that hands its DragItemElementName and its TemplateApplied subscribers down to
 * each child container it generates, so a whole subtree shares them. It raises TemplateApplied
 * after its own template is applied.
 */
using System.Windows;
using System.Windows.Controls;

namespace Calrerix.Studio.Core.Controls
{
    public class ExtendedTreeViewItem : TreeViewItem
    {
        #region DragItemElementName

        /// <summary>
        /// Drag and drop item element name property.
        /// </summary>
        public static readonly DependencyProperty DragItemElementNameProperty = DependencyProperty.Register(
                "DragItemElementName", typeof(string), typeof(ExtendedTreeViewItem), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the drag and drop item element name.
        /// </summary>
        public string DragItemElementName
        {
            get { return (string)GetValue(DragItemElementNameProperty); }
            set { SetValue(DragItemElementNameProperty, value); }
        }

        #endregion // DragItemElementName

        public event RoutedEventHandler TemplateApplied;

        protected override DependencyObject GetContainerForItemOverride()
        {
            var result = new ExtendedTreeViewItem() { DragItemElementName = this.DragItemElementName };
            // Adds the delegate as it is now. Handlers attached to the parent later do not reach
            // children already created, and a null delegate adds nothing.
            result.TemplateApplied += this.TemplateApplied;
            return result;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (TemplateApplied != null)
            {
                // Handlers receive null event arguments and must not read from them.
                TemplateApplied(this, null);
            }
        }
    }
}
