/*
 * Holds one open project and keeps three things in step: its item tree, the editor tabs in the
 * docking area and the project file on disk. New and Load build a root item from the project
 * type's RootItemType, hand it to the tree control and subscribe to rename events. Save writes the
 * tree into an XML file whose root element records the project type GUID. Item commands (new,
 * import, link, remove, rename) change the tree, repeat the change on disk and then save the
 * project file right away. OpenOrActivateFile creates editors on demand and stores them on items,
 * where CloseFile, SaveFile and SaveChildren later find them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Adospace.AvalonDock;

using Calrerix.Studio.Controls;
using Calrerix.Studio.Core;
using Calrerix.Studio.Core.Configuration;
using Calrerix.Studio.Core.Designers;
using Calrerix.Studio.Core.Exceptions;
using Calrerix.Studio.Core.Project;
using Calrerix.Studio.Dockables;
using Calrerix.Studio.Editors;
using Calrerix.Studio.Properties;
using Calrerix.Studio.Toolbox;
using Calrerix.Studio.Windows;
using Calrerix.XAML.Designer.Options;

using Microsoft.Win32;
using Microsoft.VisualBasic.FileIO;
namespace Calrerix.Studio.Projects {
	/// <summary>
	/// Holds one project at a time: New and Load first call Close, which drops the root, the type
	/// and the file name.
	/// </summary>
	public class Project {

		#region internal data

		/// <summary>
		/// Null before New or Load and after Close; SelectFilePath throws while it is null.
		/// </summary>
		private ProjectType				_projectType;

		/// <summary>
		/// Path of the project file; null until the first save or load, which makes Save() prompt
		/// for a location.
		/// </summary>
		private string					_fileName;
		private MainWnd _mainWindow;
		private ProjectTreeControl		_projectTree;
		/// <summary>
		/// Root of the item tree; null when no project is open, which turns the save methods into
		/// no-ops.
		/// </summary>
		private ProjectItemRoot			_projectRoot;
		private DockingManager			_dockManager;
		private PropertiesControl		_propertiesCtrl;

		#endregion

		#region constructor/initialization

		/// <summary>
		/// Gives the tree a back-reference to this project and routes its item activation to
		/// projectTree_ItemActivated. ItemRenameFailed is a static event, so rename failures of any
		/// item reach this instance.
		/// </summary>
		public Project(MainWnd mainWindow,
						ProjectTreeControl projectTree,
						DockingManager dockManager,
						PropertiesControl propertiesCtrl) {
			if (mainWindow == null) {
				throw new ArgumentNullException("mainWindow");
			}

			if (projectTree == null) {
				throw new ArgumentNullException("projectTree");
			}

			if (dockManager == null) {
				throw new ArgumentNullException("dockManager");
			}

			if (propertiesCtrl == null) {
				throw new ArgumentNullException("propertiesCtrl");
			}

			_mainWindow = mainWindow;
			_projectTree = projectTree;
			_dockManager = dockManager;
			_propertiesCtrl = propertiesCtrl;

			_projectTree.Project = this;
			_projectTree.ItemActivated += this.projectTree_ItemActivated;

			ProjectItemBase.ItemRenameFailed += this.ProjectItemBase_ItemRenameFailed;
		}

		/// <summary>
		/// Does the same wiring as the first constructor, then records the given type so it is
		/// available before New or Load.
		/// </summary>
		public Project(ProjectType projectType,
						MainWnd mainWindow,
						ProjectTreeControl projectTree,
						DockingManager dockManager,
						PropertiesControl propertiesCtrl)
			: this(mainWindow, projectTree, dockManager, propertiesCtrl) {
			if (projectType == null) {
				throw new ArgumentException("projectType");
			}

			_projectType = projectType;
		}
		#endregion

		#region state properties

		public ProjectType ProjectType {
			get { return _projectType; }
		}

		/// <summary>
		/// Reports false when no project is open; setting it then has no effect.
		/// </summary>
		public bool IsModified {
			get { return ((_projectRoot != null) && _projectRoot.IsModified); }
			set {
				if (_projectRoot != null) {
					_projectRoot.IsModified = value;
				}
			}
		}

		/// <summary>
		/// Stops at the first tab that implements ITabDocument and is modified; tabs of other kinds
		/// are skipped.
		/// </summary>
		public bool IsDocumentModified {
			get {
				foreach (DocumentContent document in _dockManager.Documents) {
					ITabDocument tabDocument = document as ITabDocument;
					if ((tabDocument != null) && tabDocument.IsModified) {
						return true;
					}
				}

				return false;
			}
		}

		/// <summary>
		/// Builds a new list on each call, in the docking manager's order, so callers may change it
		/// freely.
		/// </summary>
		public List<ITabDocument> ModifiedDocuments {
			get {
				var ret = new List<ITabDocument>();
				foreach (ITabDocument document in _dockManager.Documents) {
					if (document.IsModified) {
						ret.Add(document);
					}
				}

				return ret;
			}
		}

		public ProjectItemRoot RootItem {
			get { return _projectRoot; }
		}

		public ProjectItemBase TreeSelectedItem {
			get {
				return _projectTree.SelectedItem;
			}
		}

		/// <summary>
		/// Walks from the selected tree item up through its parents to the nearest folder, and
		/// returns the root when nothing is selected. Example: a file selected inside folder Forms
		/// yields Forms, and a selected folder yields itself.
		/// </summary>
		public ProjectItemFolder SelectedFolderItem {
			get {
				var item = this.TreeSelectedItem;
				while ((item != null) && !(item is ProjectItemFolder)) {
					item = item.ParentItem;
				}
				return (ProjectItemFolder)(item ?? _projectRoot);
			}
		}

		public string FileName {
			get { return _fileName; }
		}
		#endregion

		#region methods
		/// <summary>
		/// Closes the current project, then builds a fresh root through the RootItemType
		/// constructor that takes (type, null).
		/// </summary>
		public void New(ProjectType projectType, string projectPath, string projectName) {
			this.Close();

			_projectType = projectType;

			_projectRoot = (ProjectItemRoot)Activator.CreateInstance(_projectType.RootItemType, _projectType, null);
			_projectRoot.Icon = _projectType.Icon;

			var rootName	= System.IO.Path.GetFileNameWithoutExtension(projectName);

			_projectRoot.Text = rootName;

			// The project gets its own directory, named after the file without its extension: path
			// C:\Work and name Demo.prj give C:\Work\Demo.
			var rootPath = System.IO.Path.Combine(projectPath, System.IO.Path.GetFileNameWithoutExtension(projectName));
			_projectRoot.SetPathName(rootPath, projectName);

			if (!System.IO.Directory.Exists(_projectRoot.Path)) {
				System.IO.Directory.CreateDirectory(_projectRoot.Path);
			}

			// Writes the project file immediately, which also sets _fileName, so later Save()
			// calls don't prompt.
			this.Save(_projectRoot.FullPath);
			_projectTree.RootItem = _projectRoot;
			InitNewItem(_projectRoot, true);
		}

		public void Load(string projectFilePath) {
			// Reopening the file that is already loaded does nothing; the comparison ignores case,
			// so C:\A.prj and c:\a.prj match.
			if (string.Compare(_fileName, projectFilePath, true) == 0) {
				return;
			}

			this.Close();

			if (!System.IO.File.Exists(projectFilePath)) {
				throw new ProjectNotFoundException();
			}

			try {
				// The busy indicator is cleared in the finally block on every exit, including the
				// format exceptions below.
				_projectTree.ShowBusy(true);

				var projectDoc = new XmlDocument();
				try {
					projectDoc.Load(projectFilePath);
				} catch (Exception ex) {
					throw new ProjectException(ex);
				}

				// The document element must be named NDStudioProject; anything else is rejected
				// before any state is built.
				if (projectDoc.DocumentElement.Name != "NDStudioProject") {
					throw new ProjectFormatException("NDStudioProject");
				}

				var nsmgr = new XmlNamespaceManager(projectDoc.NameTable);
				nsmgr.AddNamespace("pif", "http://www.studio-projects.example/Studio/Project/v1.00");

				// The project type is identified by the GUID attribute of pif:ProjectType; a
				// malformed GUID surfaces as a ProjectFormatException that names the attribute.
				var typeNode = XPath.GetNode(projectDoc.DocumentElement, "pif:ProjectType", nsmgr);
				var projectTypeUid = Guid.Empty;

				var projectTypeUidStr = XPath.GetAttr(typeNode, "GUID");
				try {
					projectTypeUid = new Guid(projectTypeUidStr);
				} catch (Exception ex) {
					throw new ProjectFormatException("ProjectType@GUID", ex);
				}

				// A GUID the manager doesn't know yields null and aborts the load.
				_projectType = ProjectTypeManager.Get(projectTypeUid);
				if (_projectType == null) {
					throw new ProjectException("unknown ProjectType");
				}

				_projectRoot = (ProjectItemRoot)Activator.CreateInstance(_projectType.RootItemType, _projectType, null);
				_projectRoot.Icon = _projectType.Icon;

				// Remaps the pif prefix from the common file namespace to the project type's own
				// namespace, so the Project element and everything the root reads below it are
				// looked up there.
				nsmgr.AddNamespace("pif", _projectType.XmlNamespace);

				var projectNode = XPath.GetNode(projectDoc.DocumentElement, "pif:Project", nsmgr);
				if (projectNode == null) {
					throw new ProjectFormatException("Project");
				}

				// Item paths are read relative to the directory that holds the project file.
				var rootPath = System.IO.Path.GetDirectoryName(projectFilePath);
				_projectRoot.Read(projectNode, nsmgr, rootPath);
				_fileName = projectFilePath;

				_projectTree.RootItem = _projectRoot;

				// Repairs folder names that contain characters invalid in file names; the project
				// is saved and the user told only when something changed.
				if (ValidateFolderNames(_projectRoot)) {
					this.Save();
					_mainWindow.ShowMessage(Resources.MsgPrjLoadItemsRenamed, Resources.CaptionNote, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
				}

				// Attaches rename handlers to every loaded item so that later renames move files
				// on disk.
				InitNewItemTree(_projectRoot);
			} finally {
				_projectTree.ShowBusy(false);
			}
		}

		/// <summary>
		/// With no file name yet, asks for a location through the save dialog; cancelling leaves
		/// the project unsaved and _fileName null.
		/// </summary>
		public void Save() {
			if (_projectRoot != null) {
				if (string.IsNullOrEmpty(_fileName)) {
					var initialFilePath = _fileName;
					if (!this.SelectFilePath(ref initialFilePath, _projectType.FileFilter)) {
						return;
					}
					_fileName = initialFilePath;
				}
				this.Save(_fileName);
			}
		}

		/// <summary>
		/// Always prompts, starting from the current file; after writing, the root's path and name
		/// are updated from the chosen file.
		/// </summary>
		public void SaveAs() {
			string initialFilePath = _fileName;
			if (!this.SelectFilePath(ref initialFilePath, _projectType.FileFilter)) {
				return;
			}

			_fileName = initialFilePath;
			this.Save(_fileName);
			_projectRoot.SetPathName(_fileName);
		}

		/// <summary>
		/// Writes the whole project: the root element, a ProjectType child holding the type GUID,
		/// then the item tree under a Project element written by the root. Does nothing when no
		/// project is open.
		/// </summary>
		public void Save(string fileName) {
			if (_projectRoot != null) {
				_mainWindow.Cursor = System.Windows.Input.Cursors.Wait;
				try {
					XmlDocument projectDoc = new XmlDocument();
					// write the root element

					XmlNode rootNode = projectDoc.CreateElement("NDStudioProject", "http://www.studio-projects.example/Studio/Project/v1.00");
					projectDoc.AppendChild(rootNode);
					XmlNode projectTypeNode = projectDoc.CreateElement("ProjectType", "http://www.studio-projects.example/Studio/Project/v1.00");
					var projectTypeAttr = projectDoc.CreateAttribute("GUID");
					projectTypeAttr.InnerText = _projectType.Uid.ToString();
					projectTypeNode.Attributes.Append(projectTypeAttr);
					rootNode.AppendChild(projectTypeNode);
					_projectRoot.Write(rootNode, "Project");

					// The target becomes the current file name, which later parameterless Save
					// calls reuse.
					_fileName = fileName;
					projectDoc.Save(fileName);
					// Clears the root flag and, through the setter, the project flag only after
					// the file was written; an exception from Save leaves both set.
					_projectRoot.IsModified = false;
					IsModified = false;
				} finally {
					_mainWindow.Cursor = null;
				}
			}
		}

		public void SaveSelected() {
			// Keyboard focus decides the target: inside the tree the selected item is saved,
			// elsewhere the active editor tab.
			if (_projectTree.IsKeyboardFocusWithin) {
				var selectedItem = this.TreeSelectedItem;
				if (selectedItem == null) {
					return;
				}

				// A selected folder other than the root saves nothing.
				if (selectedItem is ProjectItemRoot) {
					this.Save();
				} else if (selectedItem is ProjectItemFile) {
					this.SaveFile(selectedItem as ProjectItemFile);
				}
			} else {
				var activeDocument = _dockManager.ActiveDocument as ITabDocument;
				if (activeDocument != null) {
					activeDocument.Save(false);
					// RegisterSave marks the undo position that matches the saved state.
					if (activeDocument.UndoEngine != null) {
						activeDocument.UndoEngine.RegisterSave();
					}
				}
			}
		}

		/// <summary>
		/// Saves open editors first, recursively through the tree, and then the project file.
		/// </summary>
		public void SaveAll() {
			SaveChildren(_projectRoot, false);
			this.Save();
		}

		/// <summary>
		/// Closes all document tabs, then clears the file name, type, tree and root, leaving the
		/// instance ready for New or Load.
		/// </summary>
		public void Close() {
			_dockManager.CloseDocuments();

			_fileName = null;

			_projectType = null;

			_projectTree.Clear();

			if (_projectRoot != null) {
				_projectRoot = null;
			}
		}

		/// <summary>
		/// Shows the new-file dialog for the given folder. If an item with the chosen name exists,
		/// the user is asked: No returns null, Yes reuses that item. The item is then hooked up,
		/// the project saved, and the file opened with saveNew so its editor writes initial
		/// content.
		/// </summary>
		public ProjectItemBase NewItem(ProjectItemFolder parentFolder) {
			if (parentFolder == null) {
				throw new ArgumentNullException("parentFolder");
			}

			var dlg = new NewFileWindow(_mainWindow, _projectType);

			if (_mainWindow.ShowWindow(dlg) == true) {
				var newItem = parentFolder.FindItem(dlg.FileName, true);
				if (newItem == null) {
					newItem = parentFolder.NewItem(dlg.FileName, dlg.SelectedFileType);
				} else {
					if (_mainWindow.ShowMessage(string.Format(Resources.StrFileExists, dlg.FileName), Resources.CaptionFileExists,
								System.Windows.MessageBoxButton.YesNo,
								System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.No) {
						return null;
					}
				}

				InitNewItem(newItem, true);
				this.Save();
				this.OpenOrActivateFile(newItem, true);

				return newItem;
			}
			return null;
		}

		/// <summary>
		/// Leaves cultures already localized on the parent out of the picker, so a culture can't be
		/// chosen twice for one item.
		/// </summary>
		public ProjectItemLinked NewLinkedLang(ProjectItemBase parentItem) {
			if (parentItem == null) {
				throw new ArgumentNullException("parentItem");
			}

			var dlg = new CultureWindow(_mainWindow);
			dlg.Owner = _mainWindow;
			dlg.ExcludeCultures(parentItem.GetLocalizations());

			if (_mainWindow.ShowWindow(dlg) == true) {
				var linkedItem = this.NewLinkedLang(parentItem, dlg.SelectedCulture, true);
				this.OpenOrActivateFile(linkedItem, true);
				return linkedItem;
			}
			return null;
		}

		/// <summary>
		/// Names the linked item by the culture's IETF tag, for example de-DE, and gives it the
		/// localization document type.
		/// </summary>
		public ProjectItemLinked NewLinkedLang(ProjectItemBase parentItem, System.Globalization.CultureInfo culture, bool selectAndShow) {
			var newItem = parentItem.NewLinkedFile(ProjectTypeManager.LocalizeDocumentType, culture.IetfLanguageTag);

			newItem.Description = string.Format(Resources.MsgLangLinkDesc, parentItem.Name, culture.DisplayName, culture.IetfLanguageTag);
			newItem.DisplayName = string.Format(Resources.MsgLangLinkDisplay, culture.DisplayName, culture.IetfLanguageTag);

			InitNewItem(newItem, selectAndShow);
			this.Save();

			return newItem;
		}

		/// <summary>
		/// Creates a linked child of parentItem with the given name, hooks it up and saves the
		/// project.
		/// </summary>
		public ProjectItemLinked NewLinkedFile(string name, DocumentType documentType, ProjectItemBase parentItem, bool selectAndShow) {
			var newItem = parentItem.NewLinkedFile(documentType, name);
			InitNewItem(newItem, selectAndShow);
			this.Save();

			return newItem;
		}

		/// <summary>
		/// The cast requires the folder to return a file item for this document type.
		/// </summary>
		public ProjectItemFile NewFile(string name, DocumentType documentType, ProjectItemFolder parentFolder, bool selectAndShow) {
			var newItem = (ProjectItemFile)parentFolder.NewItem(name, documentType);
			InitNewItem(newItem, selectAndShow);
			this.Save();

			return newItem;
		}

		/// <summary>
		/// Imports into the folder selected in the tree, or the root when nothing is selected. The
		/// extension picks the document type, and an unknown extension throws.
		/// </summary>
		internal ProjectItemFile ImportFile(string fileName, bool renameIfExists, bool sourceFromProject) {
			var parentFolder = this.SelectedFolderItem;
			if (parentFolder == null) {
				throw new ArgumentNullException("parentFolder");
			}

			DocumentType documentType;

			var filePart = new FileParts(fileName);
			var origFilePart = filePart;

			if (!parentFolder.ProjectType.TryGetDocumentType(filePart.Extension, out documentType)) {
				throw new ProjectException(Resources.ErrImportUnknownType);
			}

			// Checks, ignoring case, whether the source already sits in the target folder, in
			// which case it can be referenced without copying.
			var isSourceInTargetFolder = string.Compare(filePart.Directory, parentFolder.Path, true) == 0;
			var existingItem = parentFolder.FindItem(filePart.Name, true);
			ProjectItemFile newItem = null;

			// Sources inside the target folder or from the project: a name not yet in the tree is
			// added in place; otherwise renameIfExists makes a renamed copy, and without it the
			// existing item is only selected. External sources are copied when the name is free,
			// or after the user agrees to a renamed copy.
			if (isSourceInTargetFolder || sourceFromProject) {
				if ((existingItem == null) && isSourceInTargetFolder) {
					newItem = parentFolder.NewFile(filePart.Name, documentType);

				} else if (renameIfExists) {
					// CopyFile returns the parts of the copy, whose possibly changed name becomes
					// the item name.
					filePart = _mainWindow.CopyFile(filePart, parentFolder.Path, true);

					newItem = parentFolder.NewFile(filePart.Name, documentType);
				} else {
					_projectTree.SelectAndBringToView(existingItem);
				}
			} else {
				if (existingItem == null) {
					filePart = _mainWindow.CopyFile(filePart, parentFolder.Path, true);
					newItem = parentFolder.NewFile(filePart.Name, documentType);

				} else {
					if (_mainWindow.ShowMessage(Resources.MsgRenameImport,
						Resources.CaptionImport, System.Windows.MessageBoxButton.YesNo,
						System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes) {
						filePart = _mainWindow.CopyFile(filePart, parentFolder.Path, true);
						newItem = parentFolder.NewFile(filePart.Name, documentType);
					}
				}
			}

			if (newItem != null) {
				this.InitNewItem(newItem, true);

				// For external files, sibling files matching BaseName.*.* in the source directory
				// are imported as linked children when they carry a link part; importing Main.frm,
				// for example, scans Main.*.* there.
				if (!sourceFromProject) {
					foreach (var subFile in System.IO.Directory.EnumerateFiles(origFilePart.Directory, origFilePart.BaseName + ".*.*")) {
						var subFileParts = new FileParts(subFile);
						if (!string.IsNullOrEmpty(subFileParts.LinkPart)) {
							this.ImportLink(newItem, subFileParts.FullPath);
						}
					}
				}

				this.Save();
			}

			return newItem;
		}

		/// <summary>
		/// Adds a linked child named after the file's link part, then copies the file into the
		/// parent's directory under the new item's name.
		/// </summary>
		internal ProjectItemLinked ImportLink(ProjectItemBase parentItem, string fileName) {
			if (parentItem == null) {
				throw new ArgumentNullException("parentItem");
			}

			DocumentType documentType;

			var filePart = new FileParts(fileName);

			if (!parentItem.ProjectType.TryGetDocumentType(filePart.Extension, out documentType)) {
				throw new ProjectException(Resources.ErrImportUnknownType);
			}

			var newItem = parentItem.NewLinkedFile(documentType, filePart.LinkPart);
			InitNewItem(newItem, false);

			_mainWindow.CopyFile(fileName, parentItem.Path, newItem.Name);

			this.Save();

			return newItem;
		}

		/// <summary>
		/// Shows the folder dialog for the selected folder. The folder is created on disk and in
		/// the tree only if no folder of that name exists there; otherwise an error is shown and
		/// null returned.
		/// </summary>
		public ProjectItemFolder NewFolder() {
			var parentFolder = this.SelectedFolderItem;

			if (parentFolder != null) {
				var dlg = new NewFolderWindow(_mainWindow);
				if (_mainWindow.ShowWindow(dlg) == true) {
					var newFolder = parentFolder.FindFolder(dlg.FolderName, true);
					if (newFolder == null) {
						newFolder = parentFolder.NewFolder(dlg.FolderName);
						System.IO.Directory.CreateDirectory(newFolder.FullPath);
						this.InitNewItem(newFolder, true);
						this.Save();
						return newFolder;
					} else {
						_mainWindow.ShowMessage(string.Format(Resources.StrFolderExists, dlg.FolderName), Resources.CaptionFolderExists,
							System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
					}
				}
			}

			return null;
		}

		public ProjectItemBase RemoveItemSelected(bool excludeOnly) {
			return this.RemoveItem(this.TreeSelectedItem, excludeOnly);
		}

		/// <summary>
		/// Never removes the root or a parentless item. Deleting asks first, worded by the
		/// recycle-bin setting; excluding doesn't ask. CloseFile gets excludeOnly as forceClose, so
		/// an excluded item's editor saves before closing, and a refused close leaves the item in
		/// place.
		/// </summary>
		public ProjectItemBase RemoveItem(ProjectItemBase item, bool excludeOnly) {
			if ((item != null) && !(item is ProjectItemRoot) && (item.ParentItem != null)) {
				if (!excludeOnly) {
					var useRunbin = StudioConfig.UseRecycleBin;
					if (_mainWindow.ShowMessage(string.Format(useRunbin ? Resources.StrRecycleItem : Resources.StrDeleteItem, item.Name), Resources.CaptionStudio,
							System.Windows.MessageBoxButton.YesNo,
							useRunbin ? System.Windows.MessageBoxImage.Question : System.Windows.MessageBoxImage.Warning) != System.Windows.MessageBoxResult.Yes) {
						return null;
					}
				}


				if (this.CloseFile(item, excludeOnly)) {
					item.ParentItem.ChildItems.Remove(item);

					if (!excludeOnly) {
						// Disk content is removed only after the item has left the tree and its
						// editors are closed.
						this.DeletePath(item);
					}

					this.Save();

					return item;
				}
			}
			return null;
		}

		/// <summary>
		/// Rebuilds the pre-rename path from the old name and moves the folder, file or project
		/// file to the item's new path. Folders take it from the parent of Path, files from Path,
		/// and linked items by putting the old name into the base of their current full name.
		/// </summary>
		private void MoveItem(string origItemName, ProjectItemBase projectItem) {
			if (projectItem != null) {
				if (projectItem is ProjectItemRoot) {
					this.MoveRoot(projectItem as ProjectItemRoot);
				} else if (projectItem is ProjectItemFolder) {
					var origItemPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(projectItem.Path), origItemName);
					MoveFolder(origItemPath, projectItem as ProjectItemFolder);
				} else if (projectItem is ProjectItemLinked) {
					var linkedProjectItem = projectItem as ProjectItemLinked;
					var filePart = new FileParts(linkedProjectItem.FullPath);

					filePart.BaseName = origItemName;

					string origItemPath = filePart.FullPath;
					MoveFile(origItemPath, linkedProjectItem);
				} else if (projectItem is ProjectItemFile) {
					var origItemPath = System.IO.Path.Combine(projectItem.Path, origItemName);
					MoveFile(origItemPath, projectItem as ProjectItemFile);
				}

				// Refreshes captions for the whole subtree, since a folder rename changes every
				// descendant's full path.
				RefreshItemCaption(projectItem);
			}
		}

		private void RefreshItemCaption(ProjectItemBase projectItem) {
			if (projectItem.Editor != null) {
				projectItem.Editor.Caption = projectItem.Name;
				projectItem.Editor.CaptionTooltip = projectItem.FullPath;
			}

			foreach (ProjectItemBase childItem in projectItem.ChildItems) {
				RefreshItemCaption(childItem);
			}
		}

		/// <summary>
		/// Moves only when the names differ beyond letter case; a case-only rename compares equal
		/// and is left alone.
		/// </summary>
		private void MoveFile(string origItemPath, ProjectItemFile projectFile) {
			if (projectFile == null) {
				throw new ArgumentNullException("projectFile");
			}

			if (string.Compare(origItemPath, projectFile.FullPath, true) != 0) {
				System.IO.File.Move(origItemPath, projectFile.FullPath);
				this.Save();
			}
		}

		private void MoveFolder(string origItemPath, ProjectItemFolder projectFolder) {
			if (projectFolder == null) {
				throw new ArgumentNullException("projectFolder");
			}

			if (string.Compare(origItemPath, projectFolder.FullPath, true) != 0) {
				System.IO.Directory.Move(origItemPath, projectFolder.FullPath);
				this.Save();
			}
		}

		/// <summary>
		/// Looks for the old project file in the root's directory under the old file name; after
		/// the move, _fileName follows. Failures are shown to the user rather than thrown.
		/// </summary>
		private void MoveRoot(ProjectItemRoot projectRoot) {
			if (projectRoot == null) {
				throw new ArgumentNullException("projectRoot");
			}

			if (_fileName != null) {
				try {
					System.IO.File.Move(
						new FileParts(_fileName) { Directory = projectRoot.Path }.FullPath,
						projectRoot.FullPath);

					_fileName = projectRoot.FullPath;
					this.Save();
				} catch (Exception ex) {
					_mainWindow.ShowException(ex);
				}
			}
		}


		/// <summary>
		/// Saves the item's editor and recurses into its children; a child that is not a linked
		/// item becomes null and is skipped by the guard.
		/// </summary>
		public void SaveFile(ProjectItemFile itemFile) {
			if ((itemFile != null) && (itemFile.Editor != null)) {
				_mainWindow.Cursor = System.Windows.Input.Cursors.Wait;
				try {
					itemFile.Editor.Save(false);
					if (itemFile.Editor.UndoEngine != null) {
						itemFile.Editor.UndoEngine.RegisterSave();
					}
					foreach (var childItem in itemFile.ChildItems) {
						this.SaveFile(childItem as ProjectItemLinked);
					}
				} finally {
					_mainWindow.Cursor = null;
				}
			}
		}

		/// <summary>
		/// Walks the whole subtree and saves every open file editor, passing isNew through; items
		/// without an editor are only descended into.
		/// </summary>
		internal void SaveChildren(ProjectItemBase item, bool isNew) {
			if ((item != null) && (item.ChildItems.Count > 0)) {
				_mainWindow.Cursor = System.Windows.Input.Cursors.Wait;
				_projectTree.Cursor = System.Windows.Input.Cursors.Wait;
				try {
					foreach (var childItem in item.ChildItems) {
						if (childItem != null) {
							var fileItem = childItem as ProjectItemFile;
							if ((fileItem != null) && (fileItem.Editor != null)) {
								fileItem.Editor.Save(isNew);
								if (fileItem.Editor.UndoEngine != null) {
									fileItem.Editor.UndoEngine.RegisterSave();
								}
							}
							SaveChildren(childItem, isNew);
						}
					}
				} finally {
					_mainWindow.Cursor = null;
					_projectTree.Cursor = null;
				}
			}
		}

		/// <summary>
		/// Removes the item's disk counterpart. Folders are deleted recursively, but not when their
		/// path root is a single backslash. Files delete their linked children first, then
		/// themselves; the recycle bin is used when configured and the file exists.
		/// </summary>
		private void DeletePath(ProjectItemBase item) {
			if (item is ProjectItemFolder) {
				if (System.IO.Directory.Exists(item.FullPath) 
					&& System.IO.Path.GetPathRoot(item.FullPath) != "\\") {
					if (StudioConfig.UseRecycleBin) {
						FileSystem.DeleteDirectory(item.FullPath, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
					} else {
						System.IO.Directory.Delete(item.FullPath, true);
					}
				}
			}
			else if (item is ProjectItemFile) {
				foreach (var childItem in item.ChildItems) {
					this.DeletePath(childItem);
				}
				if (StudioConfig.UseRecycleBin && System.IO.File.Exists(item.FullPath)) {
					FileSystem.DeleteFile(item.FullPath, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
				} else {
					System.IO.File.Delete(item.FullPath);
				}
			}
		}


		/// <summary>
		/// Returns false when the parent's editor refuses to let the item go or the item's own tab
		/// refuses to close. Children are closed first and their results ignored. forceClose saves
		/// the editor before closing, and the item keeps its editor reference unless closing
		/// succeeded.
		/// </summary>
		public bool CloseFile(ProjectItemBase item, bool forceClose) {
			bool result = true;
			if (item != null) {
				if (item.ParentItem != null && item.ParentItem.Editor != null) {
					if (!item.ParentItem.Editor.ProjectDeleteItem(item)) {
						return false;
					}
				}

				foreach (var childItem in item.ChildItems) {
					this.CloseFile(childItem, forceClose);
				}

				if (item.Editor != null) {
					if (forceClose) {
						item.Editor.Save(false);
					}
					var documentContent = item.Editor as DocumentContent;
					if (documentContent != null) {
						result = documentContent.Close();
					}
				}

				if (result) {
					item.Editor = null;
				}
			}
			return result;
		}

		/// <summary>
		/// Opens the item's editor or brings an existing one to the front. Document types with
		/// neither an editor type nor the virtual flag are ignored.
		/// </summary>
		internal void OpenOrActivateFile(ProjectItemBase item, bool saveNew) {
			if ((item != null) && (item.DocumentType != null)) {
				if ((item.DocumentType.EditorType != null) || item.DocumentType.IsVirtual) {
					// A linked item needs its parent's editor: the parent is opened first, and if
					// it still has none, nothing is opened.
					if (item is ProjectItemLinked && item.ParentItem != null && !item.HasVirtualParentEditor()) {
						this.OpenOrActivateFile(item.ParentItem as ProjectItemFile, false);
						if (!item.HasVirtualParentEditor())
							return;
					}

					// Virtual items are shown inside the parent's editor; if that editor handles
					// activation, or there is none, no tab of their own is created.
					if (item.DocumentType.IsVirtual) {
						this.OpenOrActivateFile(item.ParentItem as ProjectItemFile, false);
						var parentEditor = item.ParentItem.Editor;
						if ((parentEditor == null) || parentEditor.ProjectActivateItem(item)) {
							return;
						}
					}


					var editorType = item.DocumentType.EditorType;
					var editor = item.Editor;
					DocumentContent documentEditor = editor as DocumentContent;
					if (editor == null) {
						// Editor types need a parameterless constructor. The tree item is set
						// before Initialize, and a false Initialize aborts without a message.
						editor = (ITabDocument)Activator.CreateInstance(editorType);
						editor.ProjectTreeItem = item as ProjectItemFile;
						if (!editor.Initialize(_mainWindow)) {
							return;
						}

						if (saveNew) {
							editor.Save(true);
						}

						// Wraps editors that are plain WPF elements in a proxy so the docking
						// manager can show them; other editor kinds get no tab.
						if (editor is DocumentContent) {
							documentEditor = editor as DocumentContent;
						} else if (editor is System.Windows.UIElement) {
							documentEditor = new ProxyDocumentContent(editor);
						}

						if (documentEditor != null) {
							try {
								if (FormsDesignerOptions.DesignerUseGridOnFormOpen && editor.SupportsGrid) {
									editor.IsGridShown = true;
								}
								_mainWindow.Cursor = System.Windows.Input.Cursors.Wait;
								ToolboxManager.PrepareToolsFor(editor.DocumentType);
								// The item takes the editor only once Open succeeds, so after a
								// failed open item.Editor stays null and the next activation
								// creates a new editor.
								if (editor.Open()) {
									item.Editor = editor;
									var itemTools = DesignerToolsManager.GetTools(item.DocumentType.Uid);
									editor.UpdateTools(itemTools, true);
									_dockManager.Show(documentEditor);
									editor.Activate();
								}
							} catch (Exception ex) {
								_mainWindow.ShowException(ex);
								editor = null;
								documentEditor.Close();
							} finally {
								_mainWindow.Cursor = null;
							}
						}
					} else if (documentEditor != null) {
						documentEditor.SetAsActive();
						documentEditor.Focus();
						item.Editor.ProjectActivateItem(item);
					}

					// Designer tools for the document type are shown also when an existing editor
					// is activated.
					DesignerToolsManager.ShowTools(item.DocumentType.Uid, true);
				}
			}
		}

		/// <summary>
		/// Returns true and replaces initialFilePath with the chosen file when the user confirms;
		/// the dialog starts in the directory of the current path and warns before overwriting.
		/// </summary>
		private bool SelectFilePath(ref string initialFilePath, string filter) {
			if (_projectType == null) {
				throw new ProjectException("missing ProjectType");
			}

			var dlg = new SaveFileDialog();
			if (!string.IsNullOrEmpty(initialFilePath)) {
				dlg.InitialDirectory = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(initialFilePath));
			}
			dlg.CheckPathExists = true;
			dlg.OverwritePrompt = true;
			dlg.FileName = System.IO.Path.GetFileName(initialFilePath);
			dlg.Filter = (filter != null) ? filter : _projectType.FileFilter;

			if (dlg.ShowDialog(_mainWindow) == true) {
				initialFilePath = dlg.FileName;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Matches a tab's file path ignoring case and returns the first hit, or null.
		/// </summary>
		private ITabDocument FindDocumentByPath(string itemPath) {
			foreach (ITabDocument document in _dockManager.Documents) {
				if ((document != null) && (string.Compare(document.FilePath, itemPath, true) == 0)) {
					return document;
				}
			}
			return null;
		}

		/// <summary>
		/// Removing the handler first keeps it attached exactly once, even when an item is
		/// initialized again. Selection waits for Background priority, so pending higher-priority
		/// dispatcher work such as layout runs first.
		/// </summary>
		private void InitNewItem(ProjectItemBase item, bool selectAndShow) {
			if (item != null) {
				item.NameChanged -= this.projectItem_NameChanged;
				item.NameChanged += this.projectItem_NameChanged;

				if (selectAndShow) {
					_mainWindow.Dispatcher.BeginInvoke(new Action(() => _projectTree.SelectAndBringToView(item)),
							System.Windows.Threading.DispatcherPriority.Background, null);
				}
			}
		}

		/// <summary>
		/// Attaches rename handlers across a freshly loaded subtree; unlike InitNewItem, it doesn't
		/// remove them first.
		/// </summary>
		private void InitNewItemTree(ProjectItemBase rootItem) {
			if (rootItem != null) {
				rootItem.NameChanged += this.projectItem_NameChanged;

				foreach (ProjectItemBase childItem in rootItem.ChildItems) {
					InitNewItemTree(childItem);
				}
			}
		}

		/// <summary>
		/// Checks and repairs folder names only, at any depth, replacing invalid file-name
		/// characters with an underscore. Returns true if any folder was renamed.
		/// </summary>
		private bool ValidateFolderNames(ProjectItemFolder parent) {
			bool wasChanged = false;
			foreach (var item in parent.ChildItems) {
				if (item is ProjectItemFolder) {
					var invalidChars = System.IO.Path.GetInvalidFileNameChars();
					if (!InvalidItemNames.Validate(item.Name, invalidChars)) {
						InvalidItemNames.Replace(item, invalidChars, "_");
						wasChanged = true;
					}

					if (this.ValidateFolderNames(item as ProjectItemFolder)) {
						wasChanged = true;
					}
				}
			}

			return wasChanged;
		}

		#endregion

		#region event handlers

		/// <summary>
		/// Items that are not files cast to null and are ignored by OpenOrActivateFile.
		/// </summary>
		private void projectTree_ItemActivated(object sender, TreeProjectItemEventArgs e) {
			this.OpenOrActivateFile(e.Item as ProjectItemFile, false);
		}

		/// <summary>
		/// The event's old value carries the previous name, which is needed to rebuild the old path
		/// before moving.
		/// </summary>
		private void projectItem_NameChanged(object sender, PropertyValueChangedEventArgs e) {
			if (sender != null) {
				var projectItem = sender as ProjectItemBase;
				MoveItem((string)e.OldValue, projectItem);
				_projectTree.SelectAndBringToView(projectItem);
			}
		}

		/// <summary>
		/// Both failure kinds show an error, put the selected tree entry back into rename mode and
		/// cancel the change so the user can correct the name; other results are not handled.
		/// </summary>
		private void ProjectItemBase_ItemRenameFailed(object sender, ProjectItemRenameEventArgs e) {
			var projectItem = sender as ProjectItemBase;

			switch (e.Result) {
				case NameValidateResult.Exists:
					_mainWindow.ShowMessage(Resources.ErrItemExists, Resources.CaptionStudio,
							System.Windows.MessageBoxButton.OK,
							System.Windows.MessageBoxImage.Error);
					_projectTree.SelectedContainer.IsRenameMode = true;
					_projectTree.ContinueRename();
					e.Cancel = true;
					break;

				case NameValidateResult.Invalid:
					_mainWindow.ShowMessage(InvalidItemNames.BuildMessage(
							Resources.ErrBadItemName, projectItem.GetInvalidChars()), Resources.CaptionStudio,
							System.Windows.MessageBoxButton.OK,
							System.Windows.MessageBoxImage.Error);
					_projectTree.SelectedContainer.IsRenameMode = true;
					_projectTree.ContinueRename();
					e.Cancel = true;
					break;
			}
		}

		#endregion
	}
}
