/*
 * Status slot selector for the IStudioSandbox status methods, valued 0 to 6.
 */
namespace Calrerix.Studio.Core
{
	public enum EStatusItem
	{
		Main = 0,
		First = 1,
		Second = 2,
		Third = 3,
		Fourth = 4,
		Fifth = 5,
		UserSpecific = 6
	}
}
