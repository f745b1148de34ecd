/*
 * Contract for the studio services that documents and add-ins call back into: status slots,
 * property grid display, file creation and copying, toolbox and editable-property lookups, message
 * and exception dialogs, localization, project items and a modal progress display. ITabDocument,
 * IProjectAddin and IToolboxAddin each receive an instance through Initialize. Status setters take
 * an EStatusItem slot and an isDefault flag, and ClearStatus empties one slot. The modal process
 * methods are named to run as Start, any number of Updates, then End, each returning a bool.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Calrerix.Controls.Design;
using Calrerix.Studio.Core.Designers;
using Calrerix.Studio.Core.Localization;
using Calrerix.Studio.Core.Project;
using Calrerix.Studio.Core.Toolbox;
using Calrerix.Studio.Core.XmlSchema;

namespace Calrerix.Studio.Core
{
	public interface IStudioSandbox
	{
		void SetStatusText(EStatusItem statusItem, string text, bool isDefault);
		void SetStatusIcon(EStatusItem statusItem, ImageSource icon, object iconToolTip, bool isDefault);
		void SetStatusInfo(EStatusItem statusItem, string text, ImageSource icon, object iconToolTip, bool isDefault);
		void ClearStatus(EStatusItem statusItem);

		void ShowProperties(object instance, ITabDocument instanceOwner);
		void ShowMultiProperties(object[] instances, ITabDocument instanceOwner);
		void ResetProperties();
		/// <summary>
		/// owner is optional and defaults to null.
		/// </summary>
		void EditCollection(object instance, string propertyName, Window owner = null);

		void CreateFile(string fileName, string xmlData);
		/// <summary>
		/// Three overloads: copy into a folder, renaming when the name exists if asked; copy to an
		/// explicit folder and file name; or copy to a target FileParts. Each returns a FileParts.
		/// </summary>
		FileParts CopyFile(FileParts sourceFile, string targetFolder, bool renameIfExists);
		FileParts CopyFile(string sourceFilePath, string targetFolder, string targetFileName);
		FileParts CopyFile(FileParts sourceFile, FileParts targetFile, bool renameIfExists);

		[Obsolete("Not safe when no toolbox is loaded. Use the other version of this method!")]
		Type GetConfiguringObjectType(Type configuredType);
		/// <summary>
		/// The document type Guid scopes this lookup; the attribute above points callers to this
		/// form.
		/// </summary>
		Type GetConfiguringObjectType(Guid uidDocType, Type configuredType);
		ToolboxItem GetToolboxItem(Type forType);
		SourceMappingBase[] GetSourceMapping(Type forType);
		/// <summary>
		/// Here the document type Guid is nullable, and the framework argument is optional,
		/// defaulting to null.
		/// </summary>
		IEnumerable<EditableProperty> GetControlEditableProperties(Guid? uidDocType, Type forType);
		bool HasControlEditableProperty(Guid? uidDocType, Type forType, string propertyName, ECodeFramework? framework = null);

		MessageBoxResult ShowMessage(string message, string caption, MessageBoxButton buttons, MessageBoxImage image);
		MessageBoxResult ShowQuestion(string message, string caption, bool withCancel);
		void ShowException(Exception ex);
		MessageBoxResult ShowException(Exception ex, bool withDetail, MessageBoxButton buttons, MessageBoxImage image);
		bool? ShowWindow(Window window);
		void ShowWarning(Exception ex);
		string EditString(FrameworkElement ownerElement, string title, string input = null);

		ToolBar GetToolbar(string toolbarName);

		LocalizableProperty[] GetLocalizableProperties(ITabDocument targetDocument);
		LocalizableProperty[] GetLocalizableProperties(ProjectItemBase projectItem);
		LocalizationsCollection GetLocalizations(ITabDocument targetDocument);
		LocalizationsCollection GetLocalizations(ProjectItemFile targetItem);
		ProjectItemLinked NewLocalization(ProjectItemBase parentItem, string cultureCode);

		ProjectItemFile ImportFile(string filePath, bool renameIfExists);
		ProjectItemFile NewProjectItem(string itemName, DocumentType docType, ProjectItemBase parentItem);

		void FocusPropertyGrid(bool focusName);

		bool ModalProcessStart(string caption, string message);
		bool ModalProcessUpdate(string message);
		bool ModalProcessEnd();

		void SetDocumentActive(ProjectItemBase document);
		void RefreshOutlineSource(IOutlineSource source);

		Window AppWindow { get; }
	}
}
