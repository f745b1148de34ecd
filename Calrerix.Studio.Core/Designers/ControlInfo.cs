/*
 * Pairs a designer element with the index of the form page it sits on; the collection is a plain
 * list of these pairs and adds no behavior.
 */
using System.Windows;
using System.Windows.Controls;
using Calrerix.Controls.Design;

namespace Calrerix.Studio.Core.Designers
{
	public class ControlInfo
	{
		public FrameworkElement Element { get; set; }
		public int PageIndex { get; set; }

		public ControlInfo() { }

		public ControlInfo(FrameworkElement element, int formPageIndex)
		{
			Element = element;
			PageIndex = formPageIndex;
		}
	}

	public class ControlInfoCollection : System.Collections.Generic.List<ControlInfo>
	{
		public ControlInfoCollection() : base() { }
	}
}
