/*
 * Records where a designer element sits: its parent panel, its index among that panel's children,
 * and its depth below the enclosing design form page. Components stay outside the panel tree and
 * get -1 for both index and depth. SetParent and UpdateChildIndex refresh the position after the
 * element moves.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Calrerix.Controls.Design;
using Calrerix.Studio.Core.XmlSchema;

namespace Calrerix.Studio.Core.Designers
{
	public class ControlLocationInfo
	{
		public FrameworkElement Element   { get; private set; }
		public int ChildIndex   { get; set; }
		public Panel Parent { get; private set; }
		public bool? IsSelected { get; set; }

		public bool IsComponent { get { return Element is IDesignerComponent; } }
		public IList<SchemaMappingInfo> SchemaMappings { get; set; }

		public int VisualTreeLevel { get; private set; }

		public ControlLocationInfo(FrameworkElement element)
		{
			Element = element ?? throw new ArgumentNullException("element");


			if (element is IDesignerComponent)
			{
				ChildIndex = -1;
				VisualTreeLevel = -1;
				return;
			}

			// The element's logical parent must be a Panel, because Parent is used on the next
			// line.
			Parent = element.Parent as Panel;
			ChildIndex = Parent.Children.IndexOf(element);

			UpdateTreeLevel();
		}

		/// <summary>
		/// Initializes a new ControlLocationInfo for time-critical operations!
		/// This constructor does not search for the children index as with its default twin.
		/// Note: Unlike other constructors parent can be null!
		/// </summary>
		public ControlLocationInfo(FrameworkElement element, Panel parent, int childIndex)
		{
			Element = element;
			Parent = parent;
			ChildIndex = childIndex;

			UpdateTreeLevel();
		}

		public void SetParent(Panel parent)
		{
			Parent = parent ?? throw new ArgumentNullException("parent");
			ChildIndex = Parent.Children.IndexOf(Element);

			UpdateTreeLevel();
		}

		/// <summary>
		/// Counts visual parent steps up to a design form page, so an element placed directly on a
		/// page gets 1 and the page itself is not counted. Without a page, the count runs to the
		/// top of the tree.
		/// </summary>
		private void UpdateTreeLevel()
		{
			int level = 0;
			var visual = Element;
			while (visual != null && !(visual is IDesignFormPage))
			{
				visual = VisualTreeHelper.GetParent(visual) as FrameworkElement;
				level++;
			}
			VisualTreeLevel = level;
		}

		public void UpdateChildIndex()
		{
			if (Parent == null)
			{
				ChildIndex = -1; return;
			}

			ChildIndex = Parent.Children.IndexOf(Element);
		}
	}
}
