/*
 * Walks the designer's element tree around one wrapped element, treating both plain WPF panels and
 * design containers as nodes that have children. Wrap classifies the element, and the child and
 * sibling methods locate neighbours by position. FindParent and WrapParent climb upward through
 * container ancestors, never past the search-stop element given to the constructor. FindParent
 * caches the parent it finds in _parent, which IsParentStop, Parent and WrapParent read
 * afterwards, so those reflect the most recent parent lookup.
 */
using Calrerix.Controls.Design;
using Calrerix.Forms.Silverlight.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Calrerix.XAML.Designer.Editors
{
    internal class PanelWrapper
    {
        private FrameworkElement _element;
        private Panel _panel;
        private IDesignControlsContainer _container;

        private FrameworkElement _parent;
        private readonly FrameworkElement _parentSearchStop;

        public bool IsContainerOrPanel => _panel != null || _container != null;
        public bool IsContainer => _container != null;
        public bool IsPanel => _panel != null;
        public bool IsParentStop => _parent == _parentSearchStop;

        public FrameworkElement Element => _element;

        /// <summary>
        /// The panel's children take precedence here when the element is both a Panel and a
        /// container, whereas GetNextChild, GetPrevChild and IndexOf check the container first.
        /// </summary>
        public FrameworkElement FirstChild
        {
            get
            {
                if (_panel != null)
                    return _panel.Children.Cast<FrameworkElement>().FirstOrDefault();
                else if (_container != null)
                    return _container.EnumerateElements().FirstOrDefault();
                else
                    return null;
            }
        }

        public FrameworkElement LastChild
        {
            get
            {
                if (_panel != null)
                    return _panel.Children.Cast<FrameworkElement>().LastOrDefault();
                else if (_container != null)
                    return _container.EnumerateElements().LastOrDefault();
                else
                    return null;
            }
        }

        public FrameworkElement Parent => _parent;

        public PanelWrapper(FrameworkElement wrappedElement, FrameworkElement parentSearchStop)
        {
            _parentSearchStop = parentSearchStop;
            Wrap(wrappedElement);
        }

        public FrameworkElement GetNextChild()
        {
            IEnumerable<FrameworkElement> children = null;
            if (_container != null)
                children = _container.EnumerateElements();
            else if (_panel != null)
                children = _panel.Children.Cast<FrameworkElement>();
            else
                //not a container or panel
                return null;

            // Looks up the wrapped element itself within this child sequence. When it is absent
            // the result is null, and ElementAtOrDefault also yields null past the last child or,
            // in GetPrevChild, before the first.
            var ix = GetIndexOf(children, _element);
            if (ix < 0)
                return null;
            return children.ElementAtOrDefault(ix + 1);
        }

        public FrameworkElement GetPrevChild()
        {
            IEnumerable<FrameworkElement> children = null;
            if (_container != null)
                children = _container.EnumerateElements();
            else if (_panel != null)
                children = _panel.Children.Cast<FrameworkElement>();
            else
                //not a container or panel
                return null;

            var ix = GetIndexOf(children, _element);
            if (ix < 0)
                return null;
            return children.ElementAtOrDefault(ix - 1);
        }

        public FrameworkElement GetNextSibling()
        {
            // Siblings come from the Panel of the parent info, which is either the direct parent
            // panel or the parent container's active designer layer. A container without such a
            // layer gives no siblings.
            var parentPanel = FindParent();
            if (parentPanel.Panel != null)
            {
                var ix = parentPanel.Panel.Children.IndexOf(_element);
                // The upper bound guarantees a following child exists: with three children and the
                // element at index 2, null is returned.
                if (ix >= 0 && ix < parentPanel.Panel.Children.Count - 1)
                {
                    return parentPanel.Panel.Children.Cast<FrameworkElement>().ElementAtOrDefault(ix + 1);
                }
            }
            return null;
        }

        public FrameworkElement GetPrevSibling()
        {
            var parentPanel = FindParent();
            if (parentPanel.Panel != null)
            {
                var ix = parentPanel.Panel.Children.IndexOf(_element);
                if (ix > 0)
                {
                    return parentPanel.Panel.Children.Cast<FrameworkElement>().ElementAtOrDefault(ix - 1);
                }
            }
            return null;
        }

        public FrameworkElement FindLastControl()
        {
            if (IsContainerOrPanel)
            {
                var last = this.LastChild;
                // Descends repeatedly into the last child. For a panel ending in a container whose
                // last item is a button, the button is returned. An empty nested container or
                // panel is returned itself, and a wrapper with no children returns null.
                while (last != null)
                {
                    if (last is IDesignControlsContainer container)
                    {
                        last = container.EnumerateElements().LastOrDefault();
                        if (last == null)
                            return container as FrameworkElement;
                    }
                    else if (last is Panel panel)
                    {
                        last = panel.Children.Cast<FrameworkElement>().LastOrDefault();
                        if (last == null)
                            return panel;
                    }
                    else
                    {
                        return last;
                    }
                }
            }

            return null;
        }

        public int IndexOf(FrameworkElement childElement)
        {
            if (_container != null)
                return GetIndexOf(_container.EnumerateElements(), childElement);

            if (_panel != null)
                return GetIndexOf(_panel.Children.Cast<FrameworkElement>(), childElement);

            return -1;
        }

        public void Wrap(FrameworkElement wrappedElement)
        {
            // Rewrapping the same element does nothing. Otherwise both casts are redone, so an
            // element can count as a panel and a container at once.
            if (wrappedElement != _element)
            {
                _element = wrappedElement;
                _container = wrappedElement as IDesignControlsContainer;
                _panel = wrappedElement as Panel;
            }
        }

        public void WrapParent()
        {
            // The cached parent is reused unless there is none or it became the wrapped element
            // after a previous WrapParent. In that case FindParent searches again from the current
            // element.
            if (_parent == null || _parent == _element)
            {
                var info = FindParent();
                _parent = info?.ContainerElement ?? info.Panel;
            }
            Wrap(_parent);
        }


        internal static IDesignControlsContainer FindParentContainer(FrameworkElement reference)
        {
            // Without an explicit stop, the nearest NDFormPage ancestor found by VisualTreeWalker
            // bounds the search.
            var root = VisualTreeWalker.FindParent<NDFormPage>(reference);
            return FindParentContainer(reference, root);
        }

        internal static IDesignControlsContainer FindParentContainer(FrameworkElement reference, FrameworkElement parentStop)
        {
            if (reference == null)
                throw new ArgumentNullException(nameof(reference));

            // The logical parent is tried first, and the visual parent only when there is none.
            var parent = reference.Parent as FrameworkElement;
            if (parent == null)
                parent = VisualTreeHelper.GetParent(reference) as FrameworkElement;

            if (parent == null)
                return null;

            // Reaching the stop ends the search with null before the stop itself is tested, so the
            // stop element is never returned as a container.
            if (parentStop != null && parent == parentStop)
                return null;

            if (parent is IDesignControlsContainer container)
                return container;

            return FindParentContainer(parent, parentStop);
        }

        internal ContainerPanelInfo FindParent()
        {
            // This assignment overwrites the cached parent on every call, which is why sibling
            // lookups also change Parent and IsParentStop.
            _parent = FindParentContainer(_element, _parentSearchStop) as FrameworkElement;

            if (_parent == null)
            {
                // Without a container ancestor, only the direct logical parent is considered, and
                // it is used only if it is a Panel.
                var parentPanel = _element.Parent as Panel;
                if (parentPanel != null)
                {
                    //no container, but has parent panel
                    _parent = parentPanel;
                    return new ContainerPanelInfo(null, parentPanel, null);
                }
            }

            var ndContainer = _parent as IDesignControlsContainer;
            // When neither a container nor a parent panel was found, this yields an info whose
            // parts are all null rather than null itself.
            return new ContainerPanelInfo(ndContainer, ndContainer?.GetActiveDesignerLayer(), null);
        }

        private static int GetIndexOf(IEnumerable<FrameworkElement> elements, FrameworkElement child)
        {
            // Linear search by reference equality, returning -1 when the child is absent.
            var ix = 0;
            foreach (var element in elements)
            {
                if (element == child)
                    return ix;
                ix++;
            }
            return -1;
        }
    }
}
