/*
 * Pairs a panel with the design container that owns it, if any, and the element the lookup began
 * from; HasContainer and ContainerElement follow Container, which only the second constructor
 * sets.
 */
using Calrerix.Controls.Design;
using System.Windows;
using System.Windows.Controls;

namespace Calrerix.XAML.Designer.Editors
{
	internal class ContainerPanelInfo
	{
		public bool HasContainer => Container != null;

		public Panel Panel { get; set; }

		public IDesignControlsContainer Container { get; }

		public FrameworkElement ContainerElement => Container as FrameworkElement;

		public FrameworkElement OrigElement { get; set; }

		public ContainerPanelInfo()
		{
		}

		public ContainerPanelInfo(IDesignControlsContainer container, Panel panel, FrameworkElement origElement = null)
		{
			Panel = panel;
			Container = container;
			OrigElement = origElement;
		}
	}
}
