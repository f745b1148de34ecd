/*
 * Options contract: load the options, and save them with a MultiValidator passed in.
 */
namespace Calrerix.Studio.Core.Options
{
	public interface IStudioOptions
	{
		void LoadOptions();
		void SaveOptions(MultiValidator validator);
	}
}
