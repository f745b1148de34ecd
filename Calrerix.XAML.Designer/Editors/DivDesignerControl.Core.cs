/*
 * Turns elements dropped on a multi-page form designer into design-time items, and runs the pages
 * of ndPagesContainer: switching, adding, deleting, status-bar info, properties display, metadata,
 * references, per-type default styles and schema-map loading. ndPagesContainer.FormPage is treated
 * as the current page. _services holds the names cache, the registration of editable elements and
 * the selection. _defaultStyles maps a control type, or NDFormPage for the page itself, to a
 * stored Style. Page switches go through SetCurrentPage, which unregisters the old page's elements
 * before registering the new page's. Dialogs, status fields and the property grid are all reached
 * through _studioSandbox.
 */
using Calrerix.Controls.Design;
using Calrerix.Forms.Silverlight.Controls;
using Calrerix.Studio.Core;
using Calrerix.Studio.Core.Debugging;
using Calrerix.Studio.Core.Designers;
using Calrerix.Studio.Core.Exceptions;
using Calrerix.Studio.Core.Project;
using Calrerix.Studio.Core.Toolbox;
using Calrerix.Studio.Core.UndoRedo;
using Calrerix.Studio.Core.XmlSchema;
using Calrerix.XAML.Designer.Controls;
using Calrerix.XAML.Designer.Properties;
using Calrerix.XAML.Designer.Windows;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Xml;
using static Calrerix.Forms.Silverlight.Controls.NDFormPagesContainer;

namespace Calrerix.XAML.Designer.Editors
{
  using Studio = Calrerix.Studio.Core;

  public partial class DivDesignerControl : IOutlineSource, IFormDesigner
  {
    public event EventHandler CaptionChanged;
    public event EventHandler CaptionTooltipChanged;
    public event EventHandler IsModifiedChanged;
    public event EventHandler IsGridShownChanged;

    #region Internal Methods

    /// <summary>
    /// Marks the element for design mode: minimum size, arrow cursor, not focusable, design-mode
    /// flag and the document's code framework. It then gives the element a name that is unique in
    /// the names cache. Designer components are moved to the component panel and stop there. Other
    /// elements are registered with _services only when asked for and when they sit on the visible
    /// page, and they get empty Html5 class and attribute values if those are missing.
    /// </summary>
    internal void PrepareDesignerControl(FrameworkElement element, bool forCurrentPage, bool renameCopy = false)
    {
      // Grid layers are left untouched: no naming, no registration and no design-mode settings.
      if (element is GridLayer) return;

      InitDesignControl(element);

      // Only a NaN minimum is replaced; an explicit minimum, including 0, is kept.
      if (Double.IsNaN(element.MinWidth))
        element.MinWidth = 1;

      if (Double.IsNaN(element.MinHeight))
        element.MinHeight = 1;

      element.Cursor = System.Windows.Input.Cursors.Arrow;
      element.Focusable = false;
      DesignerProperties.SetIsInDesignMode(element, true);

      // Rename generated controls
      //
      var component = element as IDesignerComponent;
      var codeProvider = element as ICodeProvider;
      if (codeProvider != null)
      {
        codeProvider.CodeFramework = _itemLink.DocumentType.CodeFramework;
      }

      // Three naming cases. A blank name gets a fresh name generated from the element type. A name
      // that is being copied, or is already in the cache, gets a new indexed variant. Any other
      // name is added to the cache as it is.
      if (String.IsNullOrWhiteSpace(element.Name))
      {
        var oldName = element.Name;
        SetControlNameSafe(element, _services.NamesCache.New(element.GetType(), 1));
        DebugWindow.WriteLine("######### Safe Rename '" + oldName + "' to '" + element.Name + "'...");
      }
      else if (renameCopy || _services.NamesCache.Exists(element.Name))
      {
        var oldName = element.Name;
        SetControlNameSafe(element, _services.NamesCache.NewIndexed(element.Name));
        DebugWindow.WriteLine("######### Safe Rename '" + oldName + "' to '" + element.Name + "'...");
      }
      else
      {
        _services.NamesCache.Add(element);
        DebugWindow.WriteLine("######### /*Safe Rename*/ Added '" + element.Name + "'...");
      }

      if (component != null)
      {
        // A WPF element can have only one parent panel, so the component is detached before the
        // component panel adds it.
        var oldParent = VisualTreeWalker.FindParent<Panel>(element);
        if (oldParent != null)
        {
          oldParent.Children.Remove(element);
        }
        // Deferred at Background priority, so the component is added and initialised after the
        // current dispatcher work. The early return keeps components out of page registration and
        // the Html5 defaults.
        Dispatcher.BeginInvoke((Action)delegate
        {
          componentPanel.AddComponent(element, true);
          component.InitComponent(CurrentDesignPanel, this);
        }, System.Windows.Threading.DispatcherPriority.Background);
        return;
      }

      // Elements on hidden pages are not registered here; SetCurrentPage registers a whole page
      // through RegisterPage when it becomes visible.
      if (forCurrentPage)
      {
        var parntPage = VisualTreeWalker.FindParent<NDFormPage>(element);
        if (parntPage == ndPagesContainer.FormPage)
        {
          _services.Register(element);
        }
      }

      // Gives every prepared element a non-null class and attribute value, even an empty one, for
      // the Html5 property editors.
      if (string.IsNullOrEmpty(Html5.GetClass(element)))
      {
        Html5.SetClass(element, "");
      }

      if (Html5.GetAttributes(element) == null)
      {
        Html5.SetAttributes(element, "");
      }
      element.ContextMenu = null;
    }

    protected bool IsCurrentPage(NDFormPage page)
    {
      return page == ndPagesContainer.FormPage;
    }

    /// <summary>
    /// CustomOrAuto opens a dialog seeded with the current format and returns null unless the
    /// dialog result is exactly true, so both cancel and a null result give null. Every other code
    /// is looked up directly.
    /// </summary>
    PageFormat SelectPageFormat(PageFormatCode pageFormatName)
    {
      if (pageFormatName == PageFormatCode.CustomOrAuto)
      {
        var win = new CustomPageSizeWindow { PageFormat = CurrentPageFormat };
        var result = _studioSandbox.ShowWindow(win);
        if (result == true)
        {
          return win.PageFormat;
        }
        else
        {
          return null;
        }
      }
      else
      {
        return PageFormat.Get(pageFormatName);
      }
    }

    /// <summary>
    /// Does nothing if the page is already current. Unregistering comes first, so selection and
    /// registration never cover elements of two pages. The new page is prepared and registered only
    /// after it is made visible, and the property grid, page combo, status bar and adorners are
    /// refreshed last.
    /// </summary>
    protected virtual void SetCurrentPage(NDFormPage page)
    {
      if (!IsCurrentPage(page))
      {
        _services.UnregisterAll();
        ndPagesContainer.FormPage.Visibility = Visibility.Collapsed;
        page.Visibility = Visibility.Visible;
        PreparePageForEdit(page, false);
        _services.RegisterPage(page);
        ShowCurrentPageProperties();
        if (_comboSelPage != null)
        {
          UpdateComboSelectedPage(_comboSelPage, _comboSelPage.IsEnabled);
        }
        ShowCurrentPageInfo();
        var pgAdornerLayer = this.CurrentPageAdornerLayer;
        if (pgAdornerLayer != null)
        {
          pgAdornerLayer.Update();
        }
      }
    }

    /// <summary>
    /// An index of -1 means append at Children.Count. Width, height and background come from the
    /// stored NDFormPage default style, each falling back to the page proxy when its setter is
    /// absent. With no stored style they are copied from the current design panel. The name is
    /// one-based: index 2 gives "ndPage3". The page is handed, with its index, to the undo
    /// registration rather than inserted here.
    /// </summary>
    NDFormPage DesignPageAdd(int index = -1)
    {
      if (index == -1)
      {
        index = ndPagesContainer.Children.Count;
      }
      var newPage = new NDFormPage();
      var newPgDiv = new DivPanel();
      var newAdornDecor = _services.CreateAdornerDecorator(newPgDiv, index);
      newPage.Children.Add(newAdornDecor);

      // new page params
      Style defaultPageStyle;
      if (_defaultStyles.TryGetValue(typeof(NDFormPage), out defaultPageStyle))
      {
        var settW = defaultPageStyle.Setters.OfType<Setter>().FirstOrDefault(s => s.Property == FrameworkElement.WidthProperty);
        newPage.SetValue(FrameworkElement.WidthProperty, settW != null ? settW.Value : _pagePropsProxy.Width);
        var settH = defaultPageStyle.Setters.OfType<Setter>().FirstOrDefault(s => s.Property == FrameworkElement.HeightProperty);
        newPage.SetValue(FrameworkElement.HeightProperty, settH != null ? settH.Value : _pagePropsProxy.Height);
        var settBg = defaultPageStyle.Setters.OfType<Setter>().FirstOrDefault(s => s.Property == Control.BackgroundProperty);
        newPgDiv.SetValue(Control.BackgroundProperty, settBg != null ? settBg.Value : _pagePropsProxy.Background);
      }
      else
      {
        var cur = this.CurrentDesignPanel;
        newPage.Width = cur.Width;
        newPage.Height = cur.Height;
        newPgDiv.Background = cur.Background;
      }

      newPgDiv.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
      newPgDiv.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
      newPage.Name = String.Format("ndPage{0}", index + 1);

      RegisterUndoNewPage(newPage, index);
      UpdateComboSelectedPage(_comboSelPage, _comboSelPage.IsEnabled);
      return newPage;
    }

    /// <summary>
    /// Cancelling the confirmation leaves the pages unchanged; any other answer goes through undo
    /// registration.
    /// </summary>
    void DesignPageDelete()
    {
      if (MessageBox.Show(Properties.Resources.DelPgConfirm, Properties.Resources.DelPgConfirmCap, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.Cancel)
      {
        return;
      }
      RegisterUndoDeletePage(-1);
    }

    /// <summary>
    /// On the first page (index 0) nothing happens.
    /// </summary>
    void DesignPagePrevious()
    {
      var page = ndPagesContainer.FormPage;
      int pageIndex = ndPagesContainer.Children.IndexOf(page);
      if (pageIndex > 0)
      {
        page = (NDFormPage)ndPagesContainer.Children[pageIndex - 1];
        SetCurrentPage(page);
      }
    }

    /// <summary>
    /// The page after the current one is shown only if it exists: with 3 pages and the current
    /// index at 2, nothing happens.
    /// </summary>
    void DesignPageNext()
    {
      var page = ndPagesContainer.FormPage;
      int pageIndex = ndPagesContainer.Children.IndexOf(page);
      if (pageIndex + 1 < ndPagesContainer.Children.Count)
      {
        page = (NDFormPage)ndPagesContainer.Children[pageIndex + 1];
        SetCurrentPage(page);
      }
    }

    /// <summary>
    /// Out-of-range indexes and the current index are ignored silently, unlike VerifyPageIndex,
    /// which throws.
    /// </summary>
    void DesignPageShow(int pageIndex)
    {
      var page = ndPagesContainer.FormPage;
      int currentIndex = ndPagesContainer.Children.IndexOf(page);
      if (pageIndex != currentIndex && pageIndex >= 0 && pageIndex < ndPagesContainer.Children.Count)
      {
        page = (NDFormPage)ndPagesContainer.Children[pageIndex];
        SetCurrentPage(page);
      }
    }

    /// <summary>
    /// When the current page is deleted, the replacement is chosen before removal, because indexes
    /// shift afterwards. The page after it is preferred, else the one before it: deleting index 2
    /// of 3 pages selects index 1. Pages are renamed after every removal, so their names stay in
    /// sequence.
    /// </summary>
    void DeletePage(NDFormPage pageToDelete)
    {
      if (IsCurrentPage(pageToDelete))
      {
        NDFormPage newPage = null;
        int deleteIndex = ndPagesContainer.Children.IndexOf(pageToDelete);
        if (ndPagesContainer.Children.Count > deleteIndex + 1)
        {
          newPage = (NDFormPage)ndPagesContainer.Children[deleteIndex + 1];
        }
        else
        {
          newPage = (NDFormPage)ndPagesContainer.Children[deleteIndex - 1];
        }

        ndPagesContainer.Children.Remove(pageToDelete);
        ReportOutlineRemove(null, deleteIndex);
        _services.RenamePages(ndPagesContainer, _outlineListener);
        SetCurrentPage(newPage);
      }
      else
      {
        ndPagesContainer.Children.Remove(pageToDelete);
        _services.RenamePages(ndPagesContainer, _outlineListener);
        ShowCurrentPageProperties();
        if (_comboSelPage != null)
        {
          UpdateComboSelectedPage(_comboSelPage, _comboSelPage.IsEnabled);
        }
      }
    }

    /// <summary>
    /// If no page is current, the first child is used. The page number is one-based: index 0 of 4
    /// pages shows as 1 of 4. The version reads "Draft" when the item link or its version is null.
    /// </summary>
    protected virtual void ShowCurrentPageInfo()
    {
      if (_studioSandbox != null)
      {
        var page = ndPagesContainer.FormPage ?? ndPagesContainer.Children[0] as NDFormPage;
        var format = PageFormat.FromSize(page.Width, page.Height);
        string pg_size = String.Format(Properties.Resources.PageSize, format.Code, StrHelper.DoubleToString(page.Width, page.RenderSize.Width), StrHelper.DoubleToString(page.Height, page.RenderSize.Height));
        int curp_no = ndPagesContainer.Children.IndexOf(page) + 1;
        int tpag_no = ndPagesContainer.Children.Count;
        string pg_no = String.Format(Properties.Resources.Page, curp_no, tpag_no);

        string dver = String.Format(Properties.Resources.Version, _itemLink?.Version?.ToString() ?? "Draft");
        _studioSandbox.SetStatusInfo(Studio.EStatusItem.First, dver, null, Properties.Resources.StatusVersionTT, false);
        _studioSandbox.SetStatusInfo(Studio.EStatusItem.Second, pg_size, Studio.ImageCache.Get(StatusIconKey_PgSize), Properties.Resources.StatusPageSizeTT, false);
        _studioSandbox.SetStatusInfo(Studio.EStatusItem.Third, pg_no, null, Properties.Resources.StatusPageNoTT, false);
      }
    }

    /// <summary>
    /// The reference list is replaced, and the document marked modified, only when the dialog
    /// returns true.
    /// </summary>
    void EditReferences()
    {
      var win = new ReferencesWindow(DocumentType.CodeFramework);
      win.References = _referencedAssemblies;
      var result = _studioSandbox.ShowWindow(win);
      if (result == true)
      {
        _referencedAssemblies = win.References;
        IsModified = true;
      }
    }

    /// <summary>
    /// Throws for any index outside 0..Count-1. A child that is not an NDFormPage yields null
    /// rather than an exception.
    /// </summary>
    NDFormPage VerifyPageIndex(int pageIndex)
    {
      if (pageIndex < 0 || pageIndex >= ndPagesContainer.Children.Count)
      {
        throw new ArgumentOutOfRangeException("pageIndex");
      }
      return ndPagesContainer.Children[pageIndex] as NDFormPage;
    }

    /// <summary>
    /// On OK the metadata is rebuilt from scratch. Rows with a blank name are dropped and null
    /// values are stored as "". Returns true only when the dialog was accepted.
    /// </summary>
    protected virtual bool EditMetadata()
    {
      var win = new FormMetadataEditorWindow();
      var items = _metadata.GetAll().Select(md => new MetadataItem { Name = md.Key, Value = md.Value }).ToList();
      win.FormMetadata = items;
      var result = _studioSandbox.ShowWindow(win);
      if (result == true)
      {
        _metadata.ClearAll();
        foreach (var mdi in win.FormMetadata)
        {
          if (!string.IsNullOrWhiteSpace(mdi.Name))
          {
            _metadata.SetValue(mdi.Name, mdi.Value ?? "");
          }
        }
        this.IsModified = true;
        return true;
      }
      return false;
    }

    protected void CopyMetadata()
    {
      // Stores the metadata as XML text under a custom clipboard format name; PasteMetadata reads
      // the same name back.
      Clipboard.SetData("CALRERIX.XAML_Designer.MetadataList", _metadata.GetXml().OuterXml);
    }

    /// <summary>
    /// Does nothing when the clipboard lacks the format. A failed load is rethrown with the
    /// original as its inner exception, and the modified flag is set only after a successful load.
    /// </summary>
    protected virtual void PasteMetadata()
    {
      if (Clipboard.ContainsData("CALRERIX.XAML_Designer.MetadataList"))
      {
        var txt = Clipboard.GetData("CALRERIX.XAML_Designer.MetadataList") as string;
        try
        {
          _metadata.LoadXml(txt);
          this.IsModified = true;
        }
        catch (Exception ex)
        {
          throw new Exception("Failed to paste metadata!", ex);
        }
      }
    }

    /// <summary>
    /// The key is the focused element's type, or NDFormPage when nothing is focused. If a style is
    /// already stored, the user is asked first, and answering No keeps it. A style with no setters
    /// is stored neither way. It removes the stored one only when it was confirmed as an overwrite,
    /// so it acts as a reset.
    /// </summary>
    void StoreDefaultStyle()
    {
      Style st;
      bool overwrite = false;
      var element = _services.FocusedItem;
      var sType = element != null ? element.GetType() : typeof(NDFormPage);
      if (_defaultStyles.TryGetValue(sType, out st))
      {
        // Overwrite
        overwrite = true;
        string txt = String.Format(element == null ? Properties.Resources.MsgOverwritePageStyle : Properties.Resources.MsgOverwriteStyle, sType.Name);
        if (_studioSandbox.ShowQuestion(txt, "Store default style", false) == System.Windows.MessageBoxResult.No)
        {
          return;
        }
      }

      if (element != null)
      {
        st = GatherPropertiesAsStyle(element);
      }
      else
      {
        st = _pagePropsProxy.GetStyle();
      }

      if (st.Setters.Count > 0)
      {
        _defaultStyles[sType] = st;
        this.IsModified = true;
      }
      else
      {
        if (overwrite)
        {
          _defaultStyles.Remove(sType);
          this.IsModified = true;
        }
      }
    }

    /// <summary>
    /// Setters are applied as local values, one by one, not by assigning the Style. They therefore
    /// take precedence over style values and stay on the element.
    /// </summary>
    void ApplyDefaultControlStyle(FrameworkElement element)
    {
      Style st;
      if (_defaultStyles.TryGetValue(element.GetType(), out st))
      {
        foreach (Setter sett in st.Setters)
        {
          element.SetValue(sett.Property, sett.Value);
        }
      }
    }

    /// <summary>
    /// Returns null for a null control. It builds a style for the control's type from each property
    /// that the studio lists as editable for that type, is not a non-reset property and can be
    /// reset. The value must also differ from the toolbox default text, or have no default. A
    /// setter is added only when a dependency property of the same name exists.
    /// </summary>
    Style GatherPropertiesAsStyle(DependencyObject control)
    {
      Style style = null;
      if (control != null)
      {
        var type = control.GetType();
        style = new Style(type);
        var propCol = TypeDescriptor.GetProperties(control).OfType<PropertyDescriptor>();
        var tbi = _studioSandbox.GetToolboxItem(type);
        var editProps = _studioSandbox.GetControlEditableProperties(null, type);
        foreach (var prop in propCol.Where(pd => editProps.Where(ep => ep.Name == pd.Name).FirstOrDefault() != null))
        {
          if (!DefaultStyle.IsNonResetProperty(prop.Name))
          {
            var defProp = tbi.DefaultProperties.Where(dp => dp.Name == prop.Name).FirstOrDefault();
            if (prop.CanResetValue(control))
            {
              var val = prop.GetValue(control);
              if (defProp == null || !Object.Equals(defProp.ValueText, val))
              {
                var dp = Studio.TypeHelper.GetDependencyPropertyByName(type, prop.Name);
                if (dp != null)
                {
                  style.Setters.Add(new Setter(dp, val));
                }
              }
            }
          }
        }
      }
      return style;
    }

    /// <summary>
    /// The undo text depends on the selection count: 0 names the page, 1 names the element, more
    /// gives the count. The old and new style arrays line up with the targets by position; with no
    /// selection each holds the single page entry. A null old style means no default was stored for
    /// that type. One handler serves both undo and redo, fed the old or the new data.
    /// </summary>
    void RegisterUndoApplyDefaultStyle()
    {
      var targets = _services.SelectedItems.ToArray();
      List<Style> ostyles = new List<Style>();
      List<Style> nstyles = new List<Style>();
      Style oldStyle = null;
      string edp = null;
      var page = ndPagesContainer.FormPage;
      switch (targets.Length)
      {
        case 0:
          edp = String.Format(Properties.Resources.UndoApplyStylePage, StrHelper.GetEndIndex(page.Name));
          break;
        case 1:
          edp = String.Format(Properties.Resources.UndoApplyStyle, targets[0].Name);
          break;
        default:
          edp = String.Format(Properties.Resources.UndoApplyStyles, targets.Length);
          break;
      }
      if (targets.Length == 0)
      {
        nstyles.Add(_pagePropsProxy.GetStyle());
        ostyles.Add(_defaultStyles.TryGetValue(typeof(NDFormPage), out oldStyle) ? oldStyle : null);
      }
      else
      {
        foreach (var se in targets)
        {
          nstyles.Add(GatherPropertiesAsStyle(se));
          var tpe = se.GetType();
          ostyles.Add(_defaultStyles.TryGetValue(tpe, out oldStyle) ? oldStyle : null);
        }
      }
      RegisterUndo(edp,
        OnDoUndoRedoApplyDefaultStyle,
        new UndoRedoData(targets, ostyles.ToArray(), page, _services.FocusedItem),
        OnDoUndoRedoApplyDefaultStyle,
        new UndoRedoData(targets, nstyles.ToArray(), page, _services.FocusedItem)
        );
    }

    /// <summary>
    /// A ComponentItem wrapper is unwrapped to its element. The multi-property grid is used for
    /// more than one selected item, but the status line always describes the focused element.
    /// </summary>
    internal void ShowProperties(FrameworkElement focusElement)
    {
      var ci = focusElement as ComponentItem;
      if (ci != null)
      {
        focusElement = ci.Element;
      }
      var selItems = _services.SelectedItems.ToArray();
      if (selItems.Length > 1)
      {
        _studioSandbox.ShowMultiProperties(selItems, this);
      }
      else
      {
        _studioSandbox.ShowProperties(focusElement, this);
      }
      ShowElementInfo(focusElement);
    }

    /// <summary>
    /// The grid is reset before the page proxy is pointed at the current design panel and shown.
    /// Passing null clears the element size field.
    /// </summary>
    internal void ShowCurrentPageProperties()
    {
      if (_studioSandbox != null)
      {
        _studioSandbox.ResetProperties();
        _pagePropsProxy.SetCurrentPage(CurrentDesignPanel);
        _studioSandbox.ShowProperties(_pagePropsProxy, this);
        ShowElementInfo(null);
      }
    }

    /// <summary>
    /// Components show "-". A NaN width or height shows as Auto with the rendered size, for example
    /// "Auto (120)".
    /// </summary>
    void ShowElementInfo(FrameworkElement focusElement)
    {
      _studioSandbox.ClearStatus(EStatusItem.Fourth);
      if (focusElement != null)
      {
        string txt;
        if (focusElement is IDesignerComponent)
        {
          txt = "-";
        }
        else
        {
          var size = DivDesignerServices.GetElementSize(focusElement);
          var rSize = focusElement.RenderSize;

          txt = String.Format(Properties.Resources.Size,
            double.IsNaN(size.Width) ? String.Format("Auto ({0})", rSize.Width) : size.Width.ToString(),
            double.IsNaN(size.Height) ? String.Format("Auto ({0})", rSize.Height) : size.Height.ToString());
        }
        _studioSandbox.SetStatusInfo(EStatusItem.Fifth, txt, ImageCache.Get(StatusIconKey_Size), Properties.Resources.StatusSizeTT, false);
      }
      else
      {
        _studioSandbox.ClearStatus(EStatusItem.Fifth);
      }
    }

    /// <summary>
    /// The change handlers are detached so loading does not fire them. ndPagesContainer is swapped
    /// for formContainer only while QueryAllControls and Load run, so the controls of the given
    /// container are matched, then it is restored. Load errors are shown as a warning and do not
    /// stop the load. The target system is set before the handlers return, and mapping info is then
    /// refreshed for all elements.
    /// </summary>
    protected void LoadSchemaMap(XmlDocument xmap, TargetSystem targetSystem, NDFormPagesContainer formContainer)
    {
      _xmlSchema.Changed -= xmlSchema_ControlMapChanged;
      _xmlSchema.PropertyChanged -= xmlSchema_PropertyChanged;
      var savedContainer = ndPagesContainer;
      ndPagesContainer = formContainer;
      var loadErrors = _xmlSchema.Load(xmap, QueryAllControls(null));
      ndPagesContainer = savedContainer;
      if (loadErrors != null)
      {
        _studioSandbox.ShowWarning(new MultiException(loadErrors));
      }
      _xmlSchema.TargetSystem = targetSystem;
      _xmlSchema.Changed += xmlSchema_ControlMapChanged;
      _xmlSchema.PropertyChanged += xmlSchema_PropertyChanged;
      _services.SetMappingInfoAll();
    }

    /// <summary>
    /// Only nodes without a source receive the mapping; existing sources are never overwritten.
    /// </summary>
    void RemapElementSchema(FrameworkElement frameworkElement, IEnumerable<SchemaMappingInfo> mappings)
    {
      if (mappings != null)
      {
        foreach (var mapping in mappings)
        {
          if (!mapping.Node.HasSource)
          {
            mapping.Node.Source = mapping.Mapping;
          }
        }
      }
    }

    #endregion Internal Methods
  }
}
