/*
 * Loads and edits a form whose pages use a DivPanel design layout. MaterializeForm turns
 * preprocessed XAML into an NDFormPagesContainer, rebuilds its base64 image resources and stores
 * the result in ndPagesContainer. Many members then read ndPagesContainer without a null check, so
 * MaterializeForm must run first. Property edits, drops, moves and page or control changes go
 * through RegisterUndo helpers so they can be undone. Outline reports go to the single registered
 * _outlineListener, and every index is shifted to skip a leading GridLayer. The
 * _ignoreControlEvents collection and _services.IsElementResizing switch off property-change
 * handling while they are active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Xml;
using System.IO;
using System.Windows.Markup;
using System.ComponentModel;
using System.Windows.Threading;

using Microsoft.Win32;
using Calrerix.Studio.Core;
using Calrerix.Studio.Core.Exceptions;
using Calrerix.Studio.Core.Designers;
using Calrerix.Studio.Core.Metadata;
using Calrerix.Studio.Core.Project;
using Calrerix.Studio.Core.Toolbox;
using Calrerix.Studio.Core.UndoRedo;
using Calrerix.Studio.Core.XAML;
using Calrerix.Studio.Core.XmlSchema;

using Calrerix.Controls.Design;
using Calrerix.Forms.Silverlight.Controls;

using Calrerix.XAML.Designer.Properties;
using Calrerix.XAML.Designer.Windows;




namespace Calrerix.XAML.Designer.Editors
{
	/// <summary>
	/// Interaction logic for DivDesignerControl.xaml
	/// </summary>
	public partial class DivDesignerControl : Adospace.AvalonDock.DocumentContent, ITabDocument, IParentTabDocument,
        IOutlineSource, IFormDesigner, IDesignFormContainer
	{
        #region Form designer stuff

        /// <summary>
        /// Before each stage, progress is set to a message for that stage. Because it is a ref
        /// parameter, the caller still holds the last message if a later step throws. The root is
        /// found directly, or as the Content of a Page or Window, or as the first child of a Panel.
        /// The form is checked, its images are rebuilt, and it is stored in ndPagesContainer before
        /// custom objects are deserialized.
        /// </summary>
        protected NDFormPagesContainer MaterializeForm(XmlDocument xDoc, ref string progress)
        {
            progress = Calrerix.XAML.Designer.Properties.Resources.ErrLoadParsingXaml;
            PreprocessXmlForm(xDoc);

            progress = Calrerix.XAML.Designer.Properties.Resources.ErrLoadProcessForm;
            object objRes = null;

            // The preprocessed document is written to memory and the stream is rewound to position
            // 0. Without the Seek, XamlReader.Load would start at the end of the stream and read
            // nothing.
            using (MemoryStream mem = new MemoryStream())
            {
                xDoc.Save(mem);
                mem.Seek(0, SeekOrigin.Begin);
                objRes = XamlReader.Load(mem);
            }

            if (objRes == null)
                throw new XamlFormatException();

            progress = Calrerix.XAML.Designer.Properties.Resources.ErrLoadInvalidRoot;
            NDFormPagesContainer container = objRes as NDFormPagesContainer;

            // A WPF element can have only one logical parent, so the container is detached from a
            // Page or Window by nulling Content. From a Panel, only the first child is tried. The
            // panel's children are cleared even when that child is not a container, and a null
            // container then leads to the ErrLoadNoForm exception below.
            if (container == null)
            {
                if (objRes is System.Windows.Controls.Page)
                {
                    System.Windows.Controls.Page page = objRes as System.Windows.Controls.Page;
                    container = page.Content as NDFormPagesContainer;
                    page.Content = null;
                }
                else if (objRes is System.Windows.Window)
                {
                    System.Windows.Window window = objRes as System.Windows.Window;
                    container = window.Content as NDFormPagesContainer;
                    window.Content = null;
                }
                else if (objRes is Panel)
                {
                    Panel rootPanel = objRes as Panel;
                    if (rootPanel.Children.Count > 0)
                    {
                        container = rootPanel.Children[0] as NDFormPagesContainer;
                        rootPanel.Children.Clear();
                    }
                }
            }

            // At least one NDFormPage child is required. A container with only other kinds of
            // children is rejected as if no form were found.
            if (container == null || container.Children.OfType<NDFormPage>().Count() == 0)
                throw new XamlParseException(Calrerix.XAML.Designer.Properties.Resources.ErrLoadNoForm);

            // Only the first child's design panel is checked for the DivPanel type, and later
            // pages are not checked here. The error message gets the actual panel type name, or
            // null when there is no panel.
            if (container.Children.Count > 0)
            {
                Panel designPanel = GetPageDesignPanel(container.Children[0] as NDFormPage);
                if (designPanel == null || !(designPanel is DivPanel))
                    throw new XamlParseException(string.Format(Calrerix.XAML.Designer.Properties.Resources.ErrLoadBadFormType,
                        "DivPanel", designPanel?.GetType().Name));
            }

            container.SetOwnerEditor(this);

            progress = "Error in deserializing of resource images.";
            // The keys are copied with ToList before the loop. The loop adds and removes resource
            // entries, so it must not iterate the live key collection it is changing.
            foreach (object key in container.Resources.Keys.Cast<object>().ToList())
            {
                NDBitmapSource bmpSource = container.Resources[key] as NDBitmapSource;
                if (bmpSource != null)
                {
                    // BeginInit and EndInit bracket setting UriSource and StreamSource, and the
                    // image decodes from the in-memory bytes. Freeze makes the bitmap immutable,
                    // so it can be shared and read from other threads.
                    BitmapImage bmp = new BitmapImage();
                    byte[] data = Convert.FromBase64String(bmpSource.Base64Source);

                    bmp.BeginInit();
                    bmp.UriSource = bmpSource.OriginalUri;
                    bmp.StreamSource = new MemoryStream(data);
                    bmp.EndInit();
                    bmp.Freeze();

                    string strKey = key as string;
                    // A key such as "B64Logo" is re-stored as "Logo" holding the bitmap, and the
                    // "B64Logo" entry is removed. Any other key, including a non-string key, has
                    // its NDBitmapSource value replaced in place.
                    if (strKey != null && strKey.StartsWith("B64"))
                    {
                        container.Resources[strKey.Substring(3)] = bmp;
                        container.Resources.Remove(key);
                    }
                    else
                        container.Resources[key] = bmp;
                }
            }

            progress = Calrerix.XAML.Designer.Properties.Resources.ErrLoadImport;
            // The new form is assigned to ndPagesContainer before DeserializeCustomObjects runs,
            // so anything in that step that reads the field sees this form.
            ndPagesContainer = container;
            DeserializeCustomObjects(container);

            return container;
        }


        public object GetData()
        {            
            return PrepareSave(ndPagesContainer, true, true);
        }

        /// <summary>
        /// Edits are ignored while _ignoreControlEvents has entries or while the element is being
        /// resized. A single change checks the name rule, shows element info for Width or Height,
        /// and then records an undo entry. For a batch, only the first instance's resizing state is
        /// checked. A batch of exactly one is handled again as a single change, and larger batches
        /// become one multi-property undo entry.
        /// </summary>
        public void OnDesignPropertyChanged(string propertyName,
            PropertyChange propChange, PropertyChange[] propChanges)
        {            
            if (_ignoreControlEvents.Count == 0)
            {
                if (propChange != null && propChange.Instance != null && !_services.IsElementResizing(propChange.Instance as FrameworkElement))
                {
                    FrameworkElement elem = propChange.Instance as FrameworkElement;
                    
                    switch (propertyName)
                    {
                        case "Name":
                            #region Name property
                            if (elem != null)
                            {
                                // Throws when the new name is blank, or when it differs from the
                                // old name and already exists in NamesCache. For example, renaming
                                // "btn1" to an existing "btn2" throws, while keeping "btn1"
                                // passes. Because the throw happens before RegisterUndoSetProp, a
                                // rejected name leaves no undo entry.
                                if ((elem.Name != (string)propChange.OldValue && _services.NamesCache.Exists(elem.Name))
                                    || string.IsNullOrWhiteSpace(elem.Name))
                                    throw new UniqueNameException(elem);
                            }
                            else
                            {
                                IToolboxPropertiesProxy proxy = propChange.Instance as IToolboxPropertiesProxy;
                                if (proxy != null)
                                {
                                    // Unlike the element branch, the old and new proxy names are
                                    // compared ignoring case. So "Grid1" to "grid1" is allowed
                                    // even though NamesCache holds the name, but a blank name
                                    // always throws.
                                    if (!((string.Compare(proxy.Name, (string)propChange.OldValue, true) == 0 || !_services.NamesCache.Exists(proxy.Name))
                                        && !string.IsNullOrWhiteSpace(proxy.Name)))
                                        throw new UniqueNameException(proxy.Name, proxy.GetType());
                                }
                            }
                            #endregion
                            break;
                            
                        case "Width":
                        case "Height":
                            if (elem != null)
                                ShowElementInfo(elem);
                            break;
                        default:
                            break;
                    }

                    RegisterUndoSetProp(propChange.Instance, propertyName, propChange.OldValue);
                }
                else if (propChanges != null && propChanges.Length > 0 && !_services.IsElementResizing(propChanges[0].Instance as FrameworkElement))
                {
                    if (propChanges.Length == 1)
                        OnDesignPropertyChanged(propertyName, propChanges[0], null);
                    else                        
                        RegisterUndoSetPropMulti(propertyName, propChanges);
                }
            }
        }

        /// <summary>
        /// Works like the single-change path of the other overload. Instances that are not a
        /// FrameworkElement skip the name check entirely, but they still get an undo entry. The
        /// resizing test is made on elem, which is null for such instances.
        /// </summary>
        public void OnDesignPropertyChanged(object instance, string propertyName, object oldValue)
        {
            FrameworkElement elem = instance as FrameworkElement;

            if (_ignoreControlEvents.Count == 0 && !_services.IsElementResizing(elem))
            {
                switch (propertyName)
                {
                    case "Name":
                        #region Name property
                        if (elem != null)
                        {
                            if ((elem.Name != (string)oldValue && _services.NamesCache.Exists(elem.Name))
                                || string.IsNullOrWhiteSpace(elem.Name))
                                throw new UniqueNameException(elem);
                        }
                        #endregion
                        break;
                    case "Width":
                    case "Height":
                        ShowElementInfo(elem);
                        break;
                }

                RegisterUndoSetProp(instance, propertyName, oldValue);
            }
        }

       

        #endregion

        #region ISqlDesignFormDocument Members

        public bool SupportsGrid
        {
            get { return true; }
        }

        public bool SupportsZoom
        {
            get { return true; }
        }

        /// <summary>
        /// Setting the same map again does nothing, so the handlers are never attached twice. The
        /// old map's mapping info is reset and its handlers detached before the swap. The new map's
        /// handlers are attached before SetMappingInfoAll applies its mappings.
        /// </summary>
        public XmlSchemaMap SchemaMap
        {
            get { return _xmlSchema; }
            set
            {
                if (_xmlSchema != value)
                {
                    #region Unregister
                    if (_xmlSchema != null)
                    {
                        _services.ResetMappingInfoAll();
                        _xmlSchema.Changed -= xmlSchema_ControlMapChanged;
                        _xmlSchema.PropertyChanged -= xmlSchema_PropertyChanged;
                    }
                    #endregion

                    _xmlSchema = value;

                    #region Register
                    if (_xmlSchema != null)
                    {
                        _xmlSchema.Changed += xmlSchema_ControlMapChanged;
                        _xmlSchema.PropertyChanged += xmlSchema_PropertyChanged;
                        _services.SetMappingInfoAll();
                    }
                    #endregion
                }
            }
        }

        public XmlMetadata Metadata
        {
            get { return _metadata; }
            set { _metadata = value; }
        }

        /// <summary>
        /// Page numbers start at 1, matching HilightControl, which subtracts 1. GridLayer elements
        /// are left out, and forItem is not used. For example, every control on the second page
        /// gets page 2.
        /// </summary>
        public virtual ControlInfoCollection QueryAllControls(ProjectItemBase forItem = null)
        {
            ControlInfoCollection coll = new ControlInfoCollection();
            int page = 1;

            foreach (NDFormPage elem in ndPagesContainer.Children)
            {
                Panel panel = GetPageDesignPanel(elem);
                var lstElements = panel.EnumerateElements(false, false, null);

                foreach (FrameworkElement fe in lstElements)
                {
                    if (!(fe is GridLayer))
                    {
                        coll.Add(new ControlInfo(fe, page));
                    }
                }

                page++;
            }

            return coll;
        }

        /// <summary>
        /// Walks nested panels depth-first and collects only the elements that are not panels;
        /// panels themselves are never added. Each child is cast to FrameworkElement by the
        /// foreach, so a child of any other type would throw InvalidCastException.
        /// </summary>
        private IList<ControlInfo> QueryPanelControls(System.Windows.Controls.Panel parent, int pageIndex, IList<ControlInfo> controlInfos = null)
        {
            if (controlInfos == null)
                controlInfos = new List<ControlInfo>();

            foreach (FrameworkElement fe in parent.Children)
            {
                System.Windows.Controls.Panel panel = fe as System.Windows.Controls.Panel;
                if (panel != null)
                    QueryPanelControls(panel, pageIndex, controlInfos);
                else
                    controlInfos.Add(new ControlInfo(fe, pageIndex));
            }

            return controlInfos;
        }

        /// <summary>
        /// This is a lazy iterator: nothing runs until the result is enumerated, and the pages are
        /// read at that time. Each child of the container is cast to NDFormPage, and the results
        /// are filtered to T, GridLayer included if it matches.
        /// </summary>
        public virtual IEnumerable<T> QueryControls<T>()
            where T : FrameworkElement
        {
            foreach (NDFormPage pnlPage in ndPagesContainer.Children)
            {
                Panel panel = GetPageDesignPanel(pnlPage);

                foreach (T ctrl in panel.EnumerateElements(false, false, null).OfType<T>())
                {
                    yield return ctrl;
                }

            }
        }

        /// <summary>
        /// ControlInfo.PageIndex starts at 1, so it is turned into a 0-based index for
        /// DesignPageShow. Passing null, or info without an element, just clears the highlight.
        /// </summary>
        public void HilightControl(ControlInfo controlInfo)
        {
            if (controlInfo != null && controlInfo.Element != null)
            {
                DesignPageShow(controlInfo.PageIndex - 1);
                _services.HilightedItem = controlInfo.Element;
            }
            else
                _services.HilightedItem = null;
        }

        /// <summary>
        /// Only CMD_APPLYLOC does any work, and it uses projectItem.FullPath. Every path returns
        /// false.
        /// </summary>
        public virtual bool OnCustomCommand(string command, object parameter, ProjectItemBase projectItem)
        {
            if (command == CMD_APPLYLOC)
            {
                CmdLocalizeForm(projectItem.FullPath);
                return false;
            }

            return false;
        }

        public bool IsDocumentModified
        {
            get { return IsModified; }
        }

        public void SetDocumentIsModified()
        {            
            IsModified = true;
        }

        #endregion


        #region IFormDesigner Members

        /// <summary>
        /// The page size is read before the panel is re-parented, then applied to the panel
        /// afterwards. The drag handlers are removed from the previous FormPage's panel before
        /// FormPage changes. Otherwise that panel would no longer be reachable, and two pages would
        /// react to drags.
        /// </summary>
        public void PreparePageForEdit(NDFormPage page, bool isPreliminary)
        {
            double pageWidth = page.Width;
            double pageHeight = page.Height;

            if (ndPagesContainer.FormPage != null)
            {
                Panel oldDesignPanel = GetPageDesignPanel(ndPagesContainer.FormPage);
                oldDesignPanel.PreviewDragOver -= DesignerLayer_PreviewDragOver;
                oldDesignPanel.PreviewDragLeave -= DesignerLayer_PreviewDragLeave;
            }


            // A Panel as the page's first child means the panel has not yet been wrapped. It is
            // swapped for an adorner decorator built at the page's index within its parent,
            // between BeginReinitialization and EndReinitialization on the container.
            Panel panel = page.Children[0] as Panel;
            if (panel != null)
            {
                //Already a design layout
                NDFormPagesContainer cont = page.Parent as NDFormPagesContainer;
                Panel contPanel = page.Parent as Panel;

                cont.BeginReinitialization();

                page.Children.Remove(panel);
                page.Children.Add(_services.CreateAdornerDecorator(panel,
                    contPanel.Children.IndexOf(page)));

                cont.EndReinitialization();
            }
            else
            {
                //Create layout programmatically
                panel = GetPageDesignPanel(page);
            }

            panel.Width = pageWidth;
            panel.Height = pageHeight;

            ndPagesContainer.FormPage = page;

            panel.PreviewDragOver += DesignerLayer_PreviewDragOver;
            panel.PreviewDragLeave += DesignerLayer_PreviewDragLeave;
        }

        public virtual string CurrentFormViewName
        {
            get { return null; }
        }

        public virtual string[] GetFormViewNames()
        {
            return null;
        }


        public int PageCount
        {
            get { return ndPagesContainer.Children.Count; }
        }


        public IDesignFormPage AddPage()
        {
            return DesignPageAdd(-1);
        }

        /// <summary>
        /// Unlike AddPage, an explicit index is checked by VerifyPageIndex before a page is created
        /// there.
        /// </summary>
        public IDesignFormPage InsertPage(int index)
        {
            VerifyPageIndex(index);

            return DesignPageAdd(index);
        }

        /// <summary>
        /// Deletion goes through undo registration, and the result of RegisterUndoDeletePage is
        /// returned.
        /// </summary>
        public IDesignFormPage DeletePage(int index)
        {
            VerifyPageIndex(index);

            return RegisterUndoDeletePage(index);
        }

        /// <summary>
        /// Returns -1 when no form is loaded or no page is current. Otherwise it returns the
        /// 0-based position of FormPage among the container's children.
        /// </summary>
        public int CurrentPageIndex
        {
            get
            {
                if (ndPagesContainer != null && ndPagesContainer.FormPage != null)
                {
                    return ndPagesContainer.Children.IndexOf(ndPagesContainer.FormPage);
                }
                else
                    return -1;
            }
        }

        /// <summary>
        /// There is no index check here, so an out-of-range index throws from the Children indexer.
        /// The ActualWidth and ActualHeight values come from layout and stay 0 until the page has
        /// been measured and arranged.
        /// </summary>
        public Size GetPageSize(int pageIndex)
        {
            NDFormPage page = ndPagesContainer.Children[pageIndex] as NDFormPage;
            return new Size(page.ActualWidth, page.ActualHeight);
        }

        /// <summary>
        /// The page index is checked before the control, and that page becomes current before the
        /// control is added through an undo entry with no explicit target and index -1.
        /// </summary>
        public void AddElement(int pageIndex, FrameworkElement control)
        {
            var page = VerifyPageIndex(pageIndex);

            if (control == null)
                throw new ArgumentNullException("control");

            SetCurrentPage(page);
            RegisterUndoNewControl(control, null, -1);
        }

        /// <summary>
        /// The page is found exactly two levels up: control, then its panel, then an
        /// AdornerDecorator whose parent is the page, or the page itself. A control nested inside a
        /// deeper panel fails this test and raises ArgumentException. A control that is found is
        /// focused and then deleted through the undo path for the selection.
        /// </summary>
        public void RemoveElement(FrameworkElement control)
        {
            if (control == null)
                throw new ArgumentNullException("control");

            FrameworkElement panelParent = (control.Parent as FrameworkElement)?.Parent as FrameworkElement;
            NDFormPage page = (panelParent as System.Windows.Documents.AdornerDecorator)?.Parent as NDFormPage ?? panelParent as NDFormPage;

            if (page == null)
            {
                throw new ArgumentException("Specified object is not a part of this form's visual tree!",
                    "control");
            }
            else
            {
                SetCurrentPage(page);
                _services.SetFocusItem(control, false, true);

                RegisterUndoDeleteControls();
            }
        }


        /// <summary>
        /// Returns null when no metadata is set.
        /// </summary>
        public string GetMetadataValue(string key)
        {
            return _metadata?.GetValue(key);
        }


        #endregion


		#region IDesignFormContainer2 Members

        /// <summary>
        /// Redo applies ptNew and szNew. Undo restores the rectangle read before the call, so the
        /// control's current bounds must be in place when this is called.
        /// </summary>
        public void MoveAndResizeControl(FrameworkElement control, Point? ptNew, Size? szNew)
        {
            var actionName = string.Format(Calrerix.XAML.Designer.Properties.Resources.UndoMoveResizeControl, control.Name);
            var rcSource = CanvasDesignerServices.GetElementRect(control);

            RegisterUndo(actionName, OnDoUndoRedoMoveResizeControl,
                new UndoRedoData(control, ptNew, szNew),
                OnDoUndoRedoMoveResizeControl,
                new UndoRedoData(control, rcSource.TopLeft, rcSource.Size));
        }

        /// <summary>
        /// One handler serves both undo and redo, and a null point or size leaves that part
        /// unchanged. For example, redoing with ptNew (10,20) and a null size moves the control
        /// without resizing it. Position is set through the Canvas.Left and Canvas.Top attached
        /// properties, between BeginPropsUpdate and EndPropsUpdate.
        /// </summary>
        private void OnDoUndoRedoMoveResizeControl(UndoRedoData data)
        {
            FrameworkElement ctrl = data[0] as FrameworkElement;
            Point? ptRestore = (Point?)data[1];
            Size? szRestore = (Size?)data[2];

            BeginPropsUpdate();

            if (ptRestore.HasValue)
            {
                Canvas.SetLeft(ctrl, ptRestore.Value.X);
                Canvas.SetTop(ctrl, ptRestore.Value.Y);
            }
            if (szRestore.HasValue)
            {
                ctrl.Width = szRestore.Value.Width;
                ctrl.Height = szRestore.Value.Height;
            }

            EndPropsUpdate();
        }

        /// <summary>
        /// The sending control and actionKey are stored with each data set, so the undo and redo
        /// handlers can send the call back to that control. The document is marked modified as soon
        /// as the action is recorded.
        /// </summary>
        public void RegisterUndoAction(IDesignCustomControl sender, string actionName, object actionKey, object[] undoData, object[] redoData)
        {
            RegisterUndo(actionName, null, null, OnUndoCustomControlAction, new UndoRedoData(sender, actionKey, undoData),
                OnRedoCustomControlAction, new UndoRedoData(sender, actionKey, redoData));

            IsModified = true;
        }

        /// <summary>
        /// Makes a deep copy of specified control object. Any attached event handlers are ignored!
        /// </summary>
        /// <param name="control"></param>
        /// <returns></returns>
        public FrameworkElement CloneControl(FrameworkElement control)
        {
            // Serializes the control to XAML and reads it back, returning null if the copy is not
            // a FrameworkElement.
            return XamlSerializer.Clone(control) as FrameworkElement;
        }

        /// <summary>
        /// Undo and redo through this container are not supported and always throw.
        /// </summary>
        public void Redo(object actionKey, object[] redoData)
        {
            throw new NotSupportedException();
        }

        public void Undo(object actionKey, object[] undoData)
        {
            throw new NotSupportedException();
        }

        #endregion


		#region IDesignFormContainer Members

        /// <summary>
        /// The image resource methods all pass straight through to ndPagesContainer.
        /// </summary>
        public string StoreImageResource(FrameworkElement owner, DependencyProperty ownerProperty, BitmapImage image)
        {
            return ndPagesContainer.StoreImageResource(owner, ownerProperty, image);
        }

        public void RemoveImageResource(FrameworkElement owner, DependencyProperty ownerProperty, BitmapImage image)
        {            
            ndPagesContainer.RemoveImageResource(owner, ownerProperty, image);
        }

        public string TryFindImageResource(FrameworkElement owner, DependencyProperty ownerProperty, string imgKeyB64)
        {
            return ndPagesContainer.TryFindImageResource(owner, ownerProperty, imgKeyB64);            
        }

        public string CreateImageResKey(string originalPath)
        {
            return ndPagesContainer.CreateImageResKey(originalPath);
        }

        /// <summary>
        /// A null container is ignored. Otherwise the adorner of each element that
        /// EnumerateElements returns is refreshed.
        /// </summary>
        public void RefreshAdorners(IDesignControlsContainer container)
        {
            if (container != null)
            {
                var lstChildren = container.EnumerateElements(true, false, null);
                foreach (FrameworkElement elem in lstChildren)
                {
                    _services.RefreshAdorner(elem);
                }
            }
        }

        /// <summary>
        /// Runs at Background priority, so the re-measure happens after pending work at higher
        /// priorities. The panel is read when the action runs, not when it is queued.
        /// </summary>
        public void RedrawPage()
        {
            Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    CurrentDesignPanel?.InvalidateMeasure();
                    CurrentDesignPanel?.UpdateLayout();
	            }), DispatcherPriority.Background);
        }

        /// <summary>
        /// A leading GridLayer is not shown in the outline, so indexes in such a panel are lowered
        /// by one. For example, a child at position 3 behind a GridLayer is reported as 2.
        /// </summary>
        public void ReportOutlineAdd(FrameworkElement parent, FrameworkElement child, string childName, int index = -1)
        {
            Panel parentPanel = parent as Panel;
            if (parentPanel != null)
            {
                if (parentPanel != null && parentPanel.Children.Count > 0 && parentPanel.Children[0] is GridLayer)
                    index--;
            }           

            if (_outlineListener != null)
            {
                // Without a name, the child is reported as a plain element. With a name, it is
                // reported as a panel, and a child that is not a Panel becomes null in the report.
                if (string.IsNullOrEmpty(childName))
                    _outlineListener.ReportAdd(parent, new OutlineSourceInfo(child, index));
                else
                    _outlineListener.ReportAdd(parent, new OutlineSourceInfo(child as Panel, childName, index));
            }
        }

        public void ReportOutlineRemove(FrameworkElement parent, int index)
        {
            Panel parentPanel = parent as Panel;
            if (parentPanel != null)
            {
                if (parentPanel != null && parentPanel.Children.Count > 0 && parentPanel.Children[0] is GridLayer)
                    index--;
            }


            if (_outlineListener != null)
                _outlineListener.ReportRemove(parent, index);
        }
		#endregion


		#region IOutlineSource Members

        /// <summary>
        /// Trailing spaces and asterisks are trimmed from the title, so "Orders *" becomes "[Form
        /// Orders]".
        /// </summary>
        public OutlineSourceInfo GetOutlineSourceRoot()
        {
            return new OutlineSourceInfo("[Form " + Title.TrimEnd(' ', '*') + "]", 0);
        }

        /// <summary>
        /// Only NDFormPage children are listed. Each is reported with a 0-based index and a display
        /// name built from idx+1, so the first page has index 0 and name number 1.
        /// </summary>
        public IEnumerable<OutlineSourceInfo> GetOutlineSourceChildren()
        {
            int idx = 0;

            foreach (NDFormPage page in ndPagesContainer.Children.OfType<NDFormPage>())
            {
                string pgName = _services.FormatOutlinePageName(idx + 1);
                yield return new OutlineSourceInfo(GetPageDesignPanel(page), pgName, idx++);
            }
        }

		#endregion


		#region IOutlineChangesProvider Members

        /// <summary>
        /// Only one listener is kept; registering another replaces the previous one.
        /// </summary>
        public void RegisterOutlineListener(IOutlineListener changesListener)
        {
            _outlineListener = changesListener;
        }

		#endregion


		#region IOutlineContainer

        /// <summary>
        /// Here pageIndex is 0-based and indexes Children directly, unlike ControlInfo.PageIndex.
        /// The page becomes current even when panel or element is null. Focus and scrolling happen
        /// only when both are given.
        /// </summary>
        public void OutlineFocusControl(int pageIndex, Panel panel, FrameworkElement element)
        {
            NDFormPage page = ndPagesContainer.Children[pageIndex] as NDFormPage;
            SetCurrentPage(page);

            if (panel != null && element != null)
            {
                _services.SetFocusItem(element, false, true);
                element.BringIntoView();
            }
        }

        public void OutlineHideControl(FrameworkElement element, bool show)
        {
            if (show)
                _services.Show(element);
            else
                _services.Hide(element);
        }

		#endregion


		/// <summary>
		/// The outline name comes from the page name, so "ndPage2" becomes "Page 2". A null parent
		/// reports the page at the top level of the outline.
		/// </summary>
		protected void ReportOutlineAdd(NDFormPage page, int index)
		{
			if (_outlineListener != null)
			{
				string childName = page.Name.Replace("ndPage", "Page ");
				OutlineSourceInfo oInfo = new OutlineSourceInfo(GetPageDesignPanel(page), childName, index);
				_outlineListener.ReportAdd(null, oInfo);
			}
		}

		/// <summary>
		/// Both ends of the move get the same GridLayer adjustment on their own. A null parent
		/// keeps its index unchanged and is passed to the listener as it is.
		/// </summary>
		internal void ReportOutline(Panel oldParent, int oldIndex, Panel newParent, int newIndex)
		{

            if (oldParent != null && oldParent.Children.Count > 0 && oldParent.Children[0] is GridLayer)
                oldIndex--;
            if (newParent != null && newParent.Children.Count > 0 && newParent.Children[0] is GridLayer)
                newIndex--;

            _outlineListener?.ReportMove(oldParent, oldIndex, newParent, newIndex);
		}

        /// <summary>
        /// Runs only if the base class left the drop unhandled. Schema tree nodes take precedence
        /// over toolbox items. The drop point is taken relative to the current design panel, and
        /// the event is marked handled whichever branch runs.
        /// </summary>
        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);

            if (!e.Handled)
            {
                Point ptStart = e.GetPosition(CurrentDesignPanel);
                
                if (e.Data.GetDataPresent(typeof(ISelectableTreeNode[])))
                {
                    ISelectableTreeNode[] schemaNodes = (ISelectableTreeNode[])e.Data.GetData(
                        typeof(ISelectableTreeNode[]));

                    DropSchemaNodes(schemaNodes.Cast<SchemaNode>(), ptStart, e.KeyStates);
                }
                else
                    DropControl(e.Data, ptStart, e.KeyStates);

                e.Handled = true;
            }
        }

        /// <summary>
        /// The control is created with the type's parameterless constructor. A type that is not a
        /// FrameworkElement yields null. The drop target is looked up at the point only when none
        /// was stored during the drag and the item is not an IDesignerComponent. A target without a
        /// panel falls back to its container's active designer layer, and the drop highlight is
        /// cleared after the undo entry is recorded.
        /// </summary>
        private FrameworkElement DropControl(IDataObject dataObject, Point point, DragDropKeyStates keyStates)
        {            
            if (dataObject != null && dataObject.GetDataPresent(typeof(ToolboxItem)))
            {                
                ToolboxItem toolBoxItem = dataObject.GetData(typeof(ToolboxItem)) as ToolboxItem;

                if (toolBoxItem != null && toolBoxItem.ControlType != null)
                {
                    FrameworkElement newItem = null;
               
                    ContainerPanelInfo dropTarget = _services.LastDragDropTarget;

                    newItem = Activator.CreateInstance(toolBoxItem.ControlType) as FrameworkElement;

                    if (newItem is IDesignerComponent == false && dropTarget == null)                        
                    {
                        dropTarget = _services.GetTopDesignContainerAtPoint(point);

                        if (dropTarget.Panel == null)
                            dropTarget.Panel = dropTarget.Container?.GetActiveDesignerLayer();
                    }

                    RegisterUndoNewControl(newItem, dropTarget, _services.DropTargetChildIndex);
                    _services.SetDropTargetRect(null, null);

                    return newItem;
                }
            }

            return null;
        }


        #region Drop schema nodes

        /// <summary>
        /// The key state must equal Shift alone or Ctrl alone to open the options window. Any
        /// combined state takes the default path, which creates NDTextBox controls with the default
        /// option settings. Cancelling the window creates nothing, and the drop highlight is
        /// cleared in every case.
        /// </summary>
        private void DropSchemaNodes(IEnumerable<SchemaNode> nodes, Point ptStart, DragDropKeyStates keyStates)
        {
            ContainerPanelInfo dropTarget = _services.LastDragDropTarget;            

            if (dropTarget == null)
            {
                dropTarget = _services.GetTopDesignContainerAtPoint(ptStart);

                if (dropTarget.Panel == null)
                    dropTarget.Panel = dropTarget.Container?.GetActiveDesignerLayer();
            }

            Type ctrlType = typeof(NDTextBox);

            _services.SetDropTargetRect(null, null);

            if (keyStates == DragDropKeyStates.ShiftKey || keyStates == DragDropKeyStates.ControlKey)
            {
                DropSchemaDivOptionsWindow wnd = new DropSchemaDivOptionsWindow(nodes);
                bool? showResult = _studioSandbox.ShowWindow(wnd);

                if (showResult == true)
                    CreateLabeledControls(wnd.NodesOptions, dropTarget.Panel, _services.DropTargetChildIndex,
                        wnd.LabelPlacement,
                        wnd.LabelsInDiv, wnd.ControlsInDiv, wnd.AllInDiv);
            }
            else
            {
                CreateLabeledControls(nodes, ctrlType, _services.DropTargetChildIndex, dropTarget.Panel);
            }
        }

        /// <summary>
        /// The type must strictly derive from FrameworkElement, because IsSubclassOf returns false
        /// for FrameworkElement itself. The nodes are enumerated twice, once by Count and once by
        /// the loop. The label placement and div-wrapping settings come from FormsDesignerOptions,
        /// and every node gets its own options entry with the same control type.
        /// </summary>
        private void CreateLabeledControls(IEnumerable<SchemaNode> nodes, Type ctrlType, int startChildIndex, Panel parent)
        {
            if (nodes == null)
                throw new ArgumentNullException("nodes");
            if (ctrlType == null || !ctrlType.IsSubclassOf(typeof(FrameworkElement)))
                throw new ArgumentException("ctrlType argument is null or is not FrameworkElement type!");

            LabelPlacementDiv lblPlacement = Calrerix.XAML.Designer.Options.FormsDesignerOptions.XmlSchemaDropDefaultDivLabelPlace;
            bool lblInDiv = Calrerix.XAML.Designer.Options.FormsDesignerOptions.XmlSchemaDropDefaultDivLabelInDiv;
            bool ctrlInDiv = Calrerix.XAML.Designer.Options.FormsDesignerOptions.XmlSchemaDropDefaultDivControlInDiv;
            bool bothInDiv = Calrerix.XAML.Designer.Options.FormsDesignerOptions.XmlSchemaDropDefaultDivBothInDiv;

            DropSchemaNodeOptions[] options = new DropSchemaNodeOptions[nodes.Count()];
            int iOption = 0;
            foreach (SchemaNode node in nodes)
            {
                options[iOption++] = new DropSchemaNodeOptions(node, ctrlType);
            }

            CreateLabeledControls(options, parent, startChildIndex, lblPlacement, lblInDiv, ctrlInDiv, bothInDiv);
        }

        #endregion
	}
}
