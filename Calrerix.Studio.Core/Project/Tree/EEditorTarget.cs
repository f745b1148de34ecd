/*
 * Editor target choice: the item itself or its parent.
 */
namespace Calrerix.Studio.Core.Project.Tree
{
	public enum EEditorTarget
	{
		Self,
		Parent
	}
}
