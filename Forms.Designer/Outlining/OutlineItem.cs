using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Calrerix.Controls.Design;
using Calrerix.Studio.Core.Designers;

namespace Calrerix.Studio.Outlining
{
    /// <summary>
    /// One node of the document outline: the form (root), a page, a designer layer or a control.
    /// An item either stands for an element (Element) or, for pages and named panels, only for the
    /// panel holding its children (ParentElement). The children are read from that panel or, for a
    /// container control, from its designer layers when the item is created; later changes come
    /// from the outline source's reports.
    /// </summary>
    public class OutlineItem : ISelectableTreeNode, INotifyPropertyChanged
    {
        #region Fields

        // Calrerix.XAML.Designer.Editors.GridLayer, the grid lines the form designers put first into a design panel
        private const string GridLayerTypeName = "Calrerix.XAML.Designer.Editors.GridLayer";

        private string _name;
        private bool _elementIsVisible;
        private bool _isSelected;

        #endregion

        #region Construction

        /// <summary>
        /// Creates an item and the items of the element's (or panel's) children.
        /// </summary>
        /// <param name="element">The element the item stands for, or null for the form, a page or a named panel.</param>
        /// <param name="parent">The parent item, or null for the root.</param>
        /// <param name="name">The text shown, or null to show the element's name.</param>
        /// <param name="panel">The panel holding the item's children when there is no element.</param>
        /// <param name="showShapeIcon">Whether the item is a control below a panel; the outline template shows no shape icon, so it is not kept.</param>
        public OutlineItem(FrameworkElement element, OutlineItem parent, string name, Panel panel, bool showShapeIcon)
        {
            Element = element;
            Parent = parent;
            // an element lives in the panel of its parent branch: the parent's own panel element, or the panel a page stands for
            ParentElement = (FrameworkElement)panel ?? (parent == null ? null : (parent.Element as Panel ?? parent.ParentElement));
            _name = name ?? GetElementName(element);
            _elementIsVisible = element == null || element.Visibility != Visibility.Collapsed;
            Children = new ObservableCollection<OutlineItem>();

            if (element is IDesignControlsContainer container)
            {
                var layers = container.GetAllDesignerLayers();
                if (layers != null)
                {
                    foreach (var layer in layers)
                        Children.Add(new OutlineItem(layer, this, null, null, false));
                }
            }
            else
            {
                var childPanel = element == null ? panel : element as Panel;
                if (childPanel != null)
                {
                    // the designers' grid layer is not part of the outline (their reports leave it out of the indexes too)
                    foreach (var child in childPanel.Children.OfType<FrameworkElement>().Where(c => c.GetType().FullName != GridLayerTypeName))
                        Children.Add(new OutlineItem(child, this, null, null, true));
                }
            }
        }

        /// <summary>
        /// Builds the outline of a source: its root item with one branch per page.
        /// </summary>
        public static OutlineItem CreateRoot(IOutlineSource source)
        {
            var rootInfo = source.GetOutlineSourceRoot();
            var root = new OutlineItem(rootInfo.Element, null, rootInfo.Name, rootInfo.Panel, false);
            var children = source.GetOutlineSourceChildren();
            if (children != null)
            {
                foreach (var info in children)
                    root.Children.Add(new OutlineItem(info.Element, root, info.Name, info.Panel, false));
            }
            return root;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the element the item stands for (null for the form, pages and named panels).
        /// </summary>
        public FrameworkElement Element { get; }

        /// <summary>
        /// Gets the panel the element lives in, or, without an element, the panel holding the item's children.
        /// </summary>
        public FrameworkElement ParentElement { get; }

        /// <summary>
        /// Gets the parent item (null for the root).
        /// </summary>
        public OutlineItem Parent { get; }

        /// <summary>
        /// Gets the child items.
        /// </summary>
        public ObservableCollection<OutlineItem> Children { get; }

        /// <summary>
        /// Gets or sets the text shown.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the element is shown in the designer.
        /// </summary>
        public bool ElementIsVisible
        {
            get { return _elementIsVisible; }
            set
            {
                if (_elementIsVisible != value)
                {
                    _elementIsVisible = value;
                    OnPropertyChanged(nameof(ElementIsVisible));
                }
            }
        }

        /// <summary>
        /// Gets whether the item can be hidden: only items that stand for an element.
        /// </summary>
        public bool CanHide
        {
            get { return Element != null; }
        }

        #endregion

        #region ISelectableTreeNode

        /// <summary>
        /// Gets or sets whether the item is selected in the tree.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }

        string ISelectableTreeNode.NodeName
        {
            get { return Name; }
        }

        // outline items are never dragged between branches, so they have no branch parent
        ISelectableTreeBranch ISelectableTreeNode.ParentNode
        {
            get { return null; }
        }

        ISelectableTreeNode ISelectableTreeNode.Clone()
        {
            return new OutlineItem(Element, Parent, Name, Element == null ? ParentElement as Panel : null, false);
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        private static string GetElementName(FrameworkElement element)
        {
            if (element == null)
                return string.Empty;
            return string.IsNullOrEmpty(element.Name) ? element.GetType().Name : element.Name;
        }
    }
}
