/*
 * Name validation outcome: OK, already existing, or invalid.
 */
namespace Calrerix.Studio.Core.Project
{
	public enum NameValidateResult
	{
		OK,
		Exists,
		Invalid
	}
}
