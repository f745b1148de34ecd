/*
 * Toolbox add-in contract: Initialize takes the sandbox; GetToolboxInfos returns definition
 * relations.
 */
namespace Calrerix.Studio.Core.Toolbox
{
	public interface IToolboxAddin
	{
		void Initialize(IStudioSandbox sandBox);
		ToolboxDefinitionRelations GetToolboxInfos();
	}
}
