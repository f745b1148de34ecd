using System;
using Calrerix.Studio.Core.Project;

namespace Calrerix.Studio.Controls
{
	/// <summary>
	/// Handles an event about one item of the project tree.
	/// </summary>
	public delegate void TreeProjectItemEventHandler(object sender, TreeProjectItemEventArgs e);

	/// <summary>
	/// Data of an event about one item of the project tree (e.g. ProjectTreeControl.ItemActivated).
	/// </summary>
	public class TreeProjectItemEventArgs : EventArgs
	{
		public readonly ProjectItemBase Item;
		public TreeProjectItemEventArgs(ProjectItemBase item)
		{
			this.Item = item;
		}
	}
}
