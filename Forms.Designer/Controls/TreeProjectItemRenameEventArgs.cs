/*
 * Rename event data that adds the project item being renamed to the validation result and name
 * passed to the base.
 */
using System.Windows;
using Calrerix.Studio.Core.Project;

namespace Calrerix.Studio.Controls
{
	public class TreeProjectItemRenameEventArgs : ProjectItemRenameEventArgs
	{
		public readonly ProjectItemBase Item;
		public TreeProjectItemRenameEventArgs(ProjectItemBase item, NameValidateResult result, string name) : base(result, name)
		{
			this.Item = item;
		}
	}
}
