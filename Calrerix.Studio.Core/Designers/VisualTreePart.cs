/*
 * Describes one designer element's neighbours (parent, first and last child, previous and next
 * sibling) and walks the designer tree in depth-first pre-order from it. Each step builds a fresh
 * part for the target element, and its Build works out those neighbours. Children and siblings
 * come from a Panel or from a design container's active designer layer. MoveNext and MovePrev
 * never step up into the root panel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Calrerix.Controls.Design;

namespace Calrerix.Studio.Core.Designers
{
	public class VisualTreePart
	{
		Panel _root;
		FrameworkElement _element;
		FrameworkElement _parent;
		FrameworkElement _child1;
		FrameworkElement _childZ;
		FrameworkElement _prev;
		FrameworkElement _next;

		public FrameworkElement Element    { get { return _element; } }
		public FrameworkElement Parent     { get { return _parent; } }
		public FrameworkElement PrevSibling { get { return _prev; } }
		public FrameworkElement NextSibling { get { return _next; } }
		public FrameworkElement FirstChild { get { return _child1; } }
		public FrameworkElement LastChild  { get { return _childZ; } }


		public VisualTreePart(FrameworkElement element, Panel treeRoot)
		{
			_root = treeRoot;
			_element = element;

			Build();
		}

		/// <summary>
		/// The order is the first child, else the next sibling, else the next sibling of the
		/// nearest ancestor that has one. Returns null once the climb reaches the root.
		/// </summary>
		public VisualTreePart MoveNext()
		{
			if (_child1 != null)
				return new VisualTreePart(_child1, _root);
			else if (_next != null)
				return new VisualTreePart(_next, _root);
			else if (_parent != null && _parent != _root)
			{
				var parentPart = new VisualTreePart(_parent, _root);
				while (parentPart.NextSibling == null)
				{
					if (parentPart.Parent == null || parentPart.Parent == _root)
						return null;

					parentPart = new VisualTreePart(parentPart.Parent, _root);
				}
				return new VisualTreePart(parentPart.NextSibling, _root);
			}
			return null;
		}

		/// <summary>
		/// Mirrors MoveNext: from the previous sibling it descends through last children to the
		/// deepest last descendant. Otherwise it steps up to the parent, unless the parent is the
		/// root.
		/// </summary>
		public VisualTreePart MovePrev()
		{
			if (_prev != null)
			{
				var prevPart = new VisualTreePart(_prev, _root);
				while (prevPart.FirstChild != null)
					prevPart = new VisualTreePart(prevPart.LastChild, _root);
				return prevPart;
			}
			else if (_parent != null && _parent != _root)
				return new VisualTreePart(_parent, _root);
			
			return null;
		}

		private void Build()
		{
			// Step 1.) FrameworkElements might be rooted outside the logical tree
			Panel parentPanel = null;

			// A logical parent is used directly only when it is the root or has the design-mode
			// flag set locally. Otherwise the search below finds the nearest design container.
			if (_element.Parent != null)
			{
				if (_element.Parent == _root)
					_parent = _root;
				else
				{
					// Check if element is rooted in the device design or any child form design.
					if (Equals(_element.Parent.ReadLocalValue(System.ComponentModel.DesignerProperties.IsInDesignModeProperty), true))
						_parent = _element.Parent as FrameworkElement;
				}
			}

			// Element might be rooted exclusively in the logical tree
			if (_parent == null)
				_parent = FindParentContainer(_element, _root) as FrameworkElement;

			// Process Children.
			if (_element is Panel)
			{
				parentPanel = _element as Panel;
			}
			else
			{
				var container = _element as IDesignControlsContainer;
				if (container != null)
					parentPanel = container.GetActiveDesignerLayer();
			}

			if (parentPanel != null)
			{
				int count = parentPanel.Children.Count;
				if (count > 0)
				{
					// A child that is not a FrameworkElement comes out as null here, and the same
					// happens to siblings below.
					_child1 = parentPanel.Children[0] as FrameworkElement;
					_childZ = parentPanel.Children[count - 1] as FrameworkElement;
				}
			}

			// Process Siblings.
			IDesignControlsContainer container1 = _parent as IDesignControlsContainer;
			if (container1 != null)
				parentPanel = container1.GetActiveDesignerLayer();
			else
				parentPanel = _parent as Panel;

			if (parentPanel != null)
			{
				int count = parentPanel.Children.Count;
				// An element that is not among the parent's current children gets no siblings.
				int index = parentPanel.Children.IndexOf(_element);
				if (index > -1)
				{
					_prev = index > 0         ? parentPanel.Children[index - 1] as FrameworkElement : null;
					_next = index < count - 1 ? parentPanel.Children[index + 1] as FrameworkElement : null;
				}
			}
		}


		/// <summary>
		/// Climbs logical parents, falling back to visual parents, and returns the first design
		/// container strictly below parentStop. Returns null at the top of the tree or on reaching
		/// parentStop.
		/// </summary>
		private static IDesignControlsContainer FindParentContainer(FrameworkElement reference, FrameworkElement parentStop)
		{
			if (reference == null)
				throw new ArgumentNullException("reference");

			if (reference == parentStop) return null;

			var parent = reference.Parent as FrameworkElement;
			if (parent == null) parent = VisualTreeHelper.GetParent(reference) as FrameworkElement;

			if (parent == null) return null;

			if (parentStop != null && parent == parentStop) return null;

			var refContainer = parent as IDesignControlsContainer;
			if (refContainer != null) return refContainer;

			return FindParentContainer(parent, parentStop);
		}
	}
}
