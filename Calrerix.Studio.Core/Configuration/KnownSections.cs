/*
 * Fixed configuration section names for global and forms-designer settings.
 */
namespace Calrerix.Studio.Core.Configuration
{
	public static class KnownSections
	{
		public const string Global = "Calrerix.Studio.Properties.Settings";
		public const string FormsDesigner = "Calrerix.Forms.Designer.Settings";
	}
}
