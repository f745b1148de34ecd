/*
 * Contract for a document hosted in a studio tab: caption, file path, modified and grid state,
 * zoom, undo engine and the attached schema map and metadata. Initialize receives the
 * IStudioSandbox through which the document reaches studio services. Clipboard commands come as
 * Can and action pairs taking the same command parameter. Project hooks let the document react to
 * activated or deleted project items and custom commands.
 */
using System;
using System.Windows.Controls;

using Calrerix.Studio.Core.Metadata;
using Calrerix.Studio.Core.Project;
using Calrerix.Studio.Core.UndoRedo;
using Calrerix.Studio.Core.XmlSchema;

namespace Calrerix.Studio.Core.Designers
{
	public interface ITabDocument
	{
		string Caption { get; set; }
		string FilePath { get; }
		string CaptionTooltip { get; set; }
		bool IsModified { get; set; }
		bool IsGridShown { get; set; }
		object Tag { get; set; }
		ProjectItemFile ProjectTreeItem { get; set; }
		DocumentType DocumentType { get; }
		UndoRedoEngine UndoEngine { get; }
		bool SupportsGrid { get; }
		bool SupportsZoom { get; }
		int Zoom { get; set; }
		XmlSchemaMap SchemaMap { get; set; }
		XmlMetadata Metadata { get; set; }

		bool Initialize(IStudioSandbox sandbox);
		bool ProjectActivateItem(ProjectItemBase activatedItem);
		bool ProjectDeleteItem(ProjectItemBase deletedItem);

		bool CanCut(object commandParameter);
		bool CanCopy(object commandParameter);
		bool CanPaste(object commandParameter);
		void Cut(object commandParameter);
		void Copy(object commandParameter);
		void Paste(object commandParameter);

		void Activate();
		bool Save(bool isNew);
		bool Open();
		object GetData();

		void OnDesignPropertyChanged(string propertyName, PropertyChange propChange, PropertyChange[] propChanges);
		ControlInfoCollection QueryAllControls(ProjectItemBase forItem = null);
		void HilightControl(ControlInfo controlInfo);
		void ShowStatusInfo();
		void UpdateTools(ToolBar[] tools, bool isActivating);
		bool OnCustomCommand(string command, object parameter, ProjectItemBase projectItem);

		/// <summary>
		/// Change notifications pair with the four settable state properties Caption,
		/// CaptionTooltip, IsModified and IsGridShown.
		/// </summary>
		event EventHandler CaptionChanged;
		event EventHandler CaptionTooltipChanged;
		event EventHandler IsModifiedChanged;
		event EventHandler IsGridShownChanged;
	}
}
