using Calrerix.Studio.Core.Project;
using Calrerix.Studio.Core;
using System.Windows;
using Calrerix.Studio.Editors;
using Calrerix.Studio.Core.Project.Tree;

namespace Calrerix.Studio.Projects
{
	/// <summary>
	/// Type of the document which is not selectable by user.
	/// This is the internal type for considering localization.
	/// </summary>
	public class LocalizationDocumentType : DocumentType
	{
		//-------------------------

		public LocalizationDocumentType()
			: base(null, typeof(LocalizationEditor), ImageCache.Load(@"Resources\Language.png", "docLang"), null)
		{
			_Guid = LocalizationUid;
			_Name = "eForm localizable resources";
			_Description = "Internal localization document type used with localization editor";

			_fileExtension = "flrx";

			SupportsLocalization = false;
			_menus = new MenuItemDefinition[]
						{
							new MenuItemDefinition("Apply...", "ApplyLocalization")
						};
		}
	}
}
