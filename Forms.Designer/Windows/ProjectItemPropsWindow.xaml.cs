using System;
using System.Windows;
using Calrerix.Studio.Core.Project;

namespace Calrerix.Studio.Windows
{
	/// <summary>
	/// Shows the properties of a project file (name, type, path, description and what the form
	/// server recorded for it: document ID, version, last label). Opened from the project tree.
	/// </summary>
	public partial class ProjectItemPropsWindow : Window
	{
		public ProjectItemPropsWindow(ProjectItemFile item)
		{
			if (item == null)
				throw new ArgumentNullException(@"item");

			InitializeComponent();

			Title = item.Name + " - Properties";
			DataContext = item;
		}
	}
}
