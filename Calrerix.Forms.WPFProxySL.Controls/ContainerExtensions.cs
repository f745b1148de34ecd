/*
 * Walks a tree of design-time elements depth-first and lazily, yielding each element before its
 * descendants. Design containers supply children from their active designer layer or from all
 * layers, and plain panels supply their Children. The two EnumerateElements overloads call each
 * other as they descend, passing the same flags down, and EnumerateChildren picks the overload by
 * the parent's type.
 */
using System.Windows; 
using System.Windows.Automation.Peers; 
using System.Windows.Automation.Provider; 
using System.Windows.Controls;
using System.Collections.Generic;
using Calrerix.Controls.Design;
using System.Windows.Media.Animation;

namespace Calrerix.Forms.Silverlight.Controls
{
	public static class ContainerExtensions
	{
		/// <summary>
		/// Nothing runs, including InitDesign, until the result is enumerated. The root itself is
		/// never yielded, and if its Tag equals tagExclude the sequence is empty.
		/// </summary>
		public static IEnumerable<FrameworkElement> EnumerateElements(this IDesignControlsContainer root, bool activeOnly = false, bool initContainers = false, object tagExclude = null)
		{
			// The cast happens only when tagExclude is set, and then root must be a
			// FrameworkElement or it throws.
			if (tagExclude == null || !Equals(((FrameworkElement)root).Tag, tagExclude))
			{
				if (initContainers) root.InitDesign(null, typeof(DivPanel));
				//
				if (activeOnly)
				{
					var layer = root.GetActiveDesignerLayer();
					if (layer != null)
					{
						foreach (var kid in layer.Children)
						{
							// Layer children are yielded without a Tag check, so an excluded
							// container is still yielded, but the recursive call then skips its
							// contents.
							FrameworkElement ctrl = (FrameworkElement)kid;
							yield return ctrl;
							//
							var dom = ctrl as IDesignControlsContainer;
							if (dom != null)
							{
								if (initContainers) dom.InitDesign(null, typeof(DivPanel));
								foreach (var te in EnumerateElements(dom, activeOnly, initContainers, tagExclude)) yield return te;
							}
							else if (ctrl is Panel)
								foreach (var te in EnumerateElements((Panel)ctrl, activeOnly, initContainers, tagExclude)) yield return te;
						}
					}
				}
				else // all layers
				{
					var layers = root.GetAllDesignerLayers();
					if (layers != null)
						foreach (var la in layers)
							foreach (var kid in la.Children)
							{
								FrameworkElement ctrl = (FrameworkElement)kid;
								yield return ctrl;
								//
								var dom = ctrl as IDesignControlsContainer;
								if (dom != null)
								{
									if (initContainers) dom.InitDesign(null, typeof(DivPanel));
									foreach (var te in EnumerateElements(dom, activeOnly, initContainers, tagExclude)) yield return te;
								}
								else if (ctrl is Panel)
									foreach (var te in EnumerateElements((Panel)ctrl, activeOnly, initContainers, tagExclude)) yield return te;
							}
				}
			}
		}

		public static IEnumerable<FrameworkElement> EnumerateElements(this Panel root, bool activeOnly = false, bool initContainers = false, object tagExclude = null)
		{
			// Each child must be a FrameworkElement or the cast throws. A child whose Tag equals
			// tagExclude is skipped together with its whole subtree.
			foreach (FrameworkElement ctrl in root.Children)
				if (tagExclude == null || !Equals(ctrl.Tag, tagExclude))
				{
					yield return ctrl;
					//
					var dom = ctrl as IDesignControlsContainer;
					if (dom != null)
						foreach (var te in EnumerateElements(dom, activeOnly, initContainers, tagExclude)) yield return te;
					else if (ctrl is Panel)
						foreach (var te in EnumerateElements((Panel)ctrl, activeOnly, initContainers, tagExclude)) yield return te;
				}
		}

		public static IEnumerable<FrameworkElement> EnumerateChildren(this FrameworkElement parent)
		{
			var dom = parent as IDesignControlsContainer;
			if (dom != null) return dom.EnumerateElements(false, false);
			else if (parent is Panel) return ((Panel)parent).EnumerateElements(false, false);
			// Other elements give null rather than an empty sequence, so callers must check before
			// iterating.
			return null;
		}
	}
}
