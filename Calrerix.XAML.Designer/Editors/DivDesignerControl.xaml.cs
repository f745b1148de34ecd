using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Xml;

using Calrerix.Controls.Design;
using Calrerix.Forms.Silverlight.Controls;
using Calrerix.Studio.Core;
using Calrerix.Studio.Core.Configuration;
using Calrerix.Studio.Core.Designers;
using Calrerix.Studio.Core.Exceptions;
using Calrerix.Studio.Core.Metadata;
using Calrerix.Studio.Core.Project;
using Calrerix.Studio.Core.UndoRedo;
using Calrerix.Studio.Core.Windows;
using Calrerix.Studio.Core.XmlSchema;
using Calrerix.Studio.Core.XAML;
using Calrerix.XAML.Designer.Controls;
using Calrerix.XAML.Designer.Windows;

using ContentPresenter = System.Windows.Controls.ContentPresenter;

namespace Calrerix.XAML.Designer.Editors
{
	[Editor("XAML Div Designer", "XAML designer based on a StackPanel element - enables to edit controls with relative positions")]
	public partial class DivDesignerControl : Adospace.AvalonDock.DocumentContent, ITabDocument, IParentTabDocument, IOutlineSource, IFormDesigner, IDesignFormContainer
	{
		#region Constants

		/// <summary>
		/// Name of the XMLSCHEMA_TARGETSYSTEM resource for page design panel.
		/// </summary>
		private const String XMLSCHEMA_TARGETSYSTEMUID_RESKEY = "XmlSchemaTargetSystemUidResourceKey";

		/// <summary>
		/// Name of the XMLSCHEMA_TARGETSYSTEM resource for page design panel.
		/// </summary>
		private const String XMLSCHEMA_TARGETSYSTEMNAME_RESKEY = "XmlSchemaTargetSystemNameResourceKey";

		/// <summary>
		/// Name of the XMLSCHEMA_RES resource for page design panel.
		/// </summary>
		private const String XMLSCHEMA_RESKEY = "XmlSchemaMapResourceKey";

		/// <summary>
		/// Name of the "focusafterload" resource for form design panel.
		/// </summary>
		private const string FocusAfterLoadResKey = "FocusAfterLoadResKey";

		/// <summary>
		/// Name of the "renameafterload" resource for form design panel.
		/// </summary>
		private const string RenameAfterLoadResKey = "RenameAfterLoadResKey";

		/// <summary>
		/// Uid of the tool bar with lot of buttons - for drawing controls, aliging controls, ...
		/// </summary>
		private const String TBDefaultUid = "Pages Designer: Alignment and Size";

		/// <summary>
		/// Uid of the toolbar with Paging related items - form page size and current page.
		/// </summary>
		private const String TBPagingUid = "Pages Designer: Paging";

		/// <summary>
		/// Uid of the toolbar with Form publishing capability stuff.
		/// </summary>
		private const String TBPublishtUid = "Pages Designer: Publish";

		/// <summary>
		/// Name of the Label element for displaying form page size.
		/// </summary>
		private const String LabelPageSizeName = "lblPageSize";

		/// <summary>
		/// Name of the ComboBox element for setting/changing form page size.
		/// </summary>
		private const String ComboPageSizeName = "comboPageSize";

		/// <summary>
		/// Name of the ComboBox element for selecting current form page.
		/// </summary>
		private const String ComboSelectPageName = "comboSelectPage";

		/// <summary>
		/// Name of the Button element for toggling grid visiblity.
		/// </summary>
		private const String GridButtonName = "toolGrid";

		/// <summary>
		/// Key of the "position" icon for status bar
		/// </summary>
		private const String StatusIconKey_Pos = "FormsDesigner_Status_IconKey_Pos";

		/// <summary>
		/// Key of the "size" icon for status bar
		/// </summary>
		private const String StatusIconKey_Size = "FormsDesigner_Status_IconKey_Size";

		/// <summary>
		/// Key of the "page size" icon for status bar
		/// </summary>
		protected const String StatusIconKey_PgSize = "FormsDesigner_Status_IconKey_PageSize";

		/// <summary>
		/// Name of abn attribute for custom controls assemblies locations.
		/// </summary>
		private const String CUSTOM_ASSEMBLIES_ATTR_NAME = "xmlns:CustomAssemblies";

		/// <summary>
		/// Command name
		/// </summary>
		private const String CMD_APPLYLOC = "ApplyLocalization";

		/// <summary>
		/// Command name
		/// </summary>
		private const String CMD_SL2HTML5 = "MIGRATE2HTML5";

		#endregion

		#region Private variables

		/// <summary>
		/// Gets or sets caching dictionary that maps control type against content property (and to save some time during reflection searches).
		/// </summary>
		private static Dictionary<String, String> _contentPropertyCache = new Dictionary<String, String>();

		/// <summary>
		/// Studio shell sandbox.
		/// </summary>
		protected static IStudioSandbox _studioSandbox = null;

		/// <summary>
		/// Shared resource dictionary.
		/// </summary>
		protected static ResourceDictionary _resRBGhtml = null;

		/// <summary>
		/// Flag that tells whether form in designer has been modified.
		/// </summary>
		private Boolean _isModified;

		/// <summary>
		/// Link to ChildItem in a tree project pane.
		/// </summary>
		protected ProjectItemFile _itemLink = null;

		/// <summary>
		/// Services for form designer - provide control operations, selection management
		/// </summary>
		protected DivDesignerServices _services = null;

		/// <summary>
		/// Currently loaded schema map.
		/// </summary>
		protected XmlSchemaMap _xmlSchema = null;

		internal FormPageDivProxy _pagePropsProxy = null;

		/// <summary>
		/// Metadata attached to loaded form.
		/// </summary>
		private XmlMetadata _metadata = null;

		/// <summary>
		/// Default styles applied to newly created controls.
		/// </summary>
		private Dictionary<Type, Style> _defaultStyles = null;

		/// <summary>
		/// Undo/Redo engine for designer.
		/// </summary>
		/// <see cref="UndoRedoEngine"/>
		private UndoRedoEngine _undoEngine = null;

		/// <summary>
		/// Stack to signal whether control-related events should be processed or not.
		/// </summary>
		private Stack<Boolean> _ignoreControlEvents = null;

		/// <summary>
		/// Stores (and caches) a list of referenced assemblies in the JAML file.
		/// </summary>
		private List<String> _referencedAssemblies = null;

		/// <summary>
		/// Combo box for selecting the current page.
		/// </summary>
		private ComboBox _comboSelPage = null;

		/// <summary>
		/// Infterface for outline source service.
		/// </summary>
		private IOutlineListener _outlineListener = null;

		/// <summary>
		/// Infterface flag - used for reporting changes for outline.
		/// </summary>
		private Boolean _isUndoRedoPropSet = false;

		#endregion

		#region Constructors, initialization, properties

		/// <summary>
		/// Initializes the <see cref="DivDesignerControl"></see> class.
		/// Just preload some status icons.
		/// </summary>
		static DivDesignerControl()
		{
			// this should preload and cache some static icons for the whole designer documet/tab lifetime
			ImageCache.Load("Calrerix.XAML.Designer;component/Resources/statPosition.png", StatusIconKey_Pos);
			ImageCache.Load("Calrerix.XAML.Designer;component/Resources/statSize.png", StatusIconKey_Size);
			ImageCache.Load("Calrerix.XAML.Designer;component/Resources/statPageSize.png", StatusIconKey_PgSize);
		}

		/// <summary>
		/// Initializes a new instance of the class.
		/// </summary>
		public DivDesignerControl()
			: base()
		{
			this.InitializeComponent();

			// create services - for designer communication betwen *.cs/*.wx parts
			_services = new DivDesignerServices(this);

			// create UNDO/REDO engine
			_undoEngine = new UndoRedoEngine();

			// custom assemblies
			_referencedAssemblies = new List<String>();

			// default styles
			_defaultStyles = new Dictionary<Type, Style>();

			// create stack
			_ignoreControlEvents = new Stack<Boolean>();

			// Create a schema map - to be like "shared/singleton" object for all several double-click loaded pages
			SchemaMap = new XmlSchemaMap();

			// page/form post prop support
			_pagePropsProxy = new FormPageDivProxy(this);
		}

		#endregion

		#region Public properties

		/// <summary>
		/// Gets/sets the current form page.
		/// </summary>
		/// <value></value>
		public Panel CurrentDesignPanel
		{
			get
			{
				if (ndPagesContainer.FormPage == null)
				{
					ndPagesContainer.FormPage = ndPagesContainer.Children[0] as NDFormPage;
				}

				return GetPageDesignPanel(ndPagesContainer.FormPage) ?? designLayer;
			}
		}

		/// <summary>
		/// Gets the adorner layer (of <see cref="AdornerDecorator">decorator</see>) of current page for selected child page.
		/// </summary>
		/// <returns></returns>
		internal AdornerLayer CurrentPageAdornerLayer
		{
			get
			{
				AdornerDecorator decorator = VisualTreeWalker.FindType<AdornerDecorator>(ndPagesContainer.FormPage);
				return (decorator == null) ? null : decorator.AdornerLayer;
			}
		}

		/// <summary>
		/// Gets/sets current form page format (in size A4/Letter etc).
		/// </summary>
		/// <value></value>
		public NDFormPagesContainer.PageFormat CurrentPageFormat
		{
			get
			{
				return NDFormPagesContainer.PageFormat.FromSize(ndPagesContainer.FormPage.Width, ndPagesContainer.FormPage.Height);
			}
			set
			{
                
            }
		}
		#endregion
		#region Private & Protected Methods

		static internal void StudioActionStart(string text, string tooltip)
		{
			if (_studioSandbox != null)
				_studioSandbox.SetStatusInfo(EStatusItem.Main, text, Icons.Wait, tooltip, false);
		}

		static internal void StudioActionStop()
		{
			if (_studioSandbox != null)
				_studioSandbox.ClearStatus(EStatusItem.Main);
		}
		/// <summary>
		/// Intializes the tool.
		/// </summary>
		/// <param name="studioSandbox"></param>
		/// <returns></returns>
		public virtual Boolean Initialize(IStudioSandbox studioSandbox)
		{
			if (studioSandbox == null) throw new ArgumentNullException("studioSandbox");
			_studioSandbox = studioSandbox;
            return true;
		}

		/// <summary>
		/// Informs the tool window that a child item was activated into main Calrerix studio shell.
		/// </summary>
		/// <param name="activatedItem">The activated child project item - e.g. a .loc, .fdesg, .cs files.</param>
		/// <returns>TRUE if tool window can handle the passed item.</returns>
		public virtual Boolean ProjectActivateItem(ProjectItemBase activatedItem)
		{
			return false;
		}

		/// <summary>
		/// Performs complete update (e.g. reralods) a tool window that a child item was activated into main Calrerix studio shell.
		/// It informs the tool window that a child item was deleted (from disk).
		/// </summary>
		/// <param name="deletedItem">The activated child project item - e.g. a .loc, .fdesg, .cs files.</param>
		/// <returns>TRUE if tool window can handle the passed item.</returns>
		public virtual Boolean ProjectDeleteItem(ProjectItemBase deletedItem)
		{
			return true;
		}

		/// <summary>
		/// Shows info in a status bar (Calrerix studio shell) - about current page and current focused child.
		/// </summary>
		public void ShowStatusInfo()
		{
			ShowCurrentPageInfo();
			ShowProperties(_services.FocusedItem);
		}

		/// <summary>
		/// Called by studio shell to handle any in/out parameters, et;c. Typically a description.
		/// </summary>
		/// <param name="tools">The tool bars with controls.</param>
		/// <param name="isActivating">True, if tool boxes are being activated (as child selected in tree, e.g window is activated).</param>
		public void UpdateTools(ToolBar[] tools, Boolean isActivating)
		{
			if (tools == null) return;

			foreach (ToolBar tb in tools)
			{
				if (tb.Uid == TBPagingUid)
				{
					foreach (FrameworkElement tbEl in tb.Items)
					{
						var combo = tbEl as ComboBox;
						if (combo != null)
						{
							if (tbEl.Name == ComboPageSizeName)
								UpdateComboPageSize(combo, isActivating);
							else if (tbEl.Name == ComboSelectPageName)
								UpdateComboSelectedPage(combo, isActivating);
						}

						var lb = tbEl as TextBlock;
						if (lb != null && lb.Name == LabelPageSizeName)
						{
							lb.Foreground = isActivating ? SystemColors.ControlTextBrush : SystemColors.GrayTextBrush;
						}
					}
				}
				else if (tb.Uid == TBDefaultUid)
				{
				}
				else if (tb.Uid == TBPublishtUid)
				{
				}
			}
		}

		#endregion

		#region ITabDocument Implementation

		/// <summary>
		/// Gets or sets a flag that indicates that project item has been successfully modified in the interface.
		/// </summary>
		/// <value>The is modified.</value>
		public virtual Boolean IsModified
		{
			get { return _isModified; }
			set
			{
				if (value != _isModified)
				{
					_isModified = value;
					if (IsModifiedChanged != null)
						IsModifiedChanged(this, EventArgs.Empty);

					if (_itemLink != null)
					{
						Title = _itemLink.Text + (value ? " *" : "");
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets a flag - indicating whether grid into main page should be shown.
		/// </summary>
		/// <value>True if project item has been successfully modifiedin the interface.</value>
		public Boolean IsGridShown
		{
			get { return false; }
			set
			{
			}
		}

		/// <summary>
		/// Tests if can cut.
		/// </summary>
		/// <param name="commandParameter"></param>
		/// <returns></returns>
		public Boolean CanCut(Object commandParameter)
		{
			return (_services.ClientSelectedItemsCount >= 1);
		}

		/// <summary>
		/// Tests if can copy.
		/// </summary>
		/// <param name="commandParameter"></param>
		/// <returns></returns>
		public Boolean CanCopy(Object commandParameter)
		{
			return (_services.ClientSelectedItemsCount >= 1);
		}

		/// <summary>
		/// Tests if can paste
		/// </summary>
		/// <param name="commandParameter"></param>
		/// <returns></returns>
		public Boolean CanPaste(Object commandParameter)
		{
			return Clipboard.ContainsData("CALRERIX.DIV_Designer.ElementList") || Clipboard.ContainsData("CALRERIX.XAML_Designer.ElementList");
		}

		/// <summary>
		/// Gets or sets the caption of the document(tab header).
		/// </summary>
		/// <value></value>
		public String Caption
		{
			get { return Title; }
			set
			{
				Boolean hasChanged = (Title != value);
				Title = value;
				if (hasChanged && CaptionChanged != null)
					CaptionChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets or sets the tool-tip of the document(tab header).
		/// </summary>
		/// <value></value>
		public String CaptionTooltip
		{
			get { return TitleTooltip; }
			set
			{
				Boolean hasChanged = (TitleTooltip != value);
				TitleTooltip = value;
				if (hasChanged && CaptionTooltipChanged != null)
					CaptionTooltipChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets the path of text file (to store file or to load file).
		/// </summary>
		/// <value></value>
		public String FilePath
		{
			get { return _itemLink.FullPath; }
			set { }
		}

		/// <summary>
		/// Gets the document type (as defined by document guide schema)
		/// </summary>
		/// <value>The type of the document or NULL if not specified.</value>
		public DocumentType DocumentType
		{
			get
			{
				if (_itemLink == null) return null;
				return _itemLink.DocumentType;
			}
		}

		/// <summary>
		/// Gets or sets the reference to ChildItem in a project tree.
		/// </summary>
		/// <value></value>
		public ProjectItemFile ProjectTreeItem
		{
			get { return _itemLink; }
			set
			{
				_itemLink = value;
				if (_itemLink != null)
				{
					Title = _itemLink.Text;
					TitleTooltip = _itemLink.FullPath;

					var imgSource = new Image();
					imgSource.BeginInit();
					imgSource.Source = _itemLink.Icon;
					imgSource.EndInit();
					Icon = imgSource;
				}
				else
				{
					Title = null;
					TitleTooltip = null;
					Icon = null;
				}
			}
		}

		/// <summary>
		/// Gets the UNDO/REDO complete engine.
		/// </summary>
		/// <see cref="UndoRedoEngine"/>
		public UndoRedoEngine UndoEngine
		{
			get { return _undoEngine; }
		}

		/// <summary>
		/// Implements the [ctrl] + [x] operations
		/// </summary>
		/// <param name="commandParameter"></param>
		public void Cut(Object commandParameter)
		{
			RegisterUndoCutControls();
		}

		/// <summary>
		/// Implements the [ctrl] + [c] operations
		/// </summary>
		/// <param name="commandParameter"></param>
		public void Copy(Object commandParameter)
		{
			_services.CopySelectedToClipboard();
		}

		/// <summary>
		/// Implements the [ctrl] + [v] operations
		/// </summary>
		/// <param name="commandParameter"></param>
		public void Paste(Object commandParameter)
		{
			ContainerPanelInfo target;
			IList<FrameworkElement> copiedElements;

			target = _services.GetFocusedContainer();
			copiedElements = _services.GetElementsFromClipboard();

			RegisterUndoPasteControls(copiedElements, target, -1);
		}

		/// <summary>
		/// Saves the opened item as a FileSystemInfo.
		/// </summary>
		/// <param name="isNew"></param>
		/// <returns></returns>
		public virtual Boolean Save(Boolean isNew)
		{
			XmlDocument xDoc = PrepareSave(ndPagesContainer, false, true);

			if (xDoc != null)
			{
				xDoc.Save(_itemLink.FullPath);
				IsModified = false;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Obtain xml schema - FML system elements/values.
		/// </summary>
		protected async void ObtainXmlSchemaTargetSystem()
		{
			if (_xmlSchema != null && _xmlSchema.RootElement != null && !_xmlSchema.IsTargetSystemSet)
			{
				_xmlSchema.TargetSystem = await SchemaTargetWindow.GetDefaultTargetSystemAsync();
			}
		}
		//
		// Dialog window is closed
		//
		protected virtual void OnPublishSaveWindowClosed(PublishSaveWindow window)
		{
			// setup properties
			_itemLink.DocumentGuid = window.FormUid;
			_itemLink.DisplayName = window.FormName;
			_itemLink.Description = window.FormDescription;
			if (window.FormVersion != null)
				_itemLink.Version = window.FormVersion;
			_itemLink.LastLabel = window.FormLabel;

			// strore target sys
			if (_xmlSchema != null && _xmlSchema.TargetSystem != window.FormTargetSystem)
				_xmlSchema.TargetSystem = window.FormTargetSystem;

			ShowCurrentPageInfo();

			CanvasDesignerControl.StudioActionStop();
		}

		/// <summary>
		/// Imports a XMal by opening a Import WHIZARD-like window (with some server access etc.).
		/// </summary>
		public virtual void Import()
		{
			var wnd = new ImportWindow(true);

			if (_studioSandbox.ShowWindow(wnd) == true)
			{
				String errorText = String.Empty;

				try
				{
					errorText = Properties.Resources.ErrLoadInvalidXml;

					// case: standard way
					XmlDocument xDoc = new XmlDocument();
					xDoc.LoadXml(wnd.FormXaml);
					Open(xDoc, ref errorText);

					// handle Localizations WITH Resources
					if (wnd.HasXmlSchema)
					{
						XmlDocument xDocRessource = new XmlDocument();
						xDocRessource.LoadXml(wnd.XmlSchema);
						LoadSchemaMap(xDocRessource, wnd.XmlSchemaTargetSystem, ndPagesContainer);
					}

					// import localizations
					_services.ImportLocalizations(wnd.Localizations, ProjectTreeItem, _studioSandbox);

					// outline support
					if (_outlineListener != null)
					{
						_outlineListener.ReportReset();
					}

					IsModified = true;
				}
				catch (Exception ex)
				{
					throw new ImportException(errorText, ex);
				}
			}
		}

		/// <summary>
		/// Method converts border + content to "Text Block" like control
		/// </summary>
		/// <param name="allTextBlocks">False means all "border-labels" are changed to textboxes, else only selected ones are - in task e.g.: convert text blocks -> textboxes</param>
		private void ToolTextBlocksToBorders(Boolean allTextBlocks)
		{
			IEnumerable<FrameworkElement> controls = null;
			if (allTextBlocks)
			{
				controls = QueryControls<TextBlock>();
			}
			else
			{
				controls = _services.SelectedControls.OfType<TextBlock>();
			}

			Dictionary<FrameworkElement, FrameworkElement> tbReplaceDictionary = new Dictionary<FrameworkElement, FrameworkElement>();
			foreach (TextBlock tBlock in controls)
			{
				TextBlockBorder tbb = new TextBlockBorder();
				CopyBasicProperties(tBlock, tbb);

				tbb.ConfigureFromTextBlock(tBlock);
				tbReplaceDictionary[tBlock] = tbb;
			}

			if (tbReplaceDictionary.Count > 0)
			{
				RegisterUndoSwapControls(tbReplaceDictionary);
			}

			_studioSandbox.ShowMessage(String.Format(Properties.Resources.MsgToolBorders2TB, tbReplaceDictionary.Count),
										Properties.Resources.CaptionToolBorders2TB,
										MessageBoxButton.OK, MessageBoxImage.Information);
		}

		/// <summary>
		/// Exports current form styles into a XAML-based file (eFSX - enterprise forms style extension in XAML format)
		/// </summary>
		public void ExportStyles()
		{
			// directory "hack"
			String stylesDir = StudioConfig.GetString("Calrerix.Forms.Designer.Settings", "LastSerializeStylesPath");
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.Filter = Properties.Resources.FilterSerializeStyles;
			dlg.OverwritePrompt = true;
			dlg.Title = Properties.Resources.CaptionExportStyles;
			if (!String.IsNullOrWhiteSpace(stylesDir))
			{
				dlg.InitialDirectory = (Directory.Exists(stylesDir)) ? stylesDir : String.Empty;
			}

			if (_itemLink != null)
			{
				FileParts fp = new FileParts(_itemLink.Name);
                String appendixFilename = "_DefaultStyles";
                fp.BaseName += appendixFilename;
				fp.Extension = "efsx";
				dlg.FileName = fp.FileName;
			}
			
			if (dlg.ShowDialog() == true)
			{
				ResourceDictionary resources = new ResourceDictionary();
				StoreStylesToResources(resources, _defaultStyles);

				// serialize
				String xaml = XamlSerializer.Write(resources);

				// save to file
				XmlDocument xDoc = new XmlDocument();
				xDoc.LoadXml(xaml);
				xDoc.Save(dlg.FileName);

				// last save directory "hack"
				StudioConfig.Set("Calrerix.Forms.Designer.Settings", "LastSerializeStylesPath", Path.GetDirectoryName(dlg.FileName));
			}
		}

		/// <summary>
		/// Imports previously expoerted XAML file and (after success importing) overrides all form default styles by local ones.
		/// </summary>
		public void ImportStyles()
		{
			// directory "hack"
			String stylesDir = StudioConfig.GetString("Calrerix.Forms.Designer.Settings", "LastSerializeStylesPath");
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Filter = Properties.Resources.FilterSerializeStyles;
			dlg.CheckFileExists = true;
			dlg.CheckPathExists = true;
			dlg.Title = Properties.Resources.CaptionImportStyles;
			if (!String.IsNullOrWhiteSpace(stylesDir) && Directory.Exists(stylesDir))
			{
				dlg.InitialDirectory = StudioConfig.GetString("Calrerix.Forms.Designer.Settings", "LastSerializeStylesPath");
			}

			if (dlg.ShowDialog() == true)
			{
				if (_defaultStyles != null && _defaultStyles.Count > 0)
				{
					if (_studioSandbox.ShowQuestion(Properties.Resources.MsgImportStyles,
						Properties.Resources.CaptionImportStyles, true) == MessageBoxResult.Cancel)
							return;
				}

				XmlDocument xDoc = new XmlDocument();
				xDoc.Load(dlg.FileName);
				ResourceDictionary resources = XamlReader.Parse(xDoc.OuterXml) as ResourceDictionary;

				if (resources != null)
				{
					var newStyles = RetrieveStylesFromResources(resources);

					RegisterUndo("Import default styles",
						new UndoRedoActionHandler(OnDoUndoRedoImportStyles),
						new UndoRedoData(newStyles),
						new UndoRedoActionHandler(OnDoUndoRedoImportStyles),
						new UndoRedoData(_defaultStyles));

					IsModified = true;
				}

				// last save directory "hack"
				StudioConfig.Set("Calrerix.Forms.Designer.Settings", "LastSerializeStylesPath", Path.GetDirectoryName(dlg.FileName));
			}
		}

		/// <summary>
		/// Retrieves default styles from resource dictionary.
		/// </summary>
		/// <param name="resources">Resource dictionary.</param>
		/// <returns>Dictionary of styles: Key = Control type. Value = Style to be applied to every new created control.</returns>
		private Dictionary<Type, Style> RetrieveStylesFromResources(ResourceDictionary resources)
		{
			Object[] allKeys = new Object[resources.Keys.Count];
			Dictionary<Type, Style> allStyles = new Dictionary<Type, Style>(allKeys.Length);
			resources.Keys.CopyTo(allKeys, 0);

			foreach (Object key in allKeys)
			{
				String strKey = key as String;
				if (strKey != null)
				{
					if (strKey.StartsWith("EFSX::"))
					{
						DefaultStyle dStyle = resources[key] as DefaultStyle;

						if (dStyle != null)
						{
							Type target = TypeHelper.GetType(dStyle.TargetType, null, true);
							if (target != null)
							{
								Style style = new Style(target);
								allStyles[target] = style;

								foreach (Calrerix.Forms.Silverlight.Controls.Property p in dStyle.Properties)
								{
									style.Setters.Add(new Setter(TypeHelper.GetDependencyPropertyByName(target, p.Name), p.Value));
								}
							}
						}

						resources.Remove(key);
					}
				}
			}

			return allStyles;
		}

		/// <summary>
		/// Stores default styles into resource dictionary.
		/// </summary>
		/// <param name="resources">Resource dictionary.</param>
		/// <param name="styles">Dictionary of styles: Key = Control type. Value = Style to be applied to every new created control.</param>
		private void StoreStylesToResources(ResourceDictionary resources, IDictionary<Type, Style> styles)
		{
			int i = 0;

			foreach (KeyValuePair<Type, Style> pair in styles)
			{
				DefaultStyle dStyle = new DefaultStyle(pair.Key);

				foreach (Setter setter in pair.Value.Setters)
				{
					dStyle.Properties.Add(new Calrerix.Forms.Silverlight.Controls.Property(setter.Property, setter.Value));
				}

				i++;
				resources.Add("EFSX::" + i.ToString("000"), dStyle);
			}
		}

		/// <summary>
		/// Activates (and focus) to a document
		/// </summary>
		public void Activate()
		{
			if (!IsActiveContent)
			{
				SetAsActive();
			}

			System.Windows.Input.FocusManager.SetFocusedElement(this, this);
			Keyboard.Focus(this);
			Focus();
		}

		/// <summary>
		/// Opens a FileSystemInfo.
		/// </summary>
		/// <returns></returns>
		public Boolean Open()
		{
			if (_itemLink == null) return false;
			return Open(_itemLink.FullPath);
		}

		/// <summary>
		/// Opens a FileSystemInfo.
		/// </summary>
		/// <param name="filePath">The path to binary/text file to load.</param>
		/// <returns></returns>
		public virtual Boolean Open(String filePath)
		{
			if (!File.Exists(filePath))
				throw new Exception("File \"" + filePath + "\" not found!");

			String errorText = String.Empty;
			try
			{
				errorText = Properties.Resources.ErrLoadInvalidXml;
				// load XML file (to access control properties)
				XmlDocument xDoc = new XmlDocument();
				xDoc.PreserveWhitespace = true;
				xDoc.Load(filePath);

				Open(xDoc, ref errorText);
				IsModified = false;
			}
			catch (Exception ex)
			{
				_studioSandbox.ShowException(new XamlFormatException(errorText, ex), false, MessageBoxButton.OK, MessageBoxImage.Error);
				return false;
			}

			return true;
		}

		#endregion

		#region Open XAML methods

		/// <summary>
		/// Opens a FileSystemInfo.
		/// </summary>
		/// <param name="xDoc">The XML document with serialized controls.</param>
		/// <param name="progress">ref param to remeber what the module was doing before exception was raised.</param>
		protected virtual void Open(XmlDocument xDoc, ref string progress)
		{
			// prepare data (for conversions)
			List<String> missingAssemblies = new List<String>();
			List<String> referencedAssemblies = GetFormCustomNamespaces(xDoc);
			String assembliesTag = XmlHelper.GetAttrValue(xDoc.DocumentElement, CUSTOM_ASSEMBLIES_ATTR_NAME);
			if (!String.IsNullOrWhiteSpace(assembliesTag))
			{
				for (int i = 0; i < referencedAssemblies.Count; i++)
				{
					referencedAssemblies[i] = referencedAssemblies[i].ToLower();
				}

				String[] assemblies = assembliesTag.Split(new Char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
				foreach (String assembly in assemblies)
				{
					if (!referencedAssemblies.Contains(assembly.ToLower()))
					{
						missingAssemblies.Add(assembly);
					}
				}
			}

			// deserialize XAML
			NDFormPagesContainer formContainer = MaterializeForm(xDoc, ref progress);

			// update list of assemblies
			_referencedAssemblies.Clear();
			_referencedAssemblies = missingAssemblies;

			// unregister all controls (in design surface)
			_services.UnregisterAll();
			_services.NamesCache.Clear();

			// clear previous content
			componentPanel.Clear();

			PrepareFormForEdit(formContainer, true);

			designGrid.Children.Clear();
			designGrid.Children.Add(formContainer);

			Boolean firstPage = true;

			// prepare controls for later editing
			foreach (NDFormPage page in formContainer.Children)
			{
				Panel designHost = GetPageDesignPanel(page);
				PrepareDesignerControls(designHost, firstPage, false, false);
				firstPage = false;
			}

			// update layout
			Dispatcher.BeginInvoke(new Action(delegate()
			{
				CurrentPageAdornerLayer.Update();
			}), System.Windows.Threading.DispatcherPriority.Background, null);

			// try to load <IXML> resource section
			var tsm = new TargetSystem();
			String ixmlSource = ndPagesContainer.Resources[XMLSCHEMA_RESKEY] as String;
			tsm.Name = ndPagesContainer.Resources[XMLSCHEMA_TARGETSYSTEMNAME_RESKEY] as String;
			try
			{
				Object resVal = ndPagesContainer.Resources[XMLSCHEMA_TARGETSYSTEMUID_RESKEY];

				if (resVal != null)
					tsm.Uid = (Guid)resVal;
			}
			catch
			{
				tsm.Uid = Guid.Empty;
			}

			if (!String.IsNullOrEmpty(ixmlSource))
			{
				ndPagesContainer.Resources.Remove(XMLSCHEMA_RESKEY);
				ndPagesContainer.Resources.Remove(XMLSCHEMA_TARGETSYSTEMUID_RESKEY);
				ndPagesContainer.Resources.Remove(XMLSCHEMA_TARGETSYSTEMNAME_RESKEY);

				XmlDocument xDocRessource = new XmlDocument();
				xDocRessource.LoadXml(ixmlSource);
				LoadSchemaMap(xDocRessource, tsm, formContainer);
			}

			// try to load <XmlMetadata> resource section
			_metadata = new XmlMetadata();
			String metadataSource = ndPagesContainer.GetMetadata();
			if (!String.IsNullOrEmpty(metadataSource))
			{
				_metadata.LoadXml(metadataSource);
			}
			ndPagesContainer.SetMetadata(null);

			// try to load default styles
			Dictionary<Type, Style> allStyles = RetrieveStylesFromResources(ndPagesContainer.Resources);

			// merge/replace to default styles
			_defaultStyles.Clear();
			_defaultStyles = allStyles;

			// Update designer tools
			_pagePropsProxy.SetCurrentPage(CurrentDesignPanel);
		}
		#endregion
	}
}
