/*
 * Holds one view to publish or save: its XAML document, name and description, with optional
 * localizations, template and upload result set after construction.
 */
using Calrerix.Forms.Render.FormServer.Data;
using Calrerix.Studio.Core.Localization;
using System.Xml;

namespace Calrerix.XAML.Designer.Data
{
	public class PublishSaveViewItem
	{
		/// <summary>
		/// Only code in this assembly can change it after the constructor sets it.
		/// </summary>
		public string Description { get; internal set; }

		public string Name { get; set; }

		public XmlDocument XAML { get; set; }

		public LocalizationsCollection Localizations { get; set; }

		public Template Template { get; set; }

		public UploadResult Result { get; set; }

		public PublishSaveViewItem(XmlDocument xaml, string name, string desc)
		{
			XAML = xaml;
			Name = name;
			Description = desc;
		}

		public PublishSaveViewItem(XmlDocument xaml, string name, string desc, LocalizationsCollection localizations) :
			this(xaml, name, desc)
		{
			Localizations = localizations;
		}
	}
}
