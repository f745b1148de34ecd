/*
 * Runs the page and control side of a Canvas-based form designer. It adds, deletes and switches
 * pages in ndPagesContainer, whose FormPage is the current page, and fills the property grid and
 * status bar for that page or for the focused element. It also keeps the form's metadata and the
 * per-type default styles, and it reloads the schema map. It places controls and prepares them for
 * design mode, localizes the form from a resx file, and migrates the form into a new Div document.
 * Most edits set IsModified, and switching pages moves the _services registrations from the old
 * page to the new one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml;
using Calrerix.Controls.Design;
using Calrerix.Forms.Silverlight.Controls;
using Calrerix.Studio.Core;
using Calrerix.Studio.Core.Exceptions;
using Calrerix.Studio.Core.Localization;
using Calrerix.Studio.Core.Project;
using Calrerix.Studio.Core.XmlSchema;
using Calrerix.XAML.Designer.Controls;
using Calrerix.XAML.Designer.Project;
using Calrerix.XAML.Designer.Windows;

namespace Calrerix.XAML.Designer.Editors
{
    /// <summary>
    /// Pages, status bar, property grid, default styles, metadata, schema map, localization and
    /// the placing of controls on the form (Canvas designer).
    /// </summary>
    public partial class CanvasDesignerControl
    {
        public event EventHandler CaptionChanged;
        public event EventHandler CaptionTooltipChanged;
        public event EventHandler IsModifiedChanged;
        public event EventHandler IsGridShownChanged;

        /// <summary>
        /// Backing value for Zoom; 100 means the design grid is not scaled.
        /// </summary>
        private int _zoom = 100;

        /// <summary>Zoom of the design area in percent (20 - 400).</summary>
        public int Zoom
        {
            get { return _zoom; }
            set
            {
                // Clamps to 20..400 before use: 500 becomes 400, 10 becomes 20, and 150 stays 150,
                // which gives a scale of 1.5 on both axes.
                _zoom = Math.Max(20, Math.Min(400, value));
                // At exactly 100 the identity transform is used, so no ScaleTransform of 1.0 is
                // created.
                designGrid.LayoutTransform = _zoom == 100 ? Transform.Identity : new ScaleTransform(_zoom / 100.0, _zoom / 100.0);
            }
        }

        #region Pages

        /// <summary>
        /// Compares by reference with the container's current page.
        /// </summary>
        protected bool IsCurrentPage(NDFormPage page)
        {
            return page == ndPagesContainer.FormPage;
        }

        protected virtual void SetCurrentPage(NDFormPage page)
        {
            // A null page, or the page already shown, leaves everything unchanged.
            if (page != null && !IsCurrentPage(page))
            {
                // The services drop all registrations before the new page is registered, so only
                // the shown page's controls keep designer handling. The property grid, page combo,
                // status bar and adorners are refreshed only after the new page is registered.
                _services.UnregisterAll();
                if (ndPagesContainer.FormPage != null)
                    ndPagesContainer.FormPage.Visibility = Visibility.Collapsed;
                page.Visibility = Visibility.Visible;
                PreparePageForEdit(page, false);
                _services.RegisterPage(page);
                ShowCurrentPageProperties();
                if (_comboSelPage != null)
                    UpdateComboSelectedPage(_comboSelPage, _comboSelPage.IsEnabled);
                ShowCurrentPageInfo();
                var adornerLayer = this.CurrentAdornerLayer;
                if (adornerLayer != null)
                    adornerLayer.Update();
            }
        }

        NDFormPage DesignPageAdd(int index = -1)
        {
            // An index of -1 means appending after the last existing page.
            if (index == -1)
                index = ndPagesContainer.Children.Count;

            var newPage = new NDFormPage();
            var newCanvas = new Canvas();
            // The new canvas is wrapped in an adorner decorator made by the services, and that
            // decorator becomes the page's only child at this point.
            newPage.Children.Add(_services.CreateAdornerDecorator(newCanvas, index));

            // new page params
            Style defaultPageStyle;
            // With a stored default page style, each of width, height and background comes from
            // its setter when one exists, and otherwise from the page properties proxy.
            if (_defaultStyles.TryGetValue(typeof(NDFormPage), out defaultPageStyle))
            {
                var settW = defaultPageStyle.Setters.OfType<Setter>().FirstOrDefault(s => s.Property == FrameworkElement.WidthProperty);
                newPage.SetValue(FrameworkElement.WidthProperty, settW != null ? settW.Value : _pagePropsProxy.Width);
                var settH = defaultPageStyle.Setters.OfType<Setter>().FirstOrDefault(s => s.Property == FrameworkElement.HeightProperty);
                newPage.SetValue(FrameworkElement.HeightProperty, settH != null ? settH.Value : _pagePropsProxy.Height);
                var settBg = defaultPageStyle.Setters.OfType<Setter>().FirstOrDefault(s => s.Property == Control.BackgroundProperty);
                // A background setter whose value is not a Brush leaves the canvas without a
                // background.
                newCanvas.Background = settBg != null ? settBg.Value as Brush : _pagePropsProxy.Background;
            }
            else
            {
                // Without a default page style, the new page copies the size and background of the
                // current design panel.
                var cur = this.CurrentDesignPanel;
                newPage.Width = cur.Width;
                newPage.Height = cur.Height;
                newCanvas.Background = cur.Background;
            }
            // The name counts from 1, so index 2 gives "ndPage3".
            newPage.Name = String.Format("ndPage{0}", index + 1);

            // This method does not insert the page into the container itself; the page and its
            // index go to RegisterUndoNewPage.
            RegisterUndoNewPage(newPage, index);
            if (_comboSelPage != null)
                UpdateComboSelectedPage(_comboSelPage, _comboSelPage.IsEnabled);
            return newPage;
        }

        void DesignPageDelete()
        {
            // Uses the current page's name in the question, so a current page must exist; Cancel
            // leaves the form unchanged.
            if (MessageBox.Show(String.Format(Properties.Resources.DelPgConfirm, ndPagesContainer.FormPage.Name), Properties.Resources.DelPgConfirmCap,
                MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.Cancel)
                return;
            RegisterUndoDeletePage(-1);
        }

        void DesignPagePrevious()
        {
            // IndexOf gives -1 when there is no current page, so "previous" then does nothing.
            int pageIndex = ndPagesContainer.Children.IndexOf(ndPagesContainer.FormPage);
            if (pageIndex > 0)
                SetCurrentPage((NDFormPage)ndPagesContainer.Children[pageIndex - 1]);
        }

        void DesignPageNext()
        {
            // With no current page the index is -1, so "next" goes to page 0; on the last page it
            // does nothing.
            int pageIndex = ndPagesContainer.Children.IndexOf(ndPagesContainer.FormPage);
            if (pageIndex + 1 < ndPagesContainer.Children.Count)
                SetCurrentPage((NDFormPage)ndPagesContainer.Children[pageIndex + 1]);
        }

        void DesignPageShow(int pageIndex)
        {
            int currentIndex = ndPagesContainer.Children.IndexOf(ndPagesContainer.FormPage);
            // An index that is out of range or already current is ignored rather than thrown.
            if (pageIndex != currentIndex && pageIndex >= 0 && pageIndex < ndPagesContainer.Children.Count)
                SetCurrentPage((NDFormPage)ndPagesContainer.Children[pageIndex]);
        }

        void DeletePage(NDFormPage pageToDelete)
        {
            if (IsCurrentPage(pageToDelete))
            {
                int deleteIndex = ndPagesContainer.Children.IndexOf(pageToDelete);
                // The page to show next is picked before removal: the following page if there is
                // one, otherwise the preceding one. With three pages, deleting index 2 selects
                // index 1. At least one other page must exist.
                var newPage = (NDFormPage)ndPagesContainer.Children[ndPagesContainer.Children.Count > deleteIndex + 1 ? deleteIndex + 1 : deleteIndex - 1];

                ndPagesContainer.Children.Remove(pageToDelete);
                // The outline learns of the removal at the old index, pages are renamed, and only
                // then is the new page made current, so its registration and status bar see the
                // final names.
                ReportOutlineRemove(null, deleteIndex);
                _services.RenamePages(ndPagesContainer, _outlineListener);
                SetCurrentPage(newPage);
            }
            else
            {
                // The current page stays, so there is no switch; only its property grid and the
                // page combo are refreshed.
                ndPagesContainer.Children.Remove(pageToDelete);
                _services.RenamePages(ndPagesContainer, _outlineListener);
                ShowCurrentPageProperties();
                if (_comboSelPage != null)
                    UpdateComboSelectedPage(_comboSelPage, _comboSelPage.IsEnabled);
            }
        }

        NDFormPage VerifyPageIndex(int pageIndex)
        {
            // Throws for any index outside the container; a child that is not an NDFormPage comes
            // back as null.
            if (pageIndex < 0 || pageIndex >= ndPagesContainer.Children.Count)
                throw new ArgumentOutOfRangeException("pageIndex");
            return ndPagesContainer.Children[pageIndex] as NDFormPage;
        }

        #endregion

        #region Status bar and property grid

        protected virtual void ShowCurrentPageInfo()
        {
            if (_studioSandbox != null)
            {
                // Falls back to the first page when no page is current.
                var page = ndPagesContainer.FormPage ?? ndPagesContainer.Children[0] as NDFormPage;
                var format = NDFormPagesContainer.PageFormat.FromSize(page.Width, page.Height);
                string pgSize = String.Format(Properties.Resources.PageSize, format.Code,
                    StrHelper.DoubleToString(page.Width, page.RenderSize.Width), StrHelper.DoubleToString(page.Height, page.RenderSize.Height));
                // The page number is 1-based, so the second of three pages passes 2 and 3 to the
                // format.
                string pgNo = String.Format(Properties.Resources.Page, ndPagesContainer.Children.IndexOf(page) + 1, ndPagesContainer.Children.Count);
                // Shows "Draft" when there is no item link or it has no version.
                string version = String.Format(Properties.Resources.Version, _itemLink?.Version?.ToString() ?? "Draft");

                _studioSandbox.SetStatusInfo(EStatusItem.First, version, null, Properties.Resources.StatusVersionTT, false);
                _studioSandbox.SetStatusInfo(EStatusItem.Second, pgSize, ImageCache.Get(StatusIconKey_PgSize), Properties.Resources.StatusPageSizeTT, false);
                _studioSandbox.SetStatusInfo(EStatusItem.Third, pgNo, null, Properties.Resources.StatusPageNoTT, false);
            }
        }

        internal void ShowProperties(FrameworkElement focusElement)
        {
            // A ComponentItem stands in for its element, so the element itself is shown.
            var ci = focusElement as ComponentItem;
            if (ci != null)
                focusElement = ci.Element;

            var selItems = _services.SelectedItems.ToArray();
            // With several selected items the grid shows them all, but the status bar still
            // describes only focusElement.
            if (selItems.Length > 1)
                _studioSandbox.ShowMultiProperties(selItems, this);
            else
                _studioSandbox.ShowProperties(focusElement, this);
            ShowElementInfo(focusElement);
        }

        internal void ShowCurrentPageProperties()
        {
            if (_studioSandbox != null)
            {
                // The page is edited through the proxy, pointed at the current design panel, so
                // the grid never receives the page object itself.
                _studioSandbox.ResetProperties();
                _pagePropsProxy.SetCurrentPage(CurrentDesignPanel);
                _studioSandbox.ShowProperties(_pagePropsProxy, this);
                ShowElementInfo(null);
            }
        }

        void ShowElementInfo(FrameworkElement focusElement)
        {
            // Slot four is cleared first, so components, which get no position, leave it empty.
            _studioSandbox.ClearStatus(EStatusItem.Fourth);
            if (focusElement != null)
            {
                string txt;
                if (focusElement is IDesignerComponent)
                    txt = "-";
                else
                {
                    var pos = CanvasDesignerServices.GetElementLocation(focusElement);
                    var size = focusElement.RenderSize;
                    _studioSandbox.SetStatusInfo(EStatusItem.Fourth, String.Format(Properties.Resources.Position, pos.X, pos.Y),
                        ImageCache.Get(StatusIconKey_Pos), Properties.Resources.StatusPosTT, false);
                    // An unset (NaN) width or height shows as "Auto" with the rendered size; a NaN
                    // width rendered at 120 gives "Auto (120)".
                    txt = String.Format(Properties.Resources.Size,
                        double.IsNaN(focusElement.Width) ? String.Format("Auto ({0})", size.Width) : focusElement.Width.ToString(),
                        double.IsNaN(focusElement.Height) ? String.Format("Auto ({0})", size.Height) : focusElement.Height.ToString());
                }
                _studioSandbox.SetStatusInfo(EStatusItem.Fifth, txt, ImageCache.Get(StatusIconKey_Size), Properties.Resources.StatusSizeTT, false);
            }
            else
                _studioSandbox.ClearStatus(EStatusItem.Fifth);
        }

        #endregion

        #region References and metadata

        void EditReferences()
        {
            var win = new ReferencesWindow(DocumentType.CodeFramework) { References = _referencedAssemblies };
            // References change only when the window returns true; otherwise the old list stays.
            if (_studioSandbox.ShowWindow(win) == true)
            {
                _referencedAssemblies = win.References;
                IsModified = true;
            }
        }

        protected virtual bool EditMetadata()
        {
            // The window edits a copied list of name/value items, so cancelling leaves _metadata
            // untouched.
            var win = new FormMetadataEditorWindow
            {
                FormMetadata = _metadata.GetAll().Select(md => new MetadataItem { Name = md.Key, Value = md.Value }).ToList()
            };
            if (_studioSandbox.ShowWindow(win) == true)
            {
                // On OK all metadata is cleared and rebuilt: entries with blank names are dropped,
                // and null values are stored as "". Returns true only in this case.
                _metadata.ClearAll();
                foreach (var mdi in win.FormMetadata)
                {
                    if (!string.IsNullOrWhiteSpace(mdi.Name))
                        _metadata.SetValue(mdi.Name, mdi.Value ?? "");
                }
                this.IsModified = true;
                return true;
            }
            return false;
        }

        protected void CopyMetadata()
        {
            // Metadata goes to the clipboard as the outer XML string under a designer-specific
            // format.
            Clipboard.SetData(CanvasDesignerServices.CLIPBOARD_METADATA_LIST, _metadata.GetXml().OuterXml);
        }

        protected virtual void PasteMetadata()
        {
            if (Clipboard.ContainsData(CanvasDesignerServices.CLIPBOARD_METADATA_LIST))
            {
                try
                {
                    // Any failure while loading the clipboard XML is rethrown wrapped, and
                    // IsModified is then not set.
                    _metadata.LoadXml(Clipboard.GetData(CanvasDesignerServices.CLIPBOARD_METADATA_LIST) as string);
                    this.IsModified = true;
                }
                catch (Exception ex)
                {
                    throw new Exception("Failed to paste metadata!", ex);
                }
            }
        }

        #endregion

        #region Default styles

        void StoreDefaultStyle()
        {
            Style st;
            bool overwrite = false;
            var element = _services.FocusedItem;
            // Styles are keyed by the focused element's runtime type, or by NDFormPage when
            // nothing is focused.
            var sType = element != null ? element.GetType() : typeof(NDFormPage);
            if (_defaultStyles.TryGetValue(sType, out st))
            {
                overwrite = true;
                string txt = String.Format(element == null ? Properties.Resources.MsgOverwritePageStyle : Properties.Resources.MsgOverwriteStyle, sType.Name);
                // Overwriting an existing style asks first; answering No keeps the old style.
                if (_studioSandbox.ShowQuestion(txt, "Store default style", false) == MessageBoxResult.No)
                    return;
            }

            st = element != null ? GatherPropertiesAsStyle(element) : _pagePropsProxy.GetStyle();

            // An empty style is stored only as a removal: if a style existed for the type it is
            // deleted, otherwise nothing changes and IsModified stays as it was.
            if (st.Setters.Count > 0)
            {
                _defaultStyles[sType] = st;
                this.IsModified = true;
            }
            else if (overwrite)
            {
                _defaultStyles.Remove(sType);
                this.IsModified = true;
            }
        }

        /// <summary>
        /// Keyed by the exact runtime type, so a derived control does not pick up its base type's
        /// style. Setters are applied as local values, not assigned as Style.
        /// </summary>
        void ApplyDefaultControlStyle(FrameworkElement element)
        {
            Style st;
            if (_defaultStyles.TryGetValue(element.GetType(), out st))
            {
                foreach (Setter sett in st.Setters)
                    element.SetValue(sett.Property, sett.Value);
            }
        }

        Style GatherPropertiesAsStyle(DependencyObject control)
        {
            var type = control.GetType();
            var style = new Style(type);
            var tbi = _studioSandbox.GetToolboxItem(type);
            var editProps = _studioSandbox.GetControlEditableProperties(null, type);
            // Only properties that both TypeDescriptor reports and the designer lists as editable
            // are considered, matched by name.
            foreach (var prop in TypeDescriptor.GetProperties(control).OfType<PropertyDescriptor>().Where(pd => editProps.Any(ep => ep.Name == pd.Name)))
            {
                // Skips properties marked as never reset, and those whose value the descriptor
                // cannot reset.
                if (!DefaultStyle.IsNonResetProperty(prop.Name) && prop.CanResetValue(control))
                {
                    var defProp = tbi.DefaultProperties.FirstOrDefault(dp => dp.Name == prop.Name);
                    var val = prop.GetValue(control);
                    // A value equal to the toolbox default text is left out; a property with no
                    // toolbox default is always kept.
                    if (defProp == null || !Object.Equals(defProp.ValueText, val))
                    {
                        // Only properties backed by a dependency property can become setters;
                        // others are silently dropped.
                        var dp = TypeHelper.GetDependencyPropertyByName(type, prop.Name);
                        if (dp != null)
                            style.Setters.Add(new Setter(dp, val));
                    }
                }
            }
            return style;
        }

        #endregion

        #region Schema map

        protected void LoadSchemaMap(XmlDocument xmap, TargetSystem targetSystem, NDFormPagesContainer formContainer)
        {
            // The schema handlers are detached during the load, so the changes made by loading do
            // not reach them.
            _xmlSchema.Changed -= xmlSchema_ControlMapChanged;
            _xmlSchema.PropertyChanged -= xmlSchema_PropertyChanged;
            // The field is swapped briefly so QueryAllControls enumerates the controls of the
            // given container, then restored.
            var savedContainer = ndPagesContainer;
            ndPagesContainer = formContainer;
            var loadErrors = _xmlSchema.Load(xmap, QueryAllControls(null));
            ndPagesContainer = savedContainer;
            // Load errors are shown together as one warning instead of stopping the load.
            if (loadErrors != null)
                _studioSandbox.ShowWarning(new MultiException(loadErrors));
            _xmlSchema.TargetSystem = targetSystem;
            _xmlSchema.Changed += xmlSchema_ControlMapChanged;
            _xmlSchema.PropertyChanged += xmlSchema_PropertyChanged;
            // Handlers are reattached and all controls remapped only after the target system is
            // set.
            _services.MapAllControls();
        }

        void RemapElementSchema(FrameworkElement element, IEnumerable<SchemaMappingInfo> mappings)
        {
            if (mappings != null)
            {
                // Only nodes that have no source yet receive their mapping; existing sources are
                // kept. Null mappings do nothing.
                foreach (var mapping in mappings)
                {
                    if (!mapping.Node.HasSource)
                        mapping.Node.Source = mapping.Mapping;
                }
            }
        }

        #endregion

        #region Placing and preparing controls

        /// <summary>
        /// Puts a control on the form: into the panel at the index (appended when the index is
        /// negative) or, for a component, into the component panel; prepares it for design and
        /// focuses or selects it.
        /// </summary>
        internal void PlaceControlOnForm(FrameworkElement element, Panel parent, bool focus, int index)
        {
            var component = element as IDesignerComponent;
            if (component != null)
            {
                // A negative index appends the component, with focus applied by the panel;
                // otherwise it is inserted at that index.
                if (index < 0)
                    componentPanel.AddComponent(element, focus);
                else
                    componentPanel.InsertComponent(index, element);
                component.InitComponent(CurrentDesignPanel, this);
            }
            else
            {
                if (parent == null)
                    parent = CurrentDesignPanel;
                // An index past the end also appends, and index becomes the real position so the
                // outline gets where the element ended up. Components are not reported to the
                // outline.
                if (index < 0 || index > parent.Children.Count)
                    index = parent.Children.Add(element);
                else
                    parent.Children.Insert(index, element);
                ReportOutlineAdd(parent, element, null, index);
            }

            // A fresh prepared set is used, with registration on, so the placed control and its
            // contained controls become editable.
            PrepareDesignerControlTree(element, ndPagesContainer, true, null);
            (element as IDesignNeedInitControl)?.DesignerDropCreated();

            if (focus)
                _services.SetFocusItem(element, true);
            else
                _services.Select(element, false);
        }

        /// <summary>
        /// Prepares the controls of a page's design panel for editing (design mode, unique names,
        /// components moved into the component panel). With eventsHooked the controls are also
        /// registered with the designer services (adorners, mouse handling) - the current page.
        /// </summary>
        internal void PrepareDesignerControls(Panel designPanel, NDFormPagesContainer form, bool eventsHooked)
        {
            if (designPanel == null)
                return;

            // Shared by all roots so a control reachable from two containers is prepared once.
            var prepared = new HashSet<FrameworkElement>();
            // Copied first because preparing a component removes it from this panel's children.
            foreach (FrameworkElement element in designPanel.Children.OfType<FrameworkElement>().ToArray())
            {
                // Grid layers are skipped.
                if (!(element is GridLayer))
                    PrepareDesignerControlTree(element, form, eventsHooked, prepared);
            }
        }

        /// <summary>
        /// Prepares a control and, for a container, the controls inside it; the set (if given)
        /// keeps a control from being prepared twice.
        /// </summary>
        private void PrepareDesignerControlTree(FrameworkElement element, NDFormPagesContainer form, bool register, ISet<FrameworkElement> prepared)
        {
            if (prepared == null)
                prepared = new HashSet<FrameworkElement>();

            // Add returns false for a control already seen, which skips it.
            if (prepared.Add(element))
                PrepareDesignerControl(element, form, register);

            var container = element as IDesignControlsContainer;
            if (container != null)
            {
                // Only the elements EnumerateElements(false, false) returns are prepared; the
                // method does not call itself for them. The list is copied because preparation can
                // move components out of their container.
                foreach (FrameworkElement child in container.EnumerateElements(false, false).ToArray())
                {
                    if (prepared.Add(child))
                        PrepareDesignerControl(child, form, register);
                }
            }
        }

        private void PrepareDesignerControl(FrameworkElement element, NDFormPagesContainer form, bool register)
        {
            if (element is GridLayer)
                return;

            var custom = element as IDesignCustomControl;
            // Custom controls initialize themselves; other containers are initialized with Canvas
            // as their panel type.
            if (custom != null)
                custom.InitDesign(form);
            else
                (element as IDesignControlsContainer)?.InitDesign(form, typeof(Canvas));

            // Arrow cursor, no focus, design mode and no context menu, so the control does not
            // behave as at run time while being edited.
            element.Cursor = System.Windows.Input.Cursors.Arrow;
            element.Focusable = false;
            DesignerProperties.SetIsInDesignMode(element, true);
            element.ContextMenu = null;

            var codeProvider = element as ICodeProvider;
            if (codeProvider != null && DocumentType != null)
                codeProvider.CodeFramework = DocumentType.CodeFramework;

            // unique names
            if (String.IsNullOrWhiteSpace(element.Name))
                SetControlNameSafe(element, _services.NamesCache.New(element.GetType(), 1));
            else if (_services.NamesCache.Exists(element.Name))
                SetControlNameSafe(element, _services.NamesCache.NewIndexed(element.Name));
            else
                _services.NamesCache.Add(element);

            // components are shown in the component panel, not on the page
            var component = element as IDesignerComponent;
            if (component != null)
            {
                // Only a component sitting in a Panel is moved; it is initialized against the
                // form's current page panel, or the designer's current panel when that lookup
                // gives null.
                var oldParent = element.Parent as Panel;
                if (oldParent != null)
                {
                    oldParent.Children.Remove(element);
                    componentPanel.AddComponent(element, false);
                    component.InitComponent(GetPageDesignPanel(form.FormPage) ?? CurrentDesignPanel, this);
                }
            }

            // Only the registered controls get designer handling from the services.
            if (register)
                _services.Register(element);
        }

        #endregion

        #region Custom commands

        /// <summary>
        /// Localize the form for a culture from the specified resource file.
        /// </summary>
        private void CmdLocalizeForm(string resxFilePath)
        {
            var resDoc = new ResxDocument();
            resDoc.Load(resxFilePath);

            var wnd = Window.GetWindow(this);
            // The wait cursor is reset both on success and before a failure is rethrown.
            wnd.Cursor = System.Windows.Input.Cursors.Wait;

            foreach (FrameworkElement child in ndPagesContainer.EnumerateElements())
            {
                // Only named elements can be localized, because resx keys start with the element
                // name and a dot.
                if (child == null || string.IsNullOrEmpty(child.Name)) continue;
                try
                {
                    foreach (LocalizedProperty lp in resDoc.GetValues(child.Name + "."))
                    {
                        // A key such as "combo1.Items[2]" splits into "combo1" and "Items[2]",
                        // giving index 2 and property "Items". A key without a second part gives
                        // an empty property, which means the content property.
                        var items = lp.Name.Split('.');
                        var prop = items.Length > 1 ? items[1] : "";
                        var value = lp.Value;
                        int index = -1;

                        TryParseItemIndex(prop, out index);
                        prop = prop.Split('[')[0];
                        if (prop == "ToolTip")
                        {
                            // An empty tooltip text removes the tooltip.
                            if (value == string.Empty) value = null;
                            ToolTipService.SetToolTip(child, value);
                        }
                        else if (TryGetProperty(child, prop) is PropertyInfo pi)
                        {
                            if (index >= 0 && typeof(IList).IsAssignableFrom(pi.PropertyType))
                            {
                                // index'th item of a collection property
                                var item = (pi.GetValue(child, null) as IList)?[index] as ContentControl;
                                if (item == null) continue;
                                item.Content = value;
                                var selected = child.GetValue(Selector.SelectedItemProperty);
                                if (selected == null || selected != item) continue;
                                child.SetValue(Selector.SelectedItemProperty, null);
                                child.SetValue(Selector.SelectedItemProperty, item);
                                continue;
                            }
                            else if (pi.PropertyType == typeof(string) || pi.PropertyType == typeof(object))
                            {
                                // an empty localized text is not written into a text box
                                if (!((child is TextBox) && pi.Name == "Text" && string.IsNullOrEmpty(value)))
                                    pi.SetValue(child, value, null);
                                continue;
                            }
                        }

                        var ndtb = child as NDTextBox;
                        if (ndtb != null)
                        {
                            // The validation text of an NDTextBox is updated, and an error already
                            // shown is raised again with the new text.
                            if (ndtb.ValidationRole != null && prop == "ValidationError")
                            {
                                ndtb.ValidationRole.ValidationError = value;
                                if (Calrerix.Forms.Silverlight.Controls.Extensions.IsValidationErrorRaised(ndtb))
                                {
                                    Calrerix.Forms.Silverlight.Controls.Extensions.SetValidation(ndtb, value);
                                    Calrerix.Forms.Silverlight.Controls.Extensions.RaiseValidationError(ndtb);
                                }
                            }
                        }
                        else if (child is NDDataGrid && (prop == "Columns" || prop == "") && items.Length > 2)
                        {
                            var dgc = ((NDDataGrid)child).GetColumnBySortMemberPath(items[2]);
                            if (dgc == null) continue;

                            if (items.Length == 3)
                                dgc.Header = value;
                            else if (items.Length == 4 && dgc is DataGridComboBoxColumn && TryParseItemIndex(items[3], out index))
                            {
                                var list = ((DataGridComboBoxColumn)dgc).ItemsSource as ObjectList;
                                if (string.IsNullOrEmpty(value)) value = null;
                                // Plain string items are replaced, and TextValueItem items get
                                // their Text changed; an empty value becomes null.
                                if (list[index] is string) list[index] = value;
                                else if (list[index] is TextValueItem) ((TextValueItem)list[index]).Text = value;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    wnd.Cursor = null;
                    // The first failing element stops the whole localization.
                    throw new Exception("Failed to apply localization!", ex);
                }
            }
            wnd.Cursor = null;
        }

        private bool TryParseItemIndex(string item, out int index)
        {
            // With the capturing groups, a full match such as "Items[3]" splits into five parts:
            // "", "Items[", "3", "]" and "". A non-matching text gives one part. Null is treated
            // as empty.
            var check = Regex.Split(item ?? "", @"\A(Items\[)(\d+)(\])\z");
            // Digit strings too large for int fail the parse, so the result is false with index
            // -1.
            if (check.Length == 5 && int.TryParse(check[2], out index) && index >= 0) return true;
            index = -1;
            return false;
        }

        private PropertyInfo TryGetProperty(FrameworkElement control, string propName)
        {
            if (string.IsNullOrEmpty(propName))
            {
                // An empty name resolves to the type's content property, which may be inherited;
                // without one, null is returned.
                var cpa = control.GetType().GetCustomAttributes(typeof(ContentPropertyAttribute), true);
                if (cpa.Length != 0) propName = (cpa[0] as ContentPropertyAttribute).Name;
            }
            return string.IsNullOrEmpty(propName) ? null : control.GetType().GetProperty(propName);
        }

        /// <summary>
        /// Migrates this (Silverlight, Canvas based) form to an HTML5 form: a new Div document
        /// beside this one, whose pages hold the same controls in DivPanels, ordered top-down and
        /// left to right.
        /// </summary>
        private void CmdMigrateSLFormToHtml5(ProjectItemBase projectItem)
        {
            // The saved XML of the current form is converted; the open designer itself is not
            // changed.
            var form = PrepareSave(ndPagesContainer, false, true);
            if (form == null)
                return; // non-unique names were reported

            ConvertCanvasPagesToDivPanels(form);

            // the Div document type of the registered project type (its commands are registered)
            var divType = projectItem.ProjectType.DocumentTypes[XamlProjectType.UidDocTypeWpfDiv];
            var fileParts = new FileParts(projectItem.Name);
            // A base name "Order" becomes "Order_HTML5", with the Div document type's extension.
            fileParts.BaseName += "_HTML5";
            fileParts.Extension = divType.FileExtension;

            var newItem = _studioSandbox.NewProjectItem(fileParts.FileName, divType, projectItem.ParentItem);
            // When no project item is created nothing is written; otherwise the file is created,
            // opened and made active.
            if (newItem != null)
            {
                _studioSandbox.CreateFile(newItem.FullPath, form.OuterXml);
                if (newItem.Editor != null)
                    newItem.Editor.Open();
                _studioSandbox.SetDocumentActive(newItem);
            }
        }

        /// <summary>
        /// Replaces the Canvas of each saved page with a DivPanel: the controls keep their order
        /// by position (top, then left) and lose their Canvas coordinates.
        /// </summary>
        private static void ConvertCanvasPagesToDivPanels(XmlDocument form)
        {
            const string wpfNs = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
            string ctrlNs = null;
            // Pages are matched by local name in any namespace, and copied first because their
            // children are replaced inside the loop.
            foreach (XmlElement page in form.GetElementsByTagName("*").OfType<XmlElement>().Where(e => e.LocalName == "NDFormPage").ToArray())
            {
                ctrlNs = page.NamespaceURI;
                // Only direct Canvas children in the WPF presentation namespace are converted.
                foreach (XmlElement canvas in page.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == "Canvas" && e.NamespaceURI == wpfNs).ToArray())
                {
                    // The DivPanel takes the page's prefix and namespace and copies of all the
                    // Canvas attributes.
                    var div = form.CreateElement(page.Prefix, "DivPanel", ctrlNs);
                    foreach (XmlAttribute attr in canvas.Attributes.OfType<XmlAttribute>().ToArray())
                        div.Attributes.Append((XmlAttribute)attr.Clone());

                    var children = canvas.ChildNodes.OfType<XmlNode>().ToArray();
                    // OrderBy is stable, so ties keep document order. Nodes without a usable
                    // coordinate count as 0: A (Top 10, Left 50), B (Top 10, Left 5) and C (no
                    // Top) end up as C, B, A.
                    foreach (var child in children
                        .OrderBy(n => GetCanvasCoordinate(n, "Canvas.Top"))
                        .ThenBy(n => GetCanvasCoordinate(n, "Canvas.Left")))
                    {
                        var el = child as XmlElement;
                        if (el != null)
                        {
                            el.RemoveAttribute("Canvas.Top");
                            el.RemoveAttribute("Canvas.Left");
                        }
                        // AppendChild moves each node out of the canvas, so the canvas is empty
                        // when it is replaced.
                        div.AppendChild(child);
                    }
                    page.ReplaceChild(div, canvas);
                }
            }
        }

        private static double GetCanvasCoordinate(XmlNode node, string attrName)
        {
            double value;
            var el = node as XmlElement;
            // Parses with the invariant culture; comments, text nodes and missing or unreadable
            // attributes give 0.
            return el != null && double.TryParse(el.GetAttribute(attrName), System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out value) ? value : 0d;
        }

        #endregion
    }
}
