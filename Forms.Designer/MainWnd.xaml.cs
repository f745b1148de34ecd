/*
 * The studio's main window and the sandbox (IStudioSandbox) every editor and add-in works through. It is the one
 * place that creates and starts the studio's parts: the project (over the project tree, the docking manager and
 * the property grid), the options, the project types with their add-in, the designer toolbars and their commands,
 * the toolbox, and the update check. When another document becomes active it shows that document's toolbox
 * groups, toolbars, status, code framework, schema map and outline. Its commands work on the project (new, open,
 * save, close, new file/folder, add, localize, delete, exclude) and on the active document (cut, copy, paste, undo,
 * redo, zoom, the document types' toolbar commands). Closing asks to save what is modified and keeps the docking
 * layout and the settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;

using Adospace.AvalonDock;

using Calrerix.Controls.Design;
using Calrerix.Studio.Controls;
using Calrerix.Studio.Core;
using Calrerix.Studio.Core.Configuration;
using Calrerix.Studio.Core.Designers;
using Calrerix.Studio.Core.Exceptions;
using Calrerix.Studio.Core.Localization;
using Calrerix.Studio.Core.Project;
using Calrerix.Studio.Core.Toolbox;
using Calrerix.Studio.Core.XmlSchema;
using Calrerix.Studio.Dockables;
using Calrerix.Studio.Editors;
using Calrerix.Studio.Options;
using Calrerix.Studio.Projects;
using Calrerix.Studio.Toolbox;
using Calrerix.Studio.Windows;

using Microsoft.Win32;

namespace Calrerix.Studio
{
	/// <summary>
	/// Interaction logic for MainWnd.xaml
	/// </summary>
	public partial class MainWnd : Window, IStudioSandbox
	{
		#region commands

		/// <summary>
		/// Routed commands of the main window. The gestures given here (Ctrl+O, Ctrl+Shift+S,
		/// Ctrl+Shift+N) are their default keys; the commands without a gesture collection have
		/// none.
		/// </summary>
		public static readonly RoutedUICommand OpenProject = new RoutedUICommand("Open Project", "OpenProject", typeof(MainWnd),
			new InputGestureCollection { new KeyGesture(Key.O, ModifierKeys.Control) });
		public static readonly RoutedUICommand SaveAll = new RoutedUICommand("Save All", "SaveAll", typeof(MainWnd),
			new InputGestureCollection { new KeyGesture(Key.S, ModifierKeys.Control | ModifierKeys.Shift) });
		public static readonly RoutedUICommand CloseProject = new RoutedUICommand("Close Project", "CloseProject", typeof(MainWnd));
		public static readonly RoutedUICommand Exit = new RoutedUICommand("Exit", "Exit", typeof(MainWnd));
		public static readonly RoutedUICommand NewFile = new RoutedUICommand("New File", "NewFile", typeof(MainWnd),
			new InputGestureCollection { new KeyGesture(Key.N, ModifierKeys.Control | ModifierKeys.Shift) });
		public static readonly RoutedUICommand NewFolder = new RoutedUICommand("New Folder", "NewFolder", typeof(MainWnd));
		public static readonly RoutedUICommand AddExistingFile = new RoutedUICommand("Add Existing File", "AddExistingFile", typeof(MainWnd));
		/// <summary>New language version of the selected file (also the project tree's "Localize" items).</summary>
		public static readonly RoutedUICommand Localize = new RoutedUICommand("Localize", "Localize", typeof(MainWnd));
		/// <summary>
		/// DeleteItem and ExcludeItem both end in RemoveItemSelected and differ only in passing
		/// false or true.
		/// </summary>
		public static readonly RoutedUICommand DeleteItem = new RoutedUICommand("Delete", "DeleteItem", typeof(MainWnd));
		public static readonly RoutedUICommand ExcludeItem = new RoutedUICommand("Exclude from Project", "ExcludeItem", typeof(MainWnd));
		public static readonly RoutedUICommand ControlsManager = new RoutedUICommand("Controls Manager", "ControlsManager", typeof(MainWnd));
		public static readonly RoutedUICommand Options = new RoutedUICommand("Options", "Options", typeof(MainWnd));
		public static readonly RoutedUICommand CheckUpdates = new RoutedUICommand("Check for Updates", "CheckUpdates", typeof(MainWnd));

		#endregion

		#region internal data

		/// <summary>
		/// Upper bound of the recent projects list; AddRecentProject cuts the list to this many
		/// entries after putting the newest first.
		/// </summary>
		private const int MAX_RECENT_PROJECTS = 10;
		/// <summary>
		/// Preset entries of the zoom combo box, in percent; the slider and typed text can give
		/// other values.
		/// </summary>
		private static readonly int[] ZoomSteps = { 25, 50, 75, 100, 150, 200, 300, 400 };

		/// <summary>
		/// Created once in the constructor and reused for every new, opened or closed project;
		/// handlers check RootItem to tell whether a project is open.
		/// </summary>
		private Project _project;
		/// <summary>
		/// Follows the docking manager's active document through dockManager_ActiveDocumentChanged;
		/// null when no document or a non-ITabDocument is active. Command handlers read this
		/// instead of asking the docking manager.
		/// </summary>
		private ITabDocument _activeDocument;
		/// <summary>
		/// One controller per status slot, filled in the constructor; the status methods index it
		/// directly, so a slot not added there throws KeyNotFoundException.
		/// </summary>
		private readonly Dictionary<EStatusItem, StatusBarItemController> _statusItems = new Dictionary<EStatusItem, StatusBarItemController>();
		/// <summary>
		/// Non-null only between ModalProcessStart and ModalProcessEnd; it is also the flag that
		/// refuses a second start.
		/// </summary>
		private InitializeWindow _modalProcessWindow;
		/// <summary>
		/// Set while a document type's command is raised again on the document, so a command that
		/// routes back to this window is not forwarded a second time.
		/// </summary>
		private bool _forwardingCommand;
		/// <summary>
		/// Set while ShowZoom writes the slider and combo box, so their change events do not send
		/// the value back to the document.
		/// </summary>
		private bool _zoomUpdating;
		/// <summary>
		/// Keeps the layout restore and the update check in Window_Loaded to the first Loaded
		/// event.
		/// </summary>
		private bool _layoutRestored;

		#endregion

		#region constructor/initialization

		public MainWnd()
		{
			InitializeComponent();
			Title = Properties.Resources.CaptionStudio;

			// Seven slots. First through Fifth are cleared on every document switch; Main and
			// UserSpecific are left alone there.
			_statusItems[EStatusItem.Main] = new StatusBarItemController(imgStatusMain, txtStatusMain);
			_statusItems[EStatusItem.First] = new StatusBarItemController(imgStatus1, txtStatus1);
			_statusItems[EStatusItem.Second] = new StatusBarItemController(imgStatus2, txtStatus2);
			_statusItems[EStatusItem.Third] = new StatusBarItemController(imgStatus3, txtStatus3);
			_statusItems[EStatusItem.Fourth] = new StatusBarItemController(imgStatus4, txtStatus4);
			_statusItems[EStatusItem.Fifth] = new StatusBarItemController(imgStatus5, txtStatus5);
			_statusItems[EStatusItem.UserSpecific] = new StatusBarItemController(imgStatusUser, txtStatusUser);

			_contOutline.Title = Properties.Resources.StrDocOutline;
			_contSchemaMap.Title = _contSchemaMap.schemaCtrl.Caption;
			InitializeZoom();

			// The splash shows progress while the parts below are created in order. An exception
			// skips the remaining steps and is shown, and the constructor still completes.
			var splash = new InitializeWindow();
			splash.Show();
			try
			{
				splash.SetAction("Creating the project...");
				_project = new Project(this, _contProject.treeProject, dockManager, _contProperties.thePropsView);

				// the options first: the project types register their options pages
				splash.SetAction("Loading the options...");
				OptionsManager.Initialize(this);

				// the tool tray before any document type's toolbars are shown
				DesignerToolsManager.Initialize(toolsTray, basicToolBar);

				splash.SetAction("Loading the project types...");
				ProjectTypeManager.Initialize(this);

				// the document types' toolbar commands go to the active document
				CommandsManager.Initialize(this, DocumentCommand_Executed, DocumentCommand_CanExecute);

				splash.SetAction("Loading the toolbox...");
				ToolboxManager.Initialize(this, _contToolbox.theToolbox);

				// the property grid shows what the toolbox defines as editable for the document's framework
				WPG.PropertyGrid.EditableFilter = (instance, propertyName, framework) =>
					HasControlEditableProperty(null, instance.GetType(), propertyName, framework);

				// A malformed RecentProjectsXml throws from LoadXml here and lands in the catch,
				// with the steps before it already done.
				FillRecentProjectsMenu(LoadRecentProjects());
			}
			catch (Exception ex)
			{
				ShowException(ex);
			}
			finally
			{
				splash.Close();
			}
		}

		/// <summary>
		/// The main window (the sandbox of the studio).
		/// </summary>
		internal static MainWnd Current
		{
			get { return App.CurrentMainWindow; }
		}

		#endregion

		#region IStudioSandbox: status bar

		public void SetStatusText(EStatusItem statusItem, string text, bool isDefault)
		{
			// Looks the controller up by slot; text and isDefault are passed on unchanged.
			_statusItems[statusItem].SetText(text, isDefault);
		}

		public void SetStatusIcon(EStatusItem statusItem, ImageSource icon, object iconToolTip, bool isDefault)
		{
			_statusItems[statusItem].SetIcon(icon, iconToolTip, isDefault);
		}

		public void SetStatusInfo(EStatusItem statusItem, string text, ImageSource icon, object iconToolTip, bool isDefault)
		{
			StatusBarItemController item = _statusItems[statusItem];
			item.SetText(text, isDefault);
			item.SetIcon(icon, iconToolTip, isDefault);
		}

		public void ClearStatus(EStatusItem statusItem)
		{
			_statusItems[statusItem].Clear();
		}

		#endregion

		#region IStudioSandbox: properties, collections, strings

		public void ShowProperties(object instance, ITabDocument instanceOwner)
		{
			// a properties proxy (e.g. of a form page) tells whether the toolbox filter applies to it
			var proxy = instance as IToolboxPropertiesProxy;
			// Objects that are not proxies are always filtered, while a proxy decides for itself;
			// the flag is set before the instance is handed over.
			_contProperties.thePropsView.FilterProperties = proxy == null || proxy.IsPropertiesFiltered;
			_contProperties.thePropsView.SetInstance(instance, instanceOwner);
		}

		public void ShowMultiProperties(object[] instances, ITabDocument instanceOwner)
		{
			// Several selected objects are always filtered by the toolbox's editable properties.
			_contProperties.thePropsView.FilterProperties = true;
			_contProperties.thePropsView.SetInstances(instances, instanceOwner);
		}

		public void ResetProperties()
		{
			_contProperties.Reset();
		}

		public void FocusPropertyGrid(bool focusName)
		{
			_contProperties.SetAsActive();
			if (focusName)
				_contProperties.FocusName(true);
			else
				_contProperties.thePropsView.FocusLastProperty();
		}

		public void EditCollection(object instance, string propertyName, Window owner = null)
		{
			var wnd = new WPG.Windows.CollectionWindow(instance, propertyName);
			// The owner falls back to the main window when the caller gives none.
			wnd.Owner = owner ?? this;
			if (wnd.ShowDialog() == true)
			{
				// the items were changed in place: the document has to be saved, the grid shows them anew
				if (_activeDocument != null)
					_activeDocument.IsModified = true;
				_contProperties.thePropsView.Refresh();
			}
		}

		public string EditString(FrameworkElement ownerElement, string title, string input = null)
		{
			var wnd = new WPG.Windows.StringWindow(input);
			// The owner is the window holding ownerElement, or the main window when no element is
			// given or the element is in no window.
			wnd.Owner = (ownerElement != null ? Window.GetWindow(ownerElement) : null) ?? this;
			if (title != null)
				wnd.Title = title;

			// Null means cancelled, so callers can tell it apart from an empty edited text.
			return wnd.ShowDialog() == true ? wnd.EditedText : null;
		}

		#endregion

		#region IStudioSandbox: files and project items

		public void CreateFile(string fileName, string xmlData)
		{
			// Creates any missing folders of the path first, then writes the text, replacing an
			// existing file.
			Directory.CreateDirectory(Path.GetDirectoryName(fileName));
			File.WriteAllText(fileName, xmlData);
		}

		public FileParts CopyFile(FileParts sourceFile, string targetFolder, bool renameIfExists)
		{
			// Keeps the source's file name and changes only its folder.
			return CopyFileTo(sourceFile.FullPath, new FileParts(sourceFile.FullPath) { Directory = targetFolder }, renameIfExists);
		}

		public FileParts CopyFile(string sourceFilePath, string targetFolder, string targetFileName)
		{
			// Never renames, so an existing target file is overwritten.
			return CopyFileTo(sourceFilePath, new FileParts(Path.Combine(targetFolder, targetFileName)), false);
		}

		public FileParts CopyFile(FileParts sourceFile, FileParts targetFile, bool renameIfExists)
		{
			return CopyFileTo(sourceFile.FullPath, targetFile, renameIfExists);
		}

		public ProjectItemFile ImportFile(string filePath, bool renameIfExists)
		{
			return _project.ImportFile(filePath, renameIfExists, false);
		}

		public ProjectItemFile NewProjectItem(string itemName, DocumentType docType, ProjectItemBase parentItem)
		{
			// the new file goes into the parent's folder (the parent itself when it is one)
			ProjectItemBase folder = parentItem;
			// Walks up from the given item to its nearest folder; a linked localization under a
			// form in folder Forms resolves to Forms.
			while (folder != null && !(folder is ProjectItemFolder))
				folder = folder.ParentItem;
			// A null parent, or an item with no folder above it, puts the file in the project's
			// root item.
			var parentFolder = (ProjectItemFolder)(folder ?? _project.RootItem);

			// A match that is not a file, such as a folder of that name, is ignored and a new file
			// is created.
			var existingItem = parentFolder.FindItem(itemName, true) as ProjectItemFile;
			if (existingItem != null)
			{
				// Yes returns the existing item instead of a new one; No returns null, which
				// callers must handle.
				if (ShowMessage(string.Format(Properties.Resources.StrFileExists, itemName), Properties.Resources.CaptionFileExists,
						MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
					return null;
				return existingItem;
			}

			return _project.NewFile(itemName, docType, parentFolder, true);
		}

		public void SetDocumentActive(ProjectItemBase document)
		{
			_project.OpenOrActivateFile(document, false);
		}

		public Window AppWindow
		{
			get { return this; }
		}

		#endregion

		#region IStudioSandbox: toolbox

		[Obsolete("Not safe when no toolbox is loaded. Use the other version of this method!")]
		public Type GetConfiguringObjectType(Type configuredType)
		{
			return ToolboxManager.GetConfiguringObjectType(configuredType);
		}

		public Type GetConfiguringObjectType(Guid uidDocType, Type configuredType)
		{
			return ToolboxManager.GetConfiguringObjectType(uidDocType, configuredType);
		}

		public ToolboxItem GetToolboxItem(Type forType)
		{
			return ToolboxManager.GetItem(forType);
		}

		public SourceMappingBase[] GetSourceMapping(Type forType)
		{
			return ToolboxManager.GetSourceMapping(forType);
		}

		public IEnumerable<EditableProperty> GetControlEditableProperties(Guid? uidDocType, Type forType)
		{
			return ToolboxManager.GetEditableProperties(uidDocType, forType);
		}

		public bool HasControlEditableProperty(Guid? uidDocType, Type forType, string propertyName, ECodeFramework? framework = null)
		{
			// True when the toolbox lists an editable property of that name for the type. With a
			// framework given, the property must also be allowed for it; a null framework accepts
			// any. The property grid's filter set in the constructor calls this with a null
			// document type.
			return ToolboxManager.GetEditableProperties(uidDocType, forType)
				.Any(p => p.Name == propertyName && (framework == null || p.IsFrameworkAllowed(framework.Value)));
		}

		public ToolBar GetToolbar(string toolbarName)
		{
			return DesignerToolsManager.GetTools(toolbarName);
		}

		#endregion

		#region IStudioSandbox: messages and windows

		public MessageBoxResult ShowMessage(string message, string caption, MessageBoxButton buttons, MessageBoxImage image)
		{
			return MessageBox.Show(this, message, caption, buttons, image);
		}

		public MessageBoxResult ShowQuestion(string message, string caption, bool withCancel)
		{
			return MessageBox.Show(this, message, caption, withCancel ? MessageBoxButton.YesNoCancel : MessageBoxButton.YesNo,
				MessageBoxImage.Question);
		}

		public void ShowException(Exception ex)
		{
			ShowExceptionWindow(ex, false);
		}

		public MessageBoxResult ShowException(Exception ex, bool withDetail, MessageBoxButton buttons, MessageBoxImage image)
		{
			string message = StrHelper.BuildErrorMessage(ex);
			if (withDetail && ex.StackTrace != null)
				message += Environment.NewLine + Environment.NewLine + ex.StackTrace;

			return MessageBox.Show(this, message, Properties.Resources.CaptionTrouble, buttons, image);
		}

		public void ShowWarning(Exception ex)
		{
			ShowExceptionWindow(ex, true);
		}

		public bool? ShowWindow(Window window)
		{
			// Gives an ownerless dialog the main window as owner, but only once this window is
			// loaded and never for the main window itself.
			if (window.Owner == null && window != this && IsLoaded)
				window.Owner = this;
			return window.ShowDialog();
		}

		public bool ModalProcessStart(string caption, string message)
		{
			// Refuses to nest: a second start while one runs returns false and changes nothing.
			if (_modalProcessWindow != null)
				return false;

			_modalProcessWindow = new InitializeWindow();
			_modalProcessWindow.Owner = this;
			_modalProcessWindow.Title = caption;
			// The main window stays disabled until ModalProcessEnd, so each successful start needs
			// a matching end.
			IsEnabled = false;
			Cursor = System.Windows.Input.Cursors.Wait;
			_modalProcessWindow.Show();
			_modalProcessWindow.SetAction(message);
			return true;
		}

		public bool ModalProcessUpdate(string message)
		{
			// False when no process runs, for example after ModalProcessEnd.
			if (_modalProcessWindow == null)
				return false;

			_modalProcessWindow.SetAction(message);
			return true;
		}

		public bool ModalProcessEnd()
		{
			if (_modalProcessWindow == null)
				return false;

			_modalProcessWindow.Close();
			_modalProcessWindow = null;
			IsEnabled = true;
			Cursor = null;
			return true;
		}

		#endregion

		#region IStudioSandbox: localizations, outline

		public LocalizableProperty[] GetLocalizableProperties(ITabDocument targetDocument)
		{
			return CollectLocalizableProperties(targetDocument, null);
		}

		public LocalizableProperty[] GetLocalizableProperties(ProjectItemBase projectItem)
		{
			// the item is shown by its own editor or, for a virtual item, by its parent's
			return CollectLocalizableProperties(projectItem?.GetVirtualEditor(), projectItem);
		}

		public LocalizationsCollection GetLocalizations(ITabDocument targetDocument)
		{
			return GetLocalizations(targetDocument.ProjectTreeItem);
		}

		public LocalizationsCollection GetLocalizations(ProjectItemFile targetItem)
		{
			var localizations = new LocalizationsCollection();
			if (targetItem == null)
				return localizations;

			// Each linked child whose document type is the localization type adds one entry keyed
			// by its link name; other children are skipped.
			foreach (ProjectItemLinked item in targetItem.ChildItems.OfType<ProjectItemLinked>())
			{
				if (item.DocumentType == null || item.DocumentType.Uid != DocumentType.LocalizationUid)
					continue;

				// an open localization editor holds the current texts, else they are read from the file
				var resources = item.Editor?.GetData() as ResxDocument;
				// A closed localization whose file is missing on disk is left out of the result.
				if (resources == null && File.Exists(item.FullPath))
				{
					resources = new ResxDocument();
					resources.Load(item.FullPath);
				}
				if (resources != null)
					localizations[item.LinkName] = resources;
			}
			return localizations;
		}

		public ProjectItemLinked NewLocalization(ProjectItemBase parentItem, string cultureCode)
		{
			// GetCultureInfo throws CultureNotFoundException for an unknown culture code before
			// the project is touched.
			return _project.NewLinkedLang(parentItem, CultureInfo.GetCultureInfo(cultureCode), false);
		}

		public void RefreshOutlineSource(IOutlineSource source)
		{
			_contOutline.SetSource(source);
		}

		#endregion

		#region active document

		/// <summary>
		/// Moves the toolbars, toolbox groups, status slots, property grid framework, schema map,
		/// outline and zoom from the previous document to the new one.
		/// </summary>
		private void dockManager_ActiveDocumentChanged(object sender, EventArgs e)
		{
			var document = dockManager.ActiveDocument as ITabDocument;
			// Returns early on repeats so a document's tools are not hidden and shown again for no
			// change.
			if (document == _activeDocument)
				return;

			ITabDocument previous = _activeDocument;
			_activeDocument = document;

			// The previous document updates its toolbar with false before that toolbar is hidden;
			// a document without a type had no toolbar shown.
			if (previous != null && previous.DocumentType != null)
			{
				previous.UpdateTools(DesignerToolsManager.GetTools(previous.DocumentType.Uid), false);
				DesignerToolsManager.ShowTools(previous.DocumentType.Uid, false);
			}

			// the slots the documents fill
			ClearStatus(EStatusItem.First);
			ClearStatus(EStatusItem.Second);
			ClearStatus(EStatusItem.Third);
			ClearStatus(EStatusItem.Fourth);
			ClearStatus(EStatusItem.Fifth);

			DocumentType documentType = document?.DocumentType;
			// A null uid is passed when no typed document is active.
			ToolboxManager.ShowGroups(documentType?.Uid);
			if (documentType != null)
			{
				// Here the toolbar is shown first and then updated by the document, the reverse of
				// the order used for the previous document.
				DesignerToolsManager.ShowTools(documentType.Uid, true);
				document.UpdateTools(DesignerToolsManager.GetTools(documentType.Uid), true);
			}
			// Null clears the grid's target framework when no typed document is active.
			_contProperties.thePropsView.TargetFramework = documentType?.CodeFramework;

			if (document != null)
			{
				document.ShowStatusInfo();
				_contSchemaMap.schemaCtrl.OwnerTabDocument = document;
			}
			else
			{
				// With no document, the property grid is reset and the schema map is emptied.
				ResetProperties();
				_contSchemaMap.schemaCtrl.OwnerTabDocument = null;
				_contSchemaMap.schemaCtrl.SchemaMap = null;
			}
			// The outline source is the document itself or, for a proxy, its inner document; null
			// when neither is an IOutlineSource.
			_contOutline.SetSource(document as IOutlineSource ?? (document as ProxyDocumentContent)?.InnerTabDoc as IOutlineSource);

			// Runs last so the zoom control reflects the new _activeDocument.
			ShowZoom();
		}

		#endregion

		#region zoom

		private void InitializeZoom()
		{
			Slider slider = zoomCtrl.sliderPerc;
			// The slider covers 20 to 400 percent; typed values outside this range still reach the
			// document unchanged, and the slider then just shows its end.
			slider.Minimum = 20;
			slider.Maximum = 400;
			slider.SmallChange = 5;
			slider.LargeChange = 25;
			slider.Width = 120;
			slider.VerticalAlignment = VerticalAlignment.Center;
			slider.ValueChanged += zoomSlider_ValueChanged;

			ComboBox combo = zoomCtrl.cmbPerc;
			combo.IsEditable = true;
			combo.Width = 70;
			foreach (int zoom in ZoomSteps)
				combo.Items.Add(FormatZoom(zoom));
			combo.SelectionChanged += zoomCombo_SelectionChanged;
			// Typed text is applied when the combo box loses focus or Enter is pressed; an entry
			// picked from the list goes through SelectionChanged.
			combo.LostFocus += (sender, e) => ApplyZoomText(combo.Text);
			combo.KeyDown += zoomCombo_KeyDown;

			// No document is active at construction, so this disables the control at 100.
			ShowZoom();
		}

		/// <summary>
		/// Shows the active document's zoom; the control is off for documents without zoom.
		/// </summary>
		private void ShowZoom()
		{
			bool supportsZoom = _activeDocument != null && _activeDocument.SupportsZoom;
			int zoom = supportsZoom ? _activeDocument.Zoom : 100;

			// Setting the slider's Value raises ValueChanged at once; the flag makes SetZoom
			// ignore that echo.
			_zoomUpdating = true;
			try
			{
				zoomCtrl.IsEnabled = supportsZoom;
				zoomCtrl.sliderPerc.Value = zoom;
				zoomCtrl.cmbPerc.Text = FormatZoom(zoom);
			}
			finally
			{
				_zoomUpdating = false;
			}
		}

		private void SetZoom(int zoom)
		{
			// Ignores echoes from ShowZoom and documents without zoom.
			if (_zoomUpdating || _activeDocument == null || !_activeDocument.SupportsZoom)
				return;

			_activeDocument.Zoom = zoom;
			// Shown again from the document's own Zoom, so typing 130 moves the slider to 130 and
			// formats the combo box as "130 %".
			ShowZoom();
		}

		private void ApplyZoomText(string text)
		{
			int zoom;
			// Removes every % sign and surrounding blanks before parsing: "150 %", "150%" and "
			// 150 " all give 150. Text such as "abc" or an empty box restores the shown zoom
			// instead.
			if (int.TryParse((text ?? string.Empty).Replace("%", string.Empty).Trim(), out zoom))
				SetZoom(zoom);
			else
				ShowZoom();
		}

		private static string FormatZoom(int zoom)
		{
			return zoom + " %";
		}

		private void zoomSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			// The slider's double is rounded to a whole percent: 132.6 gives 133.
			SetZoom((int)Math.Round(e.NewValue));
		}

		private void zoomCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Only a newly chosen entry is applied; clearing the selection does nothing.
			if (e.AddedItems.Count > 0)
				ApplyZoomText(e.AddedItems[0] as string);
		}

		private void zoomCombo_KeyDown(object sender, KeyEventArgs e)
		{
			// Enter is marked handled so it goes no further once the typed zoom is applied.
			if (e.Key == Key.Enter)
			{
				ApplyZoomText(zoomCtrl.cmbPerc.Text);
				e.Handled = true;
			}
		}

		#endregion

		#region window events

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			if (!_layoutRestored)
			{
				_layoutRestored = true;
				string layout = Properties.Settings.Default.DockingLayoutXml;
				if (!string.IsNullOrEmpty(layout))
				{
					try
					{
						dockManager.RestoreLayout(new StringReader(layout));
					}
					catch (XmlException)
					{
						// a damaged layout is dropped; the window keeps the layout of its XAML
					}
				}

				// Started once per window, after the layout restore.
				UpdateManager.StartAsyncCheck();
			}
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			// Cancelling the save prompt cancels closing, and the layout is not saved either.
			if (!CanCloseProject())
			{
				e.Cancel = true;
				return;
			}

			var layout = new StringWriter();
			dockManager.SaveLayout(layout);
			Properties.Settings.Default.DockingLayoutXml = layout.ToString();
			// Save writes all settings, including the last-used paths the dialogs set without
			// saving.
			Properties.Settings.Default.Save();

			_project?.Close();
		}

		#endregion

		#region commands: project

		private void ProjectOpen_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Project commands need an open project, meaning a root item.
			e.CanExecute = _project != null && _project.RootItem != null;
		}

		private void NewProject_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Asks to save the current project first; cancelling keeps it open and shows no
			// dialog.
			if (!CanCloseProject())
				return;

			var dlg = new NewProjectWindow(this);
			// The dialog starts at the last folder used for a new project, and the chosen folder
			// is remembered.
			dlg.ProjectPath = Properties.Settings.Default.LastNewProjectPath;
			if (dlg.ShowDialog() == true)
			{
				Properties.Settings.Default.LastNewProjectPath = dlg.ProjectPath;
				_project.New(dlg.SelectedProjectType, dlg.ProjectPath, dlg.ProjectName);
				AddRecentProject(_project.FileName);
			}
		}

		private void OpenProject_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			var dlg = new OpenFileDialog();
			dlg.Filter = ProjectTypeManager.FilesFilter;
			dlg.CheckFileExists = true;
			if (!string.IsNullOrEmpty(Properties.Settings.Default.LastOpenProjectPath))
				dlg.InitialDirectory = Properties.Settings.Default.LastOpenProjectPath;

			if (dlg.ShowDialog(this) == true)
			{
				Properties.Settings.Default.LastOpenProjectPath = Path.GetDirectoryName(dlg.FileName);
				// LoadProject does nothing when this project is already the open one.
				LoadProject(dlg.FileName);
			}
		}

		private void RecentProject_Click(object sender, RoutedEventArgs e)
		{
			// Tag holds the full path set by FillRecentProjectsMenu; the header cannot be used
			// because its underscores are doubled.
			LoadProject((string)((MenuItem)sender).Tag);
		}

		private void Save_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			_project.SaveSelected();
		}

		private void SaveAs_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			_project.SaveAs();
			// AddRecentProject skips a null or empty file name.
			AddRecentProject(_project.FileName);
		}

		private void SaveAll_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			_project.SaveAll();
		}

		private void CloseProject_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (CanCloseProject())
				_project.Close();
		}

		private void Exit_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			Close();
		}

		private void NewFile_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// The new file goes into the folder item selected in the tree.
			_project.NewItem(_project.SelectedFolderItem);
		}

		private void NewFolder_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			_project.NewFolder();
		}

		private void AddExistingFile_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			var dlg = new OpenFileDialog();
			dlg.Filter = ProjectTypeManager.GetDocumentFilesFilter(_project.ProjectType);
			dlg.CheckFileExists = true;
			dlg.Multiselect = true;
			if (!string.IsNullOrEmpty(Properties.Settings.Default.LastOpenFilePath))
				dlg.InitialDirectory = Properties.Settings.Default.LastOpenFilePath;

			if (dlg.ShowDialog(this) == true)
			{
				// FileName is the first picked file; its folder is remembered for the next dialog.
				Properties.Settings.Default.LastOpenFilePath = Path.GetDirectoryName(dlg.FileName);
				foreach (string fileName in dlg.FileNames)
					_project.ImportFile(fileName, false, false);
			}
		}

		private void Localize_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			var item = _project?.TreeSelectedItem as ProjectItemFile;
			// A null project or selection disables Localize, as does a file whose document type
			// does not support localization.
			e.CanExecute = item != null && item.DocumentType != null && item.DocumentType.SupportsLocalization;
		}

		private void Localize_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			_project.NewLinkedLang(_project.TreeSelectedItem);
		}

		private void RemoveItem_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			ProjectItemBase item = _project?.TreeSelectedItem;
			// The root can be neither deleted nor excluded.
			e.CanExecute = item != null && !(item is ProjectItemRoot);
		}

		/// <summary>
		/// Delete goes to the selected project item while the project tree has the focus (a document handles its own).
		/// </summary>
		private void TreeDelete_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			RemoveItem_CanExecute(sender, e);
			// Without the focus check, the Delete key would act on the tree's selection while a
			// document has the focus.
			e.CanExecute = e.CanExecute && _contProject.treeProject.IsKeyboardFocusWithin;
		}

		private void DeleteItem_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			_project.RemoveItemSelected(false);
		}

		private void ExcludeItem_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			_project.RemoveItemSelected(true);
		}

		#endregion

		#region commands: active document

		private void ActiveDocument_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = _activeDocument != null;
		}

		private void CloseDocument_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// its open linked files (e.g. localizations) are closed with it, so their changes are asked about too
			ProjectItemFile item = _activeDocument.ProjectTreeItem;
			// Asks when the document or any open child editor (such as a localization) has
			// changes; Cancel keeps the document open, and No closes it without saving.
			if (item != null && (_activeDocument.IsModified || item.ChildItems.Any(child => child.Editor != null && child.Editor.IsModified)))
			{
				var dlg = new SaveModifiedWindow(this);
				dlg.AddModifiedItem(item);
				dlg.ShowDialog();
				if (dlg.Result == MessageBoxResult.Cancel)
					return;
				if (dlg.Result == MessageBoxResult.Yes)
					_project.SaveFile(item);
			}
			// A document with a project item closes through the project; one without closes
			// directly through the docking manager.
			if (item != null)
				_project.CloseFile(item, false);
			else
				dockManager.ActiveDocument.Close();
		}

		private void Undo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Documents without an undo engine keep Undo and Redo disabled.
			e.CanExecute = _activeDocument != null && _activeDocument.UndoEngine != null && _activeDocument.UndoEngine.CanUndo;
		}

		private void Undo_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			_activeDocument.UndoEngine.Undo();
		}

		private void Redo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = _activeDocument != null && _activeDocument.UndoEngine != null && _activeDocument.UndoEngine.CanRedo;
		}

		private void Redo_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			_activeDocument.UndoEngine.Redo();
		}

		private void Cut_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// The command parameter goes to the document unchanged, for the check and for the
			// action.
			e.CanExecute = _activeDocument != null && _activeDocument.CanCut(e.Parameter);
		}

		private void Cut_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			_activeDocument.Cut(e.Parameter);
		}

		private void Copy_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = _activeDocument != null && _activeDocument.CanCopy(e.Parameter);
		}

		private void Copy_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			_activeDocument.Copy(e.Parameter);
		}

		private void Paste_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = _activeDocument != null && _activeDocument.CanPaste(e.Parameter);
		}

		private void Paste_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			_activeDocument.Paste(e.Parameter);
		}

		/// <summary>
		/// A command of a document type's toolbar (bound by the CommandsManager): raised again on the active
		/// document, whose own command bindings run it.
		/// </summary>
		private void DocumentCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Null for commands outside the active document's type and during forwarding, which
			// leaves the event unhandled for other bindings.
			IInputElement target = DocumentCommandTarget(e.Command);
			if (target == null)
				return;

			// If the document has no binding, the re-raised command bubbles back up to this
			// window; the flag makes DocumentCommandTarget return null then, instead of forwarding
			// again.
			_forwardingCommand = true;
			try
			{
				((RoutedCommand)e.Command).Execute(e.Parameter, target);
			}
			finally
			{
				_forwardingCommand = false;
			}
			// Marked handled only after a real forward.
			e.Handled = true;
		}

		private void DocumentCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			IInputElement target = DocumentCommandTarget(e.Command);
			if (target == null)
				return;

			_forwardingCommand = true;
			try
			{
				// Passes on the document's own answer, which is false when nothing on the
				// document's route handles the command.
				e.CanExecute = ((RoutedCommand)e.Command).CanExecute(e.Parameter, target);
			}
			finally
			{
				_forwardingCommand = false;
			}
			e.Handled = true;
		}

		/// <summary>
		/// The active document when the command is one of its type's commands; null while a command is being
		/// forwarded (the document did not handle it, so it came back here).
		/// </summary>
		private IInputElement DocumentCommandTarget(ICommand command)
		{
			// Returns null for commands that are not routed and for missing or untyped documents.
			if (_forwardingCommand || !(command is RoutedCommand) || _activeDocument == null || _activeDocument.DocumentType == null)
				return null;
			// Only commands the CommandsManager registered for the active document's type are
			// forwarded; another type's toolbar command is left unhandled here.
			if (!CommandsManager.IsRegistered(command, _activeDocument.DocumentType))
				return null;

			// an editor that is no DocumentContent is shown in a proxy; its command bindings are its own
			var proxy = _activeDocument as ProxyDocumentContent;
			return (proxy != null ? proxy.InnerTabDoc : _activeDocument) as IInputElement;
		}

		#endregion

		#region commands: tools, help

		private void ControlsManager_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			ShowWindow(new ControlsManagerWindow());
		}

		private void Options_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			ShowWindow(new OptionsWindow(OptionsManager.GetOptions()));
		}

		private void CheckUpdates_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				Cursor = System.Windows.Input.Cursors.Wait;
				// A synchronous check, unlike the background check on first load; the
				// configuration flag decides whether prerelease versions count.
				if (UpdateManager.CheckVersion(StudioConfig.VersionUpdateAllowPrerelease))
					UpdateManager.Update(this);
				else
					UpdateManager.ShowUptodate(this);
			}
			catch (Exception ex)
			{
				ShowException(ex);
			}
			finally
			{
				Cursor = null;
			}
		}

		#endregion

		#region helpers

		/// <summary>
		/// Asks to save what is modified before the project is closed. False: the user cancelled.
		/// </summary>
		private bool CanCloseProject()
		{
			// With no project open, there is nothing to ask about.
			if (_project == null || _project.RootItem == null)
				return true;

			// With modified documents, one dialog lists them, plus the project itself when it is
			// modified. Yes saves everything, No discards, and any other result stops the close.
			List<ITabDocument> modifiedDocuments = _project.ModifiedDocuments;
			if (modifiedDocuments.Count > 0)
			{
				var dlg = new SaveModifiedWindow(this);
				if (_project.IsModified)
					dlg.AddModifiedItem(_project.RootItem);
				foreach (ITabDocument document in modifiedDocuments)
				{
					// Documents without a project item cannot be listed, yet they still cause the
					// dialog to be shown.
					if (document.ProjectTreeItem != null)
						dlg.AddModifiedItem(document.ProjectTreeItem);
				}
				dlg.ShowDialog();

				switch (dlg.Result)
				{
					case MessageBoxResult.Yes:
						_project.SaveAll();
						return true;
					case MessageBoxResult.No:
						return true;
					default:
						return false;
				}
			}

			// When only the project is modified, a Yes/No/Cancel question is asked instead of the
			// dialog.
			if (_project.IsModified)
			{
				switch (ShowQuestion(Properties.Resources.StrCloseProject, Properties.Resources.CaptionStudio, true))
				{
					case MessageBoxResult.Yes:
						_project.Save();
						return true;
					case MessageBoxResult.No:
						return true;
					default:
						return false;
				}
			}
			return true;
		}

		private void LoadProject(string projectFilePath)
		{
			// The same file (compared case-insensitively) or a cancelled save prompt means no
			// reload.
			if (string.Compare(_project.FileName, projectFilePath, true) == 0 || !CanCloseProject())
				return;

			try
			{
				_project.Load(projectFilePath);
				AddRecentProject(projectFilePath);
			}
			catch (ProjectNotFoundException)
			{
				// A missing project offers to drop it from the recent list; other exceptions go on
				// to the caller.
				if (ShowMessage(string.Format(Properties.Resources.MsgDelPrjFromHistory, projectFilePath), Properties.Resources.CaptionStudio,
						MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
					RemoveRecentProject(projectFilePath);
			}
		}

		private void ShowExceptionWindow(Exception ex, bool isWarning)
		{
			var wnd = new ExceptionWindow();
			// Owner is set only once the window is loaded, because the constructor can report
			// errors before the window has been shown.
			if (IsLoaded)
				wnd.Owner = this;
			wnd.Exception = ex;
			wnd.IsWarning = isWarning;
			wnd.ShowDialog();
		}

		/// <summary>
		/// Copies a file; when the target exists and renameIfExists is set, the target's base name gets the first free
		/// number ("Form 1", "Form 2" ...). Returns the target's parts.
		/// </summary>
		private static FileParts CopyFileTo(string sourceFilePath, FileParts targetFile, bool renameIfExists)
		{
			// With "Form" taken, tries "Form 1", then "Form 2", and so on, each time from the
			// original base name, until the path is free.
			if (renameIfExists)
			{
				string baseName = targetFile.BaseName;
				for (int index = 1; File.Exists(targetFile.FullPath); index++)
					targetFile.BaseName = baseName + " " + index;
			}

			// Paths are compared case-insensitively after full resolution. Copying a file onto
			// itself is skipped; otherwise an existing target is overwritten.
			if (string.Compare(Path.GetFullPath(sourceFilePath), Path.GetFullPath(targetFile.FullPath), true) != 0)
				File.Copy(sourceFilePath, targetFile.FullPath, true);

			return targetFile;
		}

		/// <summary>
		/// The localizable properties of the document's named controls ("control.Property" and its value): those the
		/// toolbox of the document type marks as localizable, of the controls it marks as localizable.
		/// </summary>
		private static LocalizableProperty[] CollectLocalizableProperties(ITabDocument document, ProjectItemBase forItem)
		{
			var properties = new List<LocalizableProperty>();
			// An empty array, not null, for no document or no document type.
			if (document == null || document.DocumentType == null)
				return properties.ToArray();

			Guid uidDocType = document.DocumentType.Uid;
			// Tracks the control.Property names already added, so a name repeated in the controls
			// list is added once and the first value wins.
			var names = new HashSet<string>();
			ControlInfoCollection controls = document.QueryAllControls(forItem);
			if (controls != null)
			{
				foreach (ControlInfo control in controls)
				{
					FrameworkElement element = control.Element;
					// Unnamed elements are skipped because the name is the key prefix: a TextBox
					// named txtCity with property Text gives "txtCity.Text".
					if (element == null || string.IsNullOrEmpty(element.Name) || !ToolboxManager.IsLocalizable(uidDocType, element.GetType()))
						continue;

					foreach (PropertyInfo property in ToolboxManager.GetLocalizableProperties(uidDocType, element.GetType()))
					{
						object value = property.GetValue(element, null);
						string name = element.Name + "." + property.Name;
						// Properties with a non-string value, such as a number, are skipped; null
						// is kept as a string value.
						if ((value == null || value is string) && names.Add(name))
							properties.Add(new LocalizableProperty(name, (string)value));
					}
				}
			}
			return properties.ToArray();
		}

		#endregion

		#region recent projects

		private static List<string> LoadRecentProjects()
		{
			var projects = new List<string>();
			string xml = Properties.Settings.Default.RecentProjectsXml;
			if (!string.IsNullOrEmpty(xml))
			{
				var doc = new XmlDocument();
				doc.LoadXml(xml);
				// Paths come back in stored order, most recent first, as AddRecentProject writes
				// them.
				foreach (XmlElement project in doc.DocumentElement.SelectNodes("Project"))
					projects.Add(project.GetAttribute("Path"));
			}
			return projects;
		}

		private void SaveRecentProjects(List<string> projects)
		{
			var doc = new XmlDocument();
			// Rebuilt from scratch on each save, so the stored XML holds exactly the given list.
			doc.LoadXml("<RecentProjects/>");
			foreach (string path in projects)
				doc.DocumentElement.AddElementAndAttr("Project", "Path", path);

			Properties.Settings.Default.RecentProjectsXml = doc.OuterXml;
			Properties.Settings.Default.Save();
			// The menu is refilled on each save so it matches the stored list.
			FillRecentProjectsMenu(projects);
		}

		private void AddRecentProject(string projectFilePath)
		{
			if (string.IsNullOrEmpty(projectFilePath))
				return;

			List<string> projects = LoadRecentProjects();
			// Moves an existing entry to the top instead of duplicating it (case-insensitive),
			// then cuts to MAX_RECENT_PROJECTS, so an eleventh project drops the oldest.
			projects.RemoveAll(path => string.Compare(path, projectFilePath, true) == 0);
			projects.Insert(0, projectFilePath);
			if (projects.Count > MAX_RECENT_PROJECTS)
				projects.RemoveRange(MAX_RECENT_PROJECTS, projects.Count - MAX_RECENT_PROJECTS);
			SaveRecentProjects(projects);
		}

		private void RemoveRecentProject(string projectFilePath)
		{
			List<string> projects = LoadRecentProjects();
			projects.RemoveAll(path => string.Compare(path, projectFilePath, true) == 0);
			SaveRecentProjects(projects);
		}

		private void FillRecentProjectsMenu(List<string> projects)
		{
			menuRecentProjects.Items.Clear();
			for (int i = 0; i < projects.Count; i++)
			{
				var item = new MenuItem();
				// Gives a header like "_1 C:\Projects\My__App.prj": the leading underscore makes
				// the number an access key, and doubling keeps the path's underscores literal.
				item.Header = string.Format("_{0} {1}", i + 1, projects[i].Replace("_", "__"));
				item.Tag = projects[i];
				item.Click += RecentProject_Click;
				menuRecentProjects.Items.Add(item);
			}
			// An empty list disables the submenu.
			menuRecentProjects.IsEnabled = projects.Count > 0;
		}

		#endregion
	}
}
