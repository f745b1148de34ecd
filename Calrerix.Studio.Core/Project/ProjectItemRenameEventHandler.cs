/*
 * Handler signature for project item rename events.
 */
namespace Calrerix.Studio.Core.Project
{
	public delegate void ProjectItemRenameEventHandler(object sender, ProjectItemRenameEventArgs e);
}
