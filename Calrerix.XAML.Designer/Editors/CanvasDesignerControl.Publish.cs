using System;
using System.IO;
using Calrerix.Controls.Design;
using Calrerix.Studio.Core.Designers;
using Calrerix.Studio.Core.Project;
using System.Windows;
using System.Windows.Controls;
using Calrerix.Forms.Silverlight.Controls;
using Adospace.AvalonDock;

namespace Calrerix.XAML.Designer.Editors;

public partial class CanvasDesignerControl : DocumentContent, ITabDocument, IFormDesigner
{
	#region IFormDesigner Members

	/// <summary>
	/// Prepares the save of a designed Form
	/// </summary>
	private async void PublishSaveAsync(bool publish)
	{
		if (!DesignerValidator.ValidateNDCodes(componentPanel, ndPagesContainer))
			return;

		ObtainXmlSchemaTargetSystem();

		var doc = PrepareSave(ndPagesContainer, true, true);
		if (doc != null)
		{
			bool noDisplayName = String.IsNullOrEmpty(_itemLink.DisplayName);
			var wnd = new Windows.PublishSaveWindow
			{
				FormUid = _itemLink.DocumentGuid,
				FormVersion = _itemLink.Version,
				FormXaml = doc.OuterXml,
				FormSchema = _xmlSchema
			};
			wnd.FormName = noDisplayName
				? Path.GetFileNameWithoutExtension(_itemLink.Name)
				: _itemLink.DisplayName;
			wnd.FormDescription = _itemLink.Description;
			wnd.FormLabel = _itemLink.LastLabel;
			wnd.Localizations = _studioSandbox.GetLocalizations(this);
			wnd.IsPublishMode = publish;

			if (publish || wnd.FormUid == Guid.Empty || noDisplayName)
			{
				bool? dialogResult = _studioSandbox.ShowWindow(wnd);
				if (dialogResult == true)
					OnPublishSaveWindowClosed(wnd);
			}
			else
			{
				// Start the task which will wait until the server exchange
				// will be done and this to close the Publish-Save Window.
				if (!await wnd.SavePublishDirectAsync(OnPublishSaveWindowClosed))
				// If the task is done and there is not a server error,
				// then show the window in order to input the FormId.
				if (!wnd.FormServerErrorOccurred)
				{
					wnd.FormUid = Guid.Empty;
					bool? dialogResult = _studioSandbox.ShowWindow(wnd);
					if (dialogResult == true)
						OnPublishSaveWindowClosed(wnd);
				}
			}
		}
	}

	#endregion
}
