using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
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
using Calrerix.Studio.Core.XAML;
using Calrerix.Studio.Core.XmlSchema;
using Calrerix.XAML.Designer.Controls;
using Calrerix.XAML.Designer.Properties;
using Microsoft.Win32;
using Adospace.AvalonDock;

namespace Calrerix.XAML.Designer.Editors {
    /// <summary>Editor based on XAML Canvas panel/designer. It enables to edit controls with absolute coordinates.</summary>
    [Editor("XAML Canvas Designer", "XAML designer based on a Canvas element - enables to edit controls with absolute coordinates")]
    public partial class CanvasDesignerControl : DocumentContent, ITabDocument, IParentTabDocument, IFormDesigner, IDesignFormContainer, IOutlineSource {

        #region Constants

        private const string XMLSCHEMA_TARGETSYSTEMUID_RESKEY = "XmlSchemaTargetSystemUidResourceKey";
        private const string XMLSCHEMA_TARGETSYSTEMNAME_RESKEY = "XmlSchemaTargetSystemNameResourceKey";
        private const string XMLSCHEMA_RESKEY = "XmlSchemaMapResourceKey";
        private const string FocusAfterLoadResKey = "FocusAfterLoadResKey";

        private const string TBDefaultUid = "Pages Designer: Alignment and Size";
        private const string TBPagingUid = "Pages Designer: Paging";
        private const string TBPublishtUid = "Pages Designer: Publish";
        private const string LabelPageSizeName = "lblPageSize";
        private const string ComboPageSizeName = "comboPageSize";
        private const string ComboSelectPageName = "comboSelectPage";
        private const string GridButtonName = "toolGrid";

        private const string StatusIconKey_Pos = "FormsDesigner_Status_IconKey_Pos";
        private const string StatusIconKey_Size = "FormsDesigner_Status_IconKey_Size";
        protected const string StatusIconKey_PgSize = "FormsDesigner_Status_IconKey_PageSize";

        private const string CUSTOM_ASSEMBLIES_ATTR_NAME = "xmlns:CustomAssemblies";
        private const string CMD_APPLYLOC = "ApplyLocalization";
        private const string CMD_SL2HTML5 = "MIGRATE2HTML5";
        #endregion

        #region Private members

		/// <summary>Cache with default content properties of Silverlight controls.</summary>
		private static readonly Dictionary<string, string> _contentPropertyCache = new Dictionary<string, string>();

        /// <summary>Cache the XmlSchemaMap (from XSD)</summary>
        protected XmlSchemaMap _xmlSchema;

        /// <summary>Pointer to the Studio Environment abstraction.</summary>
        protected static IStudioSandbox _studioSandbox;

        /// <summary>Reference to the 'FormDesignerService' instance. It enables to: obtain the currently selected/dragged items (and manipulate with them), 'declare' clipboard content type, obtain selected canvas etc.</summary>
        protected CanvasDesignerServices _services;
        protected IOutlineListener _outlineListener;

        /// <summary>Flag indicating that there's something non-saved (changed).</summary>
        private bool _isModified;

        /// <summary>Link to the ProjectTree item (owning/linking this document control).</summary>
        protected ProjectItemFile _itemLink;

        /// <summary>Contains currently referenced assemblies</summary>
        private List<string> _referencedAssemblies = new List<string>();

        internal FormPageCanvasProxy _pagePropsProxy;
        private ComboBox _comboSelPage;
        private XmlMetadata _metadata = null;
        private Dictionary<Type, Style> _defaultStyles = new Dictionary<Type, Style>();

        private UndoRedoEngine _undoEngine;

        private Stack<bool> _ignoreControlEvents = new Stack<bool>();

        /// <summary>If gridlines are visible.</summary>
        private bool _isGridShown;

		private bool _isUndoRedoPropSet;
        #endregion

        #region Ctor

        static CanvasDesignerControl() {
            ImageCache.Load("Calrerix.XAML.Designer;component/Resources/statPosition.png", StatusIconKey_Pos);
            ImageCache.Load("Calrerix.XAML.Designer;component/Resources/statSize.png", StatusIconKey_Size);
            ImageCache.Load("Calrerix.XAML.Designer;component/Resources/statPageSize.png", StatusIconKey_PgSize);
        }
        
        /// <summary>Constructor (initializes control)</summary>
        public CanvasDesignerControl() {
            InitializeComponent();

            _services = new CanvasDesignerServices(this);

            _undoEngine = new UndoRedoEngine();
            SchemaMap = new XmlSchemaMap();
            ndPagesContainer.FormPage = this.ndPagesContainer.Children[0] as NDFormPage;
            _pagePropsProxy = new FormPageCanvasProxy(this);
        }
        #endregion

        #region Properties

        #region IDesignFormContainer

        /// <summary>Provides the FrameworkElement that is the base-layer for the mouse-interactable element of the layout (DesignLayer)</summary>
        public FrameworkElement MouseInteractElement { get { return this.designGrid; } }
        #endregion

        #region Public

        /// <summary>Flag indicating that the document has unsaved changes.</summary>
        public virtual bool IsModified {
            get { return _isModified; }
            set {
                if (value != _isModified) {
                    _isModified = value;
                    if (this.IsModifiedChanged != null)
                        this.IsModifiedChanged(this, EventArgs.Empty);

                    if (_itemLink != null)
                        this.Title = _itemLink.Text + (value ? " *" : string.Empty);
                }
            }
        }

        /// <summary>Render or hide the grid (can help with placing of the controls). Can be checked and/or enabled by user in Toolbar.</summary>
        public bool IsGridShown {
            get { return _isGridShown; }
            set {
                _isGridShown = value;
                theGrid.IsGridVisible = _isGridShown;
                this.IsGridShownChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>True if at least one element is selected on the client area.</summary>
        public bool CanCut(object commandParameter) { return _services.ClientSelectedItemsCount >= 1; }
        /// <summary>True if at least one element is selected on the client area.</summary>
        public bool CanCopy(object commandParameter) { return _services.ClientSelectedItemsCount >= 1; }
        /// <summary>True if FormFormDesigner clipboard data is available.</summary>
        public bool CanPaste(object commandParameter) { return Clipboard.ContainsData("CALRERIX.XAML_Designer.ElementList"); }
        #endregion

        #region ITabDocument

        public string Caption {
            get { return this.Title; }
            set {
                bool changed = this.Title != value;
                this.Title = value;
                if (changed && this.CaptionChanged != null) this.CaptionChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>Provides a simple tooltip for the tab.</summary>
        public string CaptionTooltip {
            get { return this.TitleTooltip; }
            set {
                bool changed = this.TitleTooltip != value;
                this.TitleTooltip = value;
                if (changed && this.CaptionTooltipChanged != null) this.CaptionTooltipChanged(this, EventArgs.Empty);
            }
        }

        public string FilePath {
            get { return _itemLink.FullPath; }
            set { /* not used here as not required */ }
        }

        public DocumentType DocumentType { get { return _itemLink?.DocumentType; } }

        public ProjectItemFile ProjectTreeItem {
            get { return _itemLink; }
            set {
                _itemLink = value;
                if (_itemLink != null) {
                    this.Title = _itemLink.Text;
                    this.TitleTooltip = _itemLink.FullPath;
                    var img = new Image();
                    img.BeginInit();
                    img.Source = _itemLink.Icon;
                    img.EndInit();
                    this.Icon = img;
                }
                else {
                    this.Title = null;
                    this.TitleTooltip = null;
                    this.Icon = null;
                }
            }
        }
        #endregion

        #region IParentTabDocument

		/// <summary>Undo/redo engine of this designer.</summary>
		public UndoRedoEngine UndoEngine { get { return _undoEngine; } }
		#endregion

		#endregion

		#region Methods

        #region Public

		/// <summary>Update Toolbar.</summary>
		/// <param name="tools">Items to process</param>
		/// <param name="isActivating">If the editor is being activated or deactivated.</param>
		public void UpdateTools(ToolBar[] tools, bool isActivating) {
			if (tools != null) {
				foreach (ToolBar tool in tools) {
					if (tool.Uid == TBPagingUid) {
						foreach (FrameworkElement item in tool.Items) {
							var combo = item as ComboBox;
							if (combo != null) {
								if (item.Name == ComboPageSizeName) {
									UpdateComboPageSize(combo, isActivating);
								}
								else if (item.Name == ComboSelectPageName) {
									UpdateComboSelectedPage(combo, isActivating);
								}
							}
							else if (item is TextBlock && item.Name == LabelPageSizeName) {
								// update label color
								((TextBlock)item).Foreground = isActivating ? SystemColors.ControlTextBrush : SystemColors.GrayTextBrush;
							}
						}
					}
					else if (tool.Uid == TBDefaultUid) {
						foreach (FrameworkElement button in tool.Items) {
							if (button is ToggleButton && button.Name == GridButtonName) {
								((ToggleButton)button).IsChecked = isActivating ? _isGridShown : false;
								break;
							}
						}
					}

				}
			}
		}

		/// <summary>Display current page information in the status bar.</summary>
		public void ShowStatusInfo() {
			// display selected control
			ShowCurrentPageInfo();
			ShowProperties(_services.FocusedItem);
		}

        /// <summary>Performs editor-specific activating of the ProjectItem.</summary>
        /// <param name="activatedItem">The activated item.</param>
        /// <returns>True if no problem.</returns>
        public virtual bool ProjectActivateItem(ProjectItemBase activatedItem) {
            return false;
        }

        /// <summary>Performs editor-specific deleting of the ProjectItem.</summary>
        /// <param name="deletedItem">The activated item.</param>
        /// <returns>True if no problem.</returns>
        public virtual bool ProjectDeleteItem(ProjectItemBase deletedItem) {
            return true;
        }


		/// <summary>Initialize this editor (set related sandbox).</summary>
		public virtual bool Initialize(IStudioSandbox studioSandbox) {
			_studioSandbox = studioSandbox ?? throw new ArgumentNullException(nameof(studioSandbox));
			return true;
		}

		/// <summary>Deletes selected controls from design area.</summary>
		public void Cut(object commandParameter) {
            RegisterUndoCutControls();
        }

        /// <summary>Copies selected controls to clipboard preparing them for process.</summary>
        public void Copy(object commandParameter) {
            _services.CopySelectedToClipboard();
		}

		/// <summary>Pastes controls from clipboard to current control or page area.</summary>
		public void Paste(object commandParameter) {
            var dest = _services.FocusedItem;
            var destContainer = dest as IDesignControlsContainer; 
            if (destContainer == null && dest != null && !(dest is ComponentItem))
                destContainer = this.FindParentContainer<IDesignControlsContainer>(dest, this.CurrentDesignPanel);

            this.RegisterUndoPasteControls(true, _services.SelectedItems.ToArray(), dest, destContainer);
		}

		/// <summary>Saves currently loaded Xaml to XML file (the file loaded initially)</summary>
		/// <param name="isNew">This flag indicates that the document has been just created.</param>
		public virtual bool Save(bool isNew) {
            XmlDocument doc = this.PrepareSave(this.ndPagesContainer, false, true);
            if (doc != null) {
                doc.Save(_itemLink.FullPath);
                this.IsModified = false;
                return true;
            }
            else return false;
		}

        /// <summary>The method is called when the PublishSaveWindow is closing and when OK was pressed.</summary>
        /// <param name="window"></param>
        protected virtual void OnPublishSaveWindowClosed(Windows.PublishSaveWindow window) {
            _itemLink.DocumentGuid = window.FormUid;
            _itemLink.DisplayName = window.FormName;
            _itemLink.Description = window.FormDescription;
            if (window.FormVersion != null)
                _itemLink.Version = window.FormVersion;
            _itemLink.LastLabel = window.FormLabel;
            if (_xmlSchema != null && !ReferenceEquals(_xmlSchema.TargetSystem, window.FormTargetSystem))
                _xmlSchema.TargetSystem = window.FormTargetSystem;
            this.ShowCurrentPageInfo();
            StudioActionStop();
        }

        /// <summary>Imports new form into the control.</summary>
		public virtual void Import() {
            var importWnd = new Windows.ImportWindow(true);
            if (_studioSandbox.ShowWindow(importWnd) == true) {
                // try to load new form
                string progress = string.Empty;
                try {
                    progress = Properties.Resources.ErrLoadInvalidXml;
                    var doc = new XmlDocument();
                    doc.LoadXml(importWnd.FormXaml);
                    this.Open(doc, ref progress);

                    if (importWnd.HasXmlSchema) {
                        var doc1 = new XmlDocument();
                        doc1.LoadXml(importWnd.XmlSchema);
                        this.LoadSchemaMap(doc1, importWnd.XmlSchemaTargetSystem, this.ndPagesContainer);
                    }

                    // import localization resources
                    _services.ImportLocalizations(importWnd.Localizations, this.ProjectTreeItem, _studioSandbox);

                    if (_outlineListener != null)
                        _outlineListener.ReportReset();
                    this.IsModified = true;
                }
                catch (Exception ex) {
                    throw new ImportException(progress, ex); 
                }
            }
        }

		/// <summary>Set/Replace currently selected TextBlock control controls with TextBlockBorder.</summary>
		/// <param name="allTextBlocks">Process all the form visible text blocks, or selected ones only?</param>
		private void ToolTextBlocksToBorders(bool allTextBlocks) {
			IEnumerable<FrameworkElement> controls = null;
			if (allTextBlocks)
				controls = this.QueryControls<TextBlock>();
			else
				controls = _services.SelectedItems.OfType<TextBlock>();

			var replacedControls = new Dictionary<FrameworkElement, FrameworkElement>();
			// process
			foreach (TextBlock tb in controls) {
				// replace each one with a new control
				var border = new TextBlockBorder();
				this.CopyBasicProperties(tb, border);
				border.ConfigureFromTextBlock(tb);
				replacedControls[tb] = border;
			}

			if (replacedControls.Count > 0)
				this.RegisterUndoSwapControls(replacedControls);

			_studioSandbox.ShowMessage(string.Format(Calrerix.XAML.Designer.Properties.Resources.MsgToolBorders2TB, replacedControls.Count),
				Calrerix.XAML.Designer.Properties.Resources.CaptionToolBorders2TB, MessageBoxButton.OK, MessageBoxImage.Information);
		}

		/// <summary>Exports all styles used by the editor to a file.</summary>
		public void ExportStyles() {
			string lastFile = StudioConfig.GetString("Calrerix.Forms.Designer.Settings", "LastSerializeStylesPath");
			var dlg = new SaveFileDialog {
				Filter = Calrerix.XAML.Designer.Properties.Resources.FilterSerializeStyles,
				OverwritePrompt = true, Title = Calrerix.XAML.Designer.Properties.Resources.CaptionExportStyles,
			};
			if (!string.IsNullOrWhiteSpace(lastFile))
				dlg.InitialDirectory = System.IO.Directory.Exists(lastFile) ? lastFile : string.Empty;

			if (_itemLink != null) {
				FileParts part = new FileParts(_itemLink.Name);
				part.BaseName += "_DefaultStyles";
				part.Extension = "efsx";
				dlg.FileName = part.FileName;
			}
			if (dlg.ShowDialog() == true) {
				var rd = new ResourceDictionary();
				this.StoreStylesToResources(rd, _defaultStyles);
				var xaml = XamlSerializer.Write(rd);
				var doc = new XmlDocument();
				doc.LoadXml(xaml);
				doc.Save(dlg.FileName);
				StudioConfig.Set("Calrerix.Forms.Designer.Settings", "LastSerializeStylesPath", System.IO.Path.GetDirectoryName(dlg.FileName));
			}
		}

		/// <summary>Import default styles into the designer.</summary>
		public void ImportStyles() {
			string lastFile = StudioConfig.GetString("Calrerix.Forms.Designer.Settings", "LastSerializeStylesPath");
			var dlg = new OpenFileDialog {
				Filter = Calrerix.XAML.Designer.Properties.Resources.FilterSerializeStyles,
				CheckFileExists = true, CheckPathExists = true, Title = Calrerix.XAML.Designer.Properties.Resources.CaptionImportStyles
			};
			if (!string.IsNullOrWhiteSpace(lastFile) && System.IO.Directory.Exists(lastFile))
				dlg.InitialDirectory = lastFile;

			if (dlg.ShowDialog() == true) {
				if (_defaultStyles != null && _defaultStyles.Count > 0) {
					if (_studioSandbox.ShowQuestion(Calrerix.XAML.Designer.Properties.Resources.MsgImportStyles,
						Calrerix.XAML.Designer.Properties.Resources.CaptionImportStyles, true) == MessageBoxResult.Cancel)
							return;
				}
				var doc = new XmlDocument();
				doc.Load(dlg.FileName);
				var rd = XamlReader.Parse(doc.OuterXml) as ResourceDictionary;
				if (rd != null) {
					var styles = this.RetrieveStylesFromResources(rd);
					this.RegisterUndo("Import default styles",
						this.OnDoUndoRedoImportStyles, new UndoRedoData(styles),
						this.OnDoUndoRedoImportStyles, new UndoRedoData(_defaultStyles));
					this.IsModified = true;
				}
				StudioConfig.Set("Calrerix.Forms.Designer.Settings", "LastSerializeStylesPath", System.IO.Path.GetDirectoryName(dlg.FileName));
			}
		}

		private Dictionary<Type, Style> RetrieveStylesFromResources(ResourceDictionary resources) {
			var keys = new Object[resources.Keys.Count]; // to allow deleting
			var styles = new Dictionary<Type, Style>(keys.Length);
			resources.Keys.CopyTo(keys, 0);
			foreach (var key in keys) {
				string skey = key as string;
				if (skey != null && skey.StartsWith("EFSX::")) {
					var sty = resources[key] as DefaultStyle; // each DefaultStyle contains style to apply for a single control
					if (sty != null) {
						Type ctrl = Calrerix.Studio.Core.TypeHelper.GetType(sty.TargetType, null, true);
						if (ctrl != null) {
							var wsty = new Style(ctrl);
							styles[ctrl] = wsty;
							foreach (var prop in sty.Properties) {
								var depprop = Calrerix.Studio.Core.TypeHelper.GetDependencyPropertyByName(ctrl, prop.Name);
								wsty.Setters.Add(new Setter(depprop, prop.Value));
							}
						}
					}
					resources.Remove(key);
				}
			}
			return styles;
		}

		/// <summary>Stores all default styles to a ResourceDictonary to be able to serialize it.</summary>
		private void StoreStylesToResources(ResourceDictionary resources, IDictionary<Type, Style> styles) {
			int id = 0;
			foreach (var lst in styles) {
				var sty = new DefaultStyle(lst.Key);
				foreach (Setter ctrlStyle in lst.Value.Setters) {
					sty.Properties.Add(new Property(ctrlStyle.Property, ctrlStyle.Value));
				}
				id++;
				resources.Add("EFSX::" + id.ToString("000"), sty);
			}
		}

		public void Activate() {
			if (!this.IsActiveContent)
				this.SetAsActive();

			FocusManager.SetFocusedElement(this, this);
			Keyboard.Focus(this);
		    this.Focus();
		}

		public bool Open() {
			if (_itemLink == null) return false;
			else return this.Open(_itemLink.FullPath);
		}

        /// <summary>Load content/XAML of the document.</summary>
        /// <param name="filePath">Document full path.</param>
        /// <returns></returns>
		public virtual bool Open(string filePath) {
			if (!System.IO.File.Exists(filePath))
				throw new Exception("File \"" + filePath + "\" not found!");

			string progress = string.Empty;
			try {
				progress = Properties.Resources.ErrLoadInvalidXml;
				var xDoc = new XmlDocument { PreserveWhitespace = true };
				xDoc.Load(filePath);
				this.Open(xDoc, ref progress);
				this.IsModified = false;
			}
			catch (Exception ex) {
				_studioSandbox.ShowException(new XamlFormatException(progress, ex), false, MessageBoxButton.OK, MessageBoxImage.Error);
				return false;
			}
			return true;
		}

		/// <summary>Internally loads Form content from the supplied Xml document.</summary>
		protected virtual void Open(XmlDocument xDoc, ref string progress) {
			// obtain referenced assemblies (to be able to map back ANY custom control namespace)
			_referencedAssemblies.Clear();

            // obtain assemblies that contain BASE controls (these are Silverlight Controls)
            var baseCustomNs = GetFormCustomNamespaces(xDoc);
			string customAssemblies = XmlHelper.GetAttrValue(xDoc.DocumentElement, CUSTOM_ASSEMBLIES_ATTR_NAME);

            // if there're some assemblies specified, parse them
            if (!string.IsNullOrWhiteSpace(customAssemblies)) {
                for (int i = 0; i < baseCustomNs.Count; i++) baseCustomNs[i] = baseCustomNs[i].ToLower();
                foreach (var asmName in customAssemblies.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries)) {
                    // if it's a custom SL control assembly, add it to the list
                    if (!baseCustomNs.Contains(asmName.ToLower()))
                        _referencedAssemblies.Add(asmName);
                }
            }

            NDFormPagesContainer canvas = MaterializeForm(xDoc, ref progress); // load visual content (forms we can edit in design)

			Panel firstPanel = null;
            if (canvas != null && canvas.Children.Count > 0) {
				var firstPage = canvas.Children[0] as NDFormPage;
				firstPanel = this.GetPageDesignPanel(firstPage);
                if (firstPanel == null || !(firstPanel is Canvas))
                    throw new System.InvalidOperationException(string.Format(Calrerix.XAML.Designer.Properties.Resources.ErrLoadBadFormType, typeof(Canvas).Name, firstPanel?.GetType().Name));
            }

			_services.UnregisterAll();
            _services.NamesCache.Clear();
            componentPanel.Clear();    // clear components part

            // load
            var page = PrepareFormForEdit(canvas, true);
            foreach (var form in designGrid.Children.OfType<NDFormPagesContainer>().ToArray())
                designGrid.Children.Remove(form);
            designGrid.Children.Insert(0, canvas);
			PreparePageForEdit(page, false);
            bool eventsHooked = true;
			foreach (NDFormPage canvasPage in canvas.Children) {
				// prepare each page & each design panel (currently they're of the same type)
				PrepareDesignerControls(this.GetPageDesignPanel(canvasPage), canvas, eventsHooked);
                eventsHooked = false;
			}

			var originalSchema = new TargetSystem() { };
			string schema = canvas.Resources[XMLSCHEMA_RESKEY] as string;
			originalSchema.Name = canvas.Resources[XMLSCHEMA_TARGETSYSTEMNAME_RESKEY] as string;
			object locSchema2 = canvas.Resources[XMLSCHEMA_TARGETSYSTEMUID_RESKEY];
			if (locSchema2 != null) {
				if (locSchema2 is Guid) {
					var uid = (Guid)locSchema2;
					originalSchema.Uid = uid;
				}
				else {
					if (locSchema2 is string && Guid.TryParse((string)locSchema2, out Guid uid))
						originalSchema.Uid = uid;
				}
			}
			if (!string.IsNullOrEmpty(schema)) {
                // delete specific xmlschema info
                canvas.Resources.Remove(XMLSCHEMA_RESKEY);
                canvas.Resources.Remove(XMLSCHEMA_TARGETSYSTEMUID_RESKEY);
                canvas.Resources.Remove(XMLSCHEMA_TARGETSYSTEMNAME_RESKEY);

                // load XMLSchema
                var xSchema = new XmlDocument();
                xSchema.LoadXml(schema);
                this.LoadSchemaMap(xSchema, originalSchema, canvas);
			}
            _metadata = new XmlMetadata();
            // load metadata
            string metaXml = canvas.GetMetadata();
            if (!string.IsNullOrEmpty(metaXml))
                _metadata.LoadXml(metaXml);
            canvas.SetMetadata(null);

			// get default styles
			var styles = this.RetrieveStylesFromResources(canvas.Resources);
			_defaultStyles.Clear();
			_defaultStyles = styles;

            if (firstPanel != null)
				_pagePropsProxy.SetCurrentPage(firstPanel);
			ndPagesContainer = canvas;
			ndPagesContainer.FormPage = null;  // to be set through SetCurrentPage
			// select first page:
			SetCurrentPage(page);

			this.ShowCurrentPageInfo();

			this.Dispatcher.BeginInvoke(new Action(() => {
				this.CurrentAdornerLayer.Update();
			}), DispatcherPriority.Render);
		}


		#endregion
		#region Private

		internal static void StudioActionStart(string text, string tooltip) {
			if (_studioSandbox != null)
				_studioSandbox.SetStatusInfo(EStatusItem.Main, text, Icons.Wait, tooltip, false);
		}

		internal static void StudioActionStop() {
			if (_studioSandbox != null)
				_studioSandbox.ClearStatus(EStatusItem.Main);
		}

		protected async void ObtainXmlSchemaTargetSystem() {
			if (_xmlSchema != null && _xmlSchema.RootElement != null && !_xmlSchema.IsTargetSystemSet)
				_xmlSchema.TargetSystem = await Windows.SchemaTargetWindow.GetDefaultTargetSystemAsync();
		}

		#endregion

		#endregion
	}
}
