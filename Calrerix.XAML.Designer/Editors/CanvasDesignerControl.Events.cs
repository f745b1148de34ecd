/*
 * Turns an XML form document into a live NDFormPagesContainer and implements the designer, page,
 * outline and drop members of the canvas form designer. MaterializeForm serializes the document
 * into memory and reads it with XamlReader. It then digs the container out of a Page, Window or
 * Panel root if needed, checks that the first page hosts a Canvas, and rebuilds base64 image
 * resources as BitmapImages. Most other members act on shared state: ndPagesContainer and its
 * FormPage as the current page, the single theGrid moved between pages, _outlineListener and
 * _ignoreControlEvents. Edits go through the RegisterUndo* helpers, and element work is delegated
 * to _services. Outline reports lower a child index by one when a panel's first child is a
 * GridLayer, so the grid never counts as an outline position.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.Xml;
using Calrerix.Forms.Silverlight.Controls;
using Calrerix.Studio.Core;
using Calrerix.Studio.Core.Designers;
using Calrerix.Studio.Core.Exceptions;
using Calrerix.Studio.Core.Metadata;
using Calrerix.Studio.Core.Project;
using Calrerix.Studio.Core.Toolbox;
using Calrerix.Studio.Core.UndoRedo;
using Calrerix.Studio.Core.XAML;
using Calrerix.Studio.Core.XmlSchema;
using Calrerix.XAML.Designer.Controls;
using Calrerix.XAML.Designer.Properties;
using Calrerix.XAML.Designer.Windows;
using Calrerix.Controls.Design;
using System.Collections;

namespace Calrerix.XAML.Designer.Editors
{
	public partial class CanvasDesignerControl: IFormDesigner, IOutlineSource
	{
		// Event handlers for the design pane
		//

		/// <summary>Process the xml document and load the control on the form and return it as a ContainerControl</summary>
		protected NDFormPagesContainer MaterializeForm(XmlDocument xDoc, ref string progress) {
			// progress is overwritten before each stage, so if a later step throws, the caller's
			// ref string holds the message of the stage that failed.
			progress = Properties.Resources.ErrLoadParsingXaml;
			// forward the preprocessed xml document to a MemoryStream, where the XamlReader will read it
			object content = null;

			// markup preprocessing for special commands
			PreprocessXmlForm(xDoc);

			progress = Properties.Resources.ErrLoadProcessForm;
			// THE MAIN LOADING OF XML BEGINS HERE
			using (MemoryStream readerStream = new MemoryStream()) {
				// The document is saved into the stream and rewound to position 0; without the
				// Seek, XamlReader would start at the end of the stream and read nothing.
				xDoc.Save(readerStream);
				readerStream.Seek(0, SeekOrigin.Begin);
				content = XamlReader.Load(readerStream);
			}
			if (content == null) throw new XamlFormatException();

			progress = Properties.Resources.ErrLoadInvalidRoot;
			// The container may be the root itself, the Content of a Page or Window, or the first
			// child of a Panel; in the wrapper cases it is detached (Content set to null, Children
			// cleared) so it can be given a new parent, since a WPF element has only one logical
			// parent.
			NDFormPagesContainer pagesContainer = content as NDFormPagesContainer;
			if (pagesContainer == null) {
				if (content is Page) {
					Page pageWnd = content as Page;
					pagesContainer = pageWnd.Content as NDFormPagesContainer;
					pageWnd.Content = null;

				} else if (content is Window) {
					Window wnd = content as Window;
					pagesContainer = wnd.Content as NDFormPagesContainer;
					wnd.Content = null;

				} else if (content is Panel) {
					Panel panel = content as Panel;
					// An empty Panel root leaves pagesContainer null, which the check below turns
					// into ErrLoadNoForm.
					if (panel.Children.Count > 0) {
						pagesContainer = panel.Children[0] as NDFormPagesContainer;
						panel.Children.Clear();
					}
				}
			}
			// At least one NDFormPage child is required; when that holds, Children.Count is above
			// zero, so the else-if branch always runs for a valid form.
			if (pagesContainer == null || pagesContainer.Children.OfType<NDFormPage>().Count() == 0)
				throw new XamlParseException(Properties.Resources.ErrLoadNoForm);
			else if (pagesContainer.Children.Count > 0) {
				// The first NDFormPage becomes the current page, and its design panel, found
				// directly or inside an AdornerDecorator, must be a Canvas; otherwise the error
				// names the actual panel type, or nothing if there is no panel.
				NDFormPage page = pagesContainer.Children.OfType<NDFormPage>().FirstOrDefault();
				pagesContainer.FormPage = page;
				Panel panel = GetPageDesignPanel(page);
				if (panel == null || !(panel is Canvas))
					throw new XamlParseException(string.Format(Properties.Resources.ErrLoadBadFormType, "Canvas", panel?.GetType().Name));
			}

			// inform the pagesContainer that its owner is the Editor, so that it can serialize its child elements
			pagesContainer.SetOwnerEditor(this);

			progress = "Error in deserializing of resource images.";

			// The keys are copied to a list first because the loop adds and removes Resources
			// entries, which would break enumeration of the live key collection.
			foreach (var key in pagesContainer.Resources.Keys.Cast<object>().ToList()) {
				NDBitmapSource b64Image = pagesContainer.Resources[key] as NDBitmapSource;
				if (b64Image != null) {
					BitmapImage image = new BitmapImage();
					// Base64Source is decoded into a stream, and OriginalUri is kept as UriSource;
					// the image is frozen after EndInit so it can no longer be changed.
					byte[] binary = Convert.FromBase64String(b64Image.Base64Source);
					image.BeginInit();
					image.UriSource = b64Image.OriginalUri;
					image.StreamSource = new MemoryStream(binary);
					image.EndInit();
					image.Freeze();

					string strKey = key as string;
					// A key with the "B64" prefix is stored again without it and the old entry
					// removed, e.g. "B64Logo" becomes "Logo"; any other key is replaced in place.
					if (strKey != null && strKey.StartsWith("B64")) {
						pagesContainer.Resources[strKey.Substring(3)] = image;
						pagesContainer.Resources.Remove(key);
					} else
						pagesContainer.Resources[key] = image;
				}
			}

			progress = Properties.Resources.ErrLoadImport;
			// import custom objects
			DeserializeCustomObjects(pagesContainer, pagesContainer);

			return pagesContainer;
		}

		public object GetData() {
			// Serializes the current container through PrepareSave, passing true for both flags.
			return PrepareSave(ndPagesContainer, true, true);
		}

		/// <summary>Handles a property change made in the designer.</summary>
		public void OnDesignPropertyChanged(string propertyName, PropertyChange propChange, PropertyChange[] propChanges) {
			// While _ignoreControlEvents holds any entry, changes are neither name-checked nor
			// recorded for undo.
			if (_ignoreControlEvents.Count != 0) return;

			// A single change is handled only when its instance is not being resized by _services.
			if (propChange != null && propChange.Instance != null && !_services.IsElementResizing(propChange.Instance as FrameworkElement)) {
				if (propertyName == "Name") {
					// validate the new name (it must be unique)
					FrameworkElement changedElement = propChange.Instance as FrameworkElement;
					if (changedElement != null) {
						// A name must be non-blank and, if it differs from the old value, absent
						// from NamesCache; the throw comes before RegisterUndoSetProp, so a
						// rejected name leaves no undo entry.
						if (changedElement.Name != (string)propChange.OldValue && _services.NamesCache.Exists(changedElement.Name) ||
						    string.IsNullOrWhiteSpace(changedElement.Name)) {
							throw new UniqueNameException(changedElement);
						}
					}
					else {
						IToolboxPropertiesProxy settingsObj = propChange.Instance as IToolboxPropertiesProxy;
						if (settingsObj != null) {
							// Here the comparison ignores case, so renaming "Name1" to "name1"
							// skips the cache lookup, unlike the case-sensitive check for
							// FrameworkElement above.
							if (String.Compare(settingsObj.Name, (string)propChange.OldValue, true) != 0 && _services.NamesCache.Exists(settingsObj.Name) ||
							    string.IsNullOrWhiteSpace(settingsObj.Name)) {
								throw new UniqueNameException(settingsObj.Name, settingsObj.GetType());
							}
						}
					}
				}

				// The old value is what undo will restore.
				RegisterUndoSetProp(propChange.Instance, propertyName, propChange.OldValue);
			} else if (propChanges != null && propChanges.Length > 0 &&
								 !_services.IsElementResizing(propChanges[0].Instance as FrameworkElement)) {
				// Only the first instance's resize state is checked; a one-element array goes back
				// through the single-change path so the name rule applies, while larger batches go
				// to RegisterUndoSetPropMulti without name validation.
				if (propChanges.Length == 1) OnDesignPropertyChanged(propertyName, propChanges[0], null);
				else RegisterUndoSetPropMulti(propertyName, propChanges);
			}
		}

		#region IDesignFormContainer members
		public bool SupportsGrid { get { return true; } }
		public bool SupportsZoom { get { return true; } }

		public XmlSchemaMap SchemaMap {
			get { return _xmlSchema; }
			set {
				// Swapping schemas unmaps controls and detaches handlers from the old map,
				// attaches handlers to the new one, then remaps all controls even when the new
				// value is null.
				if (_xmlSchema != value) {
					if (_xmlSchema != null) {
						_services.UnmapAllControls();
						_xmlSchema.Changed -= xmlSchema_ControlMapChanged;
						_xmlSchema.PropertyChanged -= xmlSchema_PropertyChanged;
					}

					_xmlSchema = value;
					if (_xmlSchema != null) {
						_xmlSchema.Changed += xmlSchema_ControlMapChanged;
						_xmlSchema.PropertyChanged += xmlSchema_PropertyChanged;
					}
					_services.MapAllControls();
				}
			}
		}

		public XmlMetadata Metadata {
			get { return _metadata; }
			set { _metadata = value; }
		}
		/// <summary>
		/// Page indices in the result are 1-based, and GridLayer elements are left out.
		/// </summary>
		public virtual ControlInfoCollection QueryAllControls(ProjectItemBase forItem = null) {
			ControlInfoCollection coll = new ControlInfoCollection();
			var children = ndPagesContainer.Children;
			int pageIndex = 1;
			foreach (NDFormPage page in children) { // for embedded form all children are valid
				foreach (FrameworkElement element in GetPageDesignPanel(page).EnumerateElements(false, false)) {
					if (!(element is GridLayer))
						coll.Add(new ControlInfo(element, pageIndex));
				}
				pageIndex++;
			}
			return coll;
		}
		/// <summary>
		/// Lazily yields the direct children of each page's design panel that are T, plus the T
		/// elements returned by EnumerateElements of children that are containers.
		/// </summary>
		public virtual IEnumerable<T> QueryControls<T>() where T : FrameworkElement {
			foreach (NDFormPage page in ndPagesContainer.Children) {
				Panel DesignPanel = GetPageDesignPanel(page);
				foreach (FrameworkElement element in DesignPanel.Children) {
					if (element is T) yield return (T)element;

					IDesignControlsContainer parent = element as IDesignControlsContainer;
					if (parent != null) {
						foreach (FrameworkElement child in parent.EnumerateElements(false, false)) {
							if (child is T)
								yield return (T)child;
						}
					}
				}
			}
		}
		public void HilightControl(ControlInfo controlInfo) {
			if ((controlInfo != null) && (controlInfo.Element != null)) {
				// ControlInfo.PageIndex is 1-based, as QueryAllControls builds it, so one is
				// subtracted for DesignPageShow; a null info or element clears the highlight.
				DesignPageShow(controlInfo.PageIndex - 1);
				_services.HilightedItem = controlInfo.Element;
			} else
				_services.HilightedItem = null;
		}
		public virtual bool OnCustomCommand(string command, object parameter, ProjectItemBase projectItem) {
			// Both known commands return false, like unknown ones; they use projectItem, so it
			// must not be null for them.
			switch (command) {
				case CMD_APPLYLOC:
					CmdLocalizeForm(projectItem.FullPath);
					return false;
				case CMD_SL2HTML5:
					CmdMigrateSLFormToHtml5(projectItem);
					return false;
			}

			return false;
		}
		#endregion

		#region IParentTabDocument members
		public bool IsDocumentModified {
			get { return IsModified; }
		}
		public void SetDocumentIsModified() {
			IsModified = true;
		}
		#endregion

		#region IDesignControlsContainer
		/// <summary>
		/// A bare Panel as the page's first child is wrapped in a new AdornerDecorator, with the
		/// swap bracketed by Begin/EndReinitialization. Otherwise the existing panel is used.
		/// Either way the page's first child and a parent that is both an NDFormPagesContainer and
		/// a Panel are required.
		/// </summary>
		public void PreparePageForEdit(NDFormPage page, bool isPreliminary) {
			// if design panel is not an AdornerDecorator, busts it out and makes a new one
			Panel parent;

			NDFormPagesContainer container = page.Parent as NDFormPagesContainer;
			double width = page.Width; double height = page.Height;
			Panel panelDesign = page.Children[0] as Panel;
			if (panelDesign != null) {
				parent = page.Parent as Panel;

				container.BeginReinitialization();
				page.Children.Remove(panelDesign);
				AdornerDecorator newAdorner = _services.CreateAdornerDecorator(panelDesign, parent.Children.IndexOf(page));
				page.Children.Add(newAdorner);
				container.EndReinitialization();
			} else panelDesign = GetPageDesignPanel(page); // existing design panel

			// The panel and the grid are sized from the page's Width and Height, read before any
			// change.
			panelDesign.Width = width;
			panelDesign.Height = height;

			// add grid to new panel
			parent = theGrid.Parent as Panel;
			if (parent != null) parent.Children.Remove(theGrid);
			if (panelDesign != null) panelDesign.Children.Insert(0, theGrid);

			theGrid.Width = width;
			theGrid.Height = height;

			ndPagesContainer.FormPage = page;
		}

		public virtual string CurrentFormViewName { get { return null; } }
		public virtual string[] GetFormViewNames() { return null; }

		public int PageCount { get { return ndPagesContainer.Children.Count; } }
		
		/// <summary>
		/// AddPage passes -1 with no check, while InsertPage and DeletePage first validate the
		/// index with VerifyPageIndex.
		/// </summary>
		public IDesignFormPage AddPage() {
			return DesignPageAdd(-1);
		}
		public IDesignFormPage InsertPage(int index) {
			VerifyPageIndex(index);
			return DesignPageAdd(index);
		}

		public IDesignFormPage DeletePage(int index) {
			VerifyPageIndex(index);
			// Deletion goes through undo registration, so it can be undone.
			return RegisterUndoDeletePage(index);
		}

		public int CurrentPageIndex {
			// Returns -1 when there is no container or no current page.
			get { return ndPagesContainer?.FormPage == null ? -1 : ndPagesContainer.Children.IndexOf(ndPagesContainer.FormPage); }
		}

		public Size GetPageSize(int pageIndex) {
			// ActualWidth and ActualHeight are layout results, so they read 0 before the page has
			// been measured.
			NDFormPage page = ndPagesContainer.Children[pageIndex] as NDFormPage;
			return new Size(page.ActualWidth, page.ActualHeight);
		}
		#endregion IDesignControlsContainer

		#region IDesignFormContainer
		/// <summary>
		/// The index is validated before the null check; the page is made current so
		/// InjectElementToForm, given no parent, adds the control at that page's top level.
		/// </summary>
		public void AddElement(int pageIndex, FrameworkElement control) {
			NDFormPage page = VerifyPageIndex(pageIndex);
			if (control == null) throw new ArgumentNullException("control");

			SetCurrentPage(page);
			InjectElementToForm(control, null);
		}

		public void RemoveElement(FrameworkElement control) {
			if (control == null) throw new ArgumentNullException("control");
			// The control must sit two levels under its page, control to panel to AdornerDecorator
			// to page, or one level less when the panel has no decorator; anything else is
			// rejected.
			FrameworkElement panelParent = (control.Parent as FrameworkElement)?.Parent as FrameworkElement;
			NDFormPage page = (panelParent as AdornerDecorator)?.Parent as NDFormPage ?? panelParent as NDFormPage;
			if (page == null) throw new ArgumentException("Specified object is not a part of this form's visual tree!", "control");
			SetCurrentPage(page);

			// RegisterUndoDeleteControls receives no control, so the control is made the focus
			// item just before it.
			_services.SetFocusItem(control, false, true);
			RegisterUndoDeleteControls();
		}

		public string GetMetadataValue(string key) {
			return _metadata != null ? _metadata.GetValue(key) : null;
		}

		// this will move and/or resize specified object to an specified point maintaining parent's container boundaries
		// null values for ptNew and/or szNew indicate that the value will not be changed
		// both, undo and redo, update the property grid - within the transaction itself, by modifying {control} properties
		public void MoveAndResizeControl(FrameworkElement control, Point? ptNew, Size? szNew) {
			// Redo data keeps the new values, including nulls, while undo data is the full old
			// rectangle. Example: moving only from (10,10) to (50,20) redoes by setting Left/Top
			// to 50,20 and keeping the size, and undoes by restoring Left/Top 10,10 and the old
			// Width/Height.
			string actionName = string.Format(Properties.Resources.UndoMoveResizeControl, control.Name);
			Rect rcOld = CanvasDesignerServices.GetElementRect(control);
			RegisterUndo(actionName,
				OnDoUndoRedoMoveResizeControl, new UndoRedoData(control, ptNew, szNew),
				OnDoUndoRedoMoveResizeControl, new UndoRedoData(control, rcOld.TopLeft, rcOld.Size)
			);
		}

		private void OnDoUndoRedoMoveResizeControl(UndoRedoData data) {
			FrameworkElement control = data[0] as FrameworkElement;
			Point? ptNew = (Point?)data[1];
			Size? szNew = (Size?)data[2];

			// The property changes are bracketed by BeginPropsUpdate and EndPropsUpdate, which
			// must stay paired.
			BeginPropsUpdate();
			if (ptNew.HasValue) {
				Canvas.SetLeft(control, ptNew.Value.X);
				Canvas.SetTop(control, ptNew.Value.Y);
			}
			if (szNew.HasValue) {
				control.Width = szNew.Value.Width;
				control.Height = szNew.Value.Height;
			}

			EndPropsUpdate();
		}

		public void RegisterUndoAction(IDesignCustomControl sender, string actionName, object actionKey, object[] undoData, object[] redoData) {
			// The sender and actionKey are stored with each data array, so the callbacks can route
			// undo and redo back to the custom control; the document is then marked modified.
			RegisterUndo(actionName, null, null,
				OnUndoCustomControlAction, new UndoRedoData(sender, actionKey, undoData),
				OnRedoCustomControlAction, new UndoRedoData(sender, actionKey, redoData)
			);
			IsModified = true;
		}

		public FrameworkElement CloneControl(FrameworkElement control) {
			return XamlSerializer.Clone(control) as FrameworkElement;
		}

		/// <summary>
		/// Direct Undo and Redo throw NotSupportedException; custom controls record actions through
		/// RegisterUndoAction instead.
		/// </summary>
		public void Redo(object actionKey, object[] redoData) {
			throw new NotSupportedException();
		}

		public void Undo(object actionKey, object[] undoData) {
			throw new NotSupportedException();
		}

		/// <summary>
		/// The image resource members only forward to ndPagesContainer.
		/// </summary>
		public string StoreImageResource(FrameworkElement owner, DependencyProperty ownerProperty, BitmapImage image) {
			return ndPagesContainer.StoreImageResource(owner, ownerProperty, image);
		}

		public void RemoveImageResource(FrameworkElement owner, DependencyProperty ownerProperty, BitmapImage image) {
			ndPagesContainer.RemoveImageResource(owner, ownerProperty, image);
		}

		public string TryFindImageResource(FrameworkElement owner, DependencyProperty ownerProperty, string imgKeyB64) {
			return ndPagesContainer.TryFindImageResource(owner, ownerProperty, imgKeyB64);
		}

		public string CreateImageResKey(string originalPath) {
			return ndPagesContainer.CreateImageResKey(originalPath);
		}

		public void RefreshAdorners(IDesignControlsContainer container) {
			if (container != null) {
				// Walks the container's elements, passing true as the first flag, and refreshes
				// each adorner.
				foreach (FrameworkElement child in container.EnumerateElements(true, false)) {
					_services.RefreshAdorner(child);
				}
			}
		}

		public void ReportOutlineAdd(FrameworkElement parent, FrameworkElement child, string childName, int index = -1) {
			Panel parentPanel = parent as Panel;
			// Example: a child at Children index 3 of a panel whose index 0 is a GridLayer is
			// reported at outline index 2.
			if (parentPanel != null && parentPanel != null && parentPanel.Children.Count > 0 && parentPanel.Children[0] is GridLayer) {
				index--;
			}

			if (_outlineListener != null) {
				// With a childName, the child is reported as a labelled Panel node rather than a
				// plain element node.
				if (string.IsNullOrEmpty(childName))
					_outlineListener.ReportAdd(parent, new OutlineSourceInfo(child, index));
				else
					_outlineListener.ReportAdd(parent, new OutlineSourceInfo(child as Panel, childName, index));
			}
		}

		public void ReportOutlineRemove(FrameworkElement parent, int index) {
			Panel parentPanel = parent as Panel;
			if (parentPanel != null && parentPanel != null && parentPanel.Children.Count > 0 && parentPanel.Children[0] is GridLayer) {
				index--;
			}

			if (_outlineListener != null) _outlineListener.ReportRemove(parent, index);
		}
		#endregion

		#region IOutlineSource members
		public OutlineSourceInfo GetOutlineSourceRoot() {
			// Trailing spaces and asterisks are trimmed from the title, so "Order *" becomes
			// "[Form Order]".
			return new OutlineSourceInfo("[Form " + Title.TrimEnd(new char[]{' ', '*'})+ "]", 0);
		}
		public IEnumerable<OutlineSourceInfo> GetOutlineSourceChildren() {
			int i = 0;
			foreach (NDFormPage page in ndPagesContainer.Children.OfType<NDFormPage>()) {
				// Only NDFormPage children are listed; names are numbered from 1, while the
				// outline index starts at 0.
				string pageName = _services.FormatOutlinePageName(i + 1);
				yield return new OutlineSourceInfo(GetPageDesignPanel(page), pageName, (i++));
			}
		}

		public void RegisterOutlineListener(IOutlineListener changesListener) {
			// Only one listener is kept; registering another replaces it.
			_outlineListener = changesListener;
		}

		public void OutlineFocusControl(int pageIndex, Panel panel, FrameworkElement element) {
			// The page becomes current even when panel or element is null; only then is focusing
			// skipped.
			NDFormPage page = ndPagesContainer.Children[pageIndex] as NDFormPage;
			SetCurrentPage(page);

			if ((panel != null) && (element != null)) {
				_services.SetFocusItem(element, false, true);
				element.BringIntoView();
			}
		}
		public void OutlineHideControl(FrameworkElement element, bool show) {
			if (show) _services.Show(element);
			else _services.Hide(element);
		}
		#endregion

		protected void ReportOutlineAdd(NDFormPage page, int index) {
			if (_outlineListener != null) {
				// The page name comes from page.Name, e.g. "ndPage3" becomes "Page 3"; a null
				// parent in ReportAdd marks a top-level node.
				string pageName = page.Name.Replace("ndPage", "Page ");
				var outlineInfo = new OutlineSourceInfo(GetPageDesignPanel(page), pageName, index);
				_outlineListener.ReportAdd(null, outlineInfo);
			}
		}

		internal void ReportOutline(Panel oldParent, int oldIndex, Panel newParent, int newIndex) {
			// Both ends get the same GridLayer correction as ReportOutlineAdd.
			if (oldParent != null && oldParent.Children.Count > 0 && oldParent.Children[0] is GridLayer) oldIndex--;
			if (newParent != null && newParent.Children.Count > 0 && newParent.Children[0] is GridLayer) newIndex--;
			if (_outlineListener != null) _outlineListener.ReportMove(oldParent, oldIndex, newParent, newIndex);
		}

		#region Internal properties
		/// <summary>Returns the DesignPanel element for current form view.</summary>
		public Panel CurrentDesignPanel {
			get {
				// With no current page, the first child is chosen, which requires the container to
				// have at least one child.
				if (ndPagesContainer.FormPage == null) ndPagesContainer.FormPage = ndPagesContainer.Children[0] as NDFormPage;
				return GetPageDesignPanel(ndPagesContainer.FormPage);
			}
		}

		/// <summary>Returns the AdornerLayer element for current form view.</summary>
		public AdornerLayer CurrentAdornerLayer {
			get {
				if (ndPagesContainer.FormPage == null) ndPagesContainer.FormPage = ndPagesContainer.Children[0] as NDFormPage;
				return GetPageAdornerLayer(ndPagesContainer.FormPage);
			}
		}

		public NDFormPagesContainer.PageFormat CurrentPageFormat {
			// The format is derived from the current page's Width and Height; the setter ignores
			// its value.
			get { return NDFormPagesContainer.PageFormat.FromSize(ndPagesContainer.FormPage.Width, ndPagesContainer.FormPage.Height); }
			set { }
		}
		#endregion

		#region Internal helpers
		/// <summary>Retrieves the Panel that will serve as a host for child controls.
		/// This method cannot be used to query IDesignFormContainer elem.</summary>
		internal Panel GetPageDesignPanel(NDFormPage page) {
			// The host panel is the first child of the page, or that child's Child when it is an
			// AdornerDecorator; null comes back for a null or empty page or a type mismatch.
			if (page != null && page.Children.Count > 0) {
				AdornerDecorator adorner = page.Children[0] as AdornerDecorator;
				if (adorner != null)
					return adorner.Child as Panel;
				else
					return page.Children[0] as Panel;
			}
			return null;
		}

		internal AdornerLayer GetPageAdornerLayer(NDFormPage page) {
			if (page != null && page.Children.Count > 0) {
				// An AdornerLayer exists only when the page's first child is an AdornerDecorator.
				AdornerDecorator adorner = page.Children[0] as AdornerDecorator;
				if (adorner != null)
					return adorner.AdornerLayer;
			}
			return null;
		}

		private void RemoveChildElement(IDesignControlsContainer parent, FrameworkElement element) {
			// Components leave through componentPanel, other elements through their container's
			// RemoveControl, or else from their parent Panel; in every case the name is dropped
			// from NamesCache so it can be reused.
			IDesignerComponent component = element as IDesignerComponent;
			if (component != null) componentPanel.RemoveComponent(component);
			else if (parent != null) parent.RemoveControl(element);
			else {
				Panel panel = element.Parent as Panel;
				if (panel != null) panel.Children.Remove(element);
			}
			_services.NamesCache.Remove(element);
		}
		#endregion

		#region Design Pane Drop
		/// <summary>Override to intercept the drop of a toolbox control or schema nodes onto the form.</summary>
		protected override void OnDrop(DragEventArgs e) {
			// The drop is handled only if the base did not handle it; the point is taken relative
			// to the current design panel, and the topmost container under it becomes the target.
			base.OnDrop(e);
			if (!e.Handled) {
				Point ptStart = e.GetPosition(CurrentDesignPanel);
				IDesignControlsContainer parent = GetTopContainerAtPoint(ptStart);

				if (e.Data.GetDataPresent(typeof(ISelectableTreeNode[]))) {
					ISelectableTreeNode[] nodes = (ISelectableTreeNode[])e.Data.GetData(typeof(ISelectableTreeNode[]));
					DropSchemaNodes(nodes.Cast<SchemaNode>(), ptStart, e.KeyStates, parent);
				} else
					DropControl(e.Data, ptStart, e.KeyStates, parent);
				e.Handled = true;
			}
		}
		#endregion

		#region Design Pane Helpers
		/// <summary>
		/// The control is built with its parameterless constructor. Components get no position,
		/// containers are placed at top level because container is reset, and other controls have
		/// the point translated into the target container's active layer. Coordinates are rounded
		/// through CanvasDesignerServices.Round.
		/// </summary>
		private FrameworkElement DropControl(System.Windows.IDataObject dataObject, Point point, DragDropKeyStates keyStates, IDesignControlsContainer container) {
			if (dataObject != null && dataObject.GetDataPresent(typeof(ToolboxItem))) {
				ToolboxItem TI = dataObject.GetData(typeof(ToolboxItem)) as ToolboxItem;
				if (TI != null && TI.ControlType != null) {
					FrameworkElement child = null;
					try {
						child = Activator.CreateInstance(TI.ControlType) as FrameworkElement;
						if (!(child is IDesignerComponent)) {
							if (child is IDesignControlsContainer) {
								container = null;
							} else {
								if (container != null)
									point = CurrentDesignPanel.TranslatePoint(point, container.GetActiveDesignerLayer());
							}
							Canvas.SetLeft(child, CanvasDesignerServices.Round(point.X));
							Canvas.SetTop(child, CanvasDesignerServices.Round(point.Y));
						}
						InjectElementToForm(child, container);
					} catch (Exception) {
						throw;
					}
					return child;
				}
			}
			return null;
		}

		internal IDesignControlsContainer GetTopContainerAtPoint(Point point) {
			IDesignControlsContainer container = null;
			var children = CurrentDesignPanel.Children;
			// Children are scanned from last to first, so among overlapping containers the one
			// drawn on top wins.
			for (int i = children.Count - 1; i >= 0; i--) {
				container = children[i] as IDesignControlsContainer;
				if (container != null && CanvasDesignerServices.HitTest(container as FrameworkElement, point)) return container;
			}
			return null;
		}

		internal void InjectElementToForm(FrameworkElement element, IDesignControlsContainer parent) {
			// Default properties are set before the new control is registered for undo.
			SetDefaultProperties(element, true, false);
			RegisterUndoNewControl(element, parent);
		}

		private void DropSchemaNodes(IEnumerable<SchemaNode> nodes, Point ptStart, DragDropKeyStates keyStates, IDesignControlsContainer container) {
			// inside a container the controls are placed in its layer, as a toolbox drop is
			if (container != null)
				ptStart = CurrentDesignPanel.TranslatePoint(ptStart, container.GetActiveDesignerLayer());
			// if shift or control key is pressed, open the dialog to confirm some options
			Type type = typeof(NDTextBox);
			// The exact equality matches Shift alone or Control alone; with both pressed, nodes
			// take the default NDTextBox path. A dialog result other than true skips creation.
			if ((keyStates == DragDropKeyStates.ShiftKey || keyStates == DragDropKeyStates.ControlKey)) {
				var dropWindow = new DropSchemaOptionsWindow(nodes);
				if (_studioSandbox.ShowWindow(dropWindow) == true) {
					CreateLabeledControls(dropWindow.NodesOptions, dropWindow.DropDirection, dropWindow.LabelPlacement, dropWindow.SpaceBetweenLabelAndControl, dropWindow.SpaceBetweenControls, ptStart, container);
				}
			} else CreateLabeledControls(nodes, type, ptStart, container);
		}
		#endregion
	}
}
