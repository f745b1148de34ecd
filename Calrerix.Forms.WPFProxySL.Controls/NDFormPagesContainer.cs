/*
 * Holds the pages of a designed form and passes nearly every designer request on to the owner
 * editor set through SetOwnerEditor. It keeps the form's metadata XML both as a raw string in
 * Resources and as a parsed document. It tracks images through a ResourcesImageCache and adds
 * frozen bitmaps to Resources under keys the cache creates. BeginReinitialization and
 * EndReinitialization bracket periods in which removed images keep their resource entries. Clone
 * builds a copy with the same page frames but empty design layers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using Calrerix.Controls.Design;
using Calrerix.Studio.Core;
using System.Xml.Linq;
using Calrerix.Studio.Core.XAML;

namespace Calrerix.Forms.Silverlight.Controls
{
    public class NDFormPagesContainer : StackPanel, IDesignFormContainer, ICloneable
    {
        private const string XMLMETADATA_RESKEY = "XmlMetaDataResKey";
        private const string DEFAULT_ROOTNAME = "Metadata";
        private const string ELEMENT_NAME = "add";
        private const string KEYATTR_NAME = "key";
        private const string VALATTR_NAME = "value";

        private static object QUERY_HIDDEN_TAG = "^QueryHidden$";

        /// <summary>
        /// A paper size in layout units; standard sizes come from PageFormats, and any other size
        /// becomes a new CustomOrAuto instance.
        /// </summary>
        public class PageFormat
        {
            public PageFormatCode Code;
            public double Width;
            public double Height;
            public string Name { get; private set; }
            public PageFormat(string name)
            {
                Name = name;
            }

            public static PageFormat A4
            {
                // Depends on the order of PageFormats: index 1 is the A4 portrait entry, so
                // reordering the array changes what this returns.
                get { return NDFormPagesContainer.PageFormats[1]; }
            }
            /// <summary>
            /// Returns the first table entry with that code, or null when none matches;
            /// CustomOrAuto gives the shared entry whose sizes are NaN.
            /// </summary>
            public static PageFormat Get(PageFormatCode formatName)
            {
                foreach (PageFormat fmt in NDFormPagesContainer.PageFormats)
                    if (fmt.Code == formatName)
                        return fmt;
                return null;
            }
            public static PageFormat FromSize(double width, double height)
            {
                // Sizes must match exactly. FromSize(794, 1122) returns the A4 portrait entry,
                // while FromSize(800, 600) returns a new instance named Custom (800x600) with code
                // CustomOrAuto. NaN never equals NaN, so the Custom or Auto entry is never matched
                // here, and NaN sizes also produce a new custom instance.
                foreach (PageFormat fmt in NDFormPagesContainer.PageFormats)
                    if (fmt.Width == width && fmt.Height == height)
                        return fmt;
                return new PageFormat(string.Format("Custom ({0}x{1})", width, height))
                {
                    Code = PageFormatCode.CustomOrAuto,
                    Width = width,
                    Height = height
                };
            }
        }
        public enum PageFormatCode : int
        {
            A2P = 1,
            A3P = 2,
            A4P = 3,
            A5P = 4,
            
            A2L = 11,
            A3L = 12,
            A4L = 13,
            A5L = 14,
            
            CustomOrAuto = 5
        }

        /// <summary>
        /// Each landscape entry swaps its portrait entry's sides, and each step up from A5 doubles
        /// the shorter side, which becomes the longer one (561x794 to 794x1122).
        /// </summary>
        public static PageFormat[] PageFormats = new PageFormat[]
        {
            new PageFormat("A5 portrait"){ Code = PageFormatCode.A5P, Width = 561, Height = 794},
            new PageFormat("A4 portrait"){ Code = PageFormatCode.A4P, Width = 794, Height = 1122},
            new PageFormat("A3 portrait"){ Code = PageFormatCode.A3P, Width = 1122, Height = 1588},
            new PageFormat("A2 portrait"){ Code = PageFormatCode.A2P, Width = 1588, Height = 2244},
            new PageFormat("A5 landscape"){ Code = PageFormatCode.A5L, Width = 794, Height = 561},
            new PageFormat("A4 landscape"){ Code = PageFormatCode.A4L, Width = 1122, Height = 794},
            new PageFormat("A3 landscape"){ Code = PageFormatCode.A3L, Width = 1588, Height = 1122},
            new PageFormat("A2 landscape"){ Code = PageFormatCode.A2L, Width = 2244, Height = 1588},
            new PageFormat("Custom or Auto"){ Code = PageFormatCode.CustomOrAuto, Width = double.NaN, Height = double.NaN}
        };

        /// <summary>
        /// Registered under the name FormPage, to match the CLR property, not the field's name.
        /// </summary>
        public static DependencyProperty CurrentPageProperty = DependencyProperty.Register("FormPage", typeof(NDFormPage), typeof(NDFormPagesContainer), new PropertyMetadata(OnValuablePropertyChanged));

        private XDocument _metadata;
        private IDesignFormContainer _ownerEditor;
        private ResourcesImageCache _imagesCache = new ResourcesImageCache("Image");
        /// <summary>
        /// Nesting depth of BeginReinitialization calls; while it is above zero,
        /// RemoveImageResource keeps resource entries.
        /// </summary>
        private int _reinitializationInProgress;

        public NDFormPagesContainer()
        {
            if (this.Parent != null && this.Parent is DataGridCell)
                this.Background = (this.Parent as DataGridCell).Background;
        }
        public NDFormPage FormPage
        {
            get { return (NDFormPage)GetValue(NDFormPagesContainer.CurrentPageProperty); }
            set { SetValue(NDFormPagesContainer.CurrentPageProperty, value); }
        }
        private static void OnValuablePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NDFormPage formPage = (NDFormPage)e.NewValue;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (this.Parent != null && this.Parent is DataGridCell)
                this.Background = (this.Parent as DataGridCell).Background;
        }

        public virtual IEnumerable<FrameworkElement> EnumerateElements()
        {
            List<FrameworkElement> elements = new List<FrameworkElement>();
            foreach (NDFormPage page in this.Children.OfType<NDFormPage>())
            {
                Panel layer;
                // A page's first child is either the design layer itself or an AdornerDecorator
                // that wraps it; pages whose layer is not a Panel add nothing, and results are
                // gathered in page order.
                AdornerDecorator decor = page.Children[0] as AdornerDecorator;
                if (decor != null)
                    layer = decor.Child as Panel;
                else
                    layer = page.Children[0] as Panel;
                if (layer != null)
                    elements.AddRange(layer.EnumerateElements(false, false, QUERY_HIDDEN_TAG));
            }
            return elements;
        }
        public string GetMetadata()
        {
            if (Resources.Contains(XMLMETADATA_RESKEY))
                return Resources[XMLMETADATA_RESKEY] as string;
            return null;
        }
        public void SetMetadata(string xmlMetadata)
        {
            // The raw string goes to Resources and the parsed form to _metadata, and null clears
            // both. The resource is written before parsing, so malformed XML makes XDocument.Parse
            // throw after Resources already holds the new string, while _metadata keeps its
            // previous document.
            if(xmlMetadata == null)
            {
                Resources.Remove(XMLMETADATA_RESKEY);
                _metadata = null;
                return;
            }
            Resources[XMLMETADATA_RESKEY] = xmlMetadata;
            _metadata = XDocument.Parse(xmlMetadata);
        }

        // -- IDesignFormContainer:
        public void SetOwnerEditor(IDesignFormContainer owner)
        {
            // Call this before the delegating members below. Most of them use the owner directly;
            // only PageCount, ReportOutlineAdd and ReportOutlineRemove accept a missing owner, and
            // PageCount then reports 0.
            _ownerEditor = owner;
        }
        public string CurrentFormViewName
        {
            get { return _ownerEditor.CurrentFormViewName; }
        }
        public string[] GetFormViewNames()
        {
            return _ownerEditor.GetFormViewNames();
        }
        public int PageCount
        {
            get
            {
                if (_ownerEditor == null)
                    return 0;
                return _ownerEditor.PageCount;
            }
        }
        public void AddElement(int pageIndex, FrameworkElement control)
        {
            _ownerEditor.AddElement(pageIndex, control);
        }
        public IDesignFormPage AddPage()
        {
            return _ownerEditor.AddPage();
        }
        public FrameworkElement CloneControl(FrameworkElement control)
        {
            // Handled locally, without the owner: the control is copied through XAML
            // serialization.
            return XamlSerializer.Clone(control) as FrameworkElement;
        }
        public IDesignFormPage DeletePage(int index)
        {
            return _ownerEditor.DeletePage(index);
        }
        public string GetMetadataValue(string key)
        {
            return _ownerEditor.GetMetadataValue(key);
        }
        public IDesignFormPage InsertPage(int index)
        {
            return _ownerEditor.InsertPage(index);
        }
        public int CurrentPageIndex
        {
            get { return _ownerEditor.CurrentPageIndex; }
        }
        public Size GetPageSize(int pageIndex)
        {
            return _ownerEditor.GetPageSize(pageIndex);
        }
        public void MoveAndResizeControl(FrameworkElement control, Point? ptNew, Size? szNew)
        {
            _ownerEditor.MoveAndResizeControl(control, ptNew, szNew);
        }
        public void RegisterUndoAction(IDesignCustomControl sender, string actionName, object actionKey, object[] undoData, object[] redoData)
        {
            _ownerEditor.RegisterUndoAction(sender, actionName, actionKey, undoData, redoData);
        }
        public void RemoveElement(FrameworkElement control)
        {
            _ownerEditor.RemoveElement(control);
        }
        public void Redo(object actionKey, object[] redoData)
        {
            // The container does not replay actions itself; Redo and Undo both throw
            // NotSupportedException.
            throw new NotSupportedException();
        }
        public void Undo(object actionKey, object[] undoData)
        {
            throw new NotSupportedException();
        }
        public void BeginPropsUpdate()
        {
            _ownerEditor.BeginPropsUpdate();
        }
        public void EndPropsUpdate()
        {
            _ownerEditor.EndPropsUpdate();
        }
        public void BeginReinitialization()
        {
            // Calls nest: two Begin calls need two End calls before image resources are removed
            // again, and an extra End leaves the counter at zero.
            ++_reinitializationInProgress;
        }
        public void EndReinitialization()
        {
            if (_reinitializationInProgress > 0)
                --_reinitializationInProgress;
        }
        public void RefreshAdorners(IDesignControlsContainer container)
        {
            _ownerEditor.RefreshAdorners(container);
        }
        public void ReportOutlineAdd(FrameworkElement sender, FrameworkElement child, string childName, int index = -1)
        {
            _ownerEditor?.ReportOutlineAdd(sender, child, childName, index);
        }
        public void ReportOutlineRemove(FrameworkElement sender, int index)
        {
            _ownerEditor?.ReportOutlineRemove(sender, index);
        }
        // -- ICloneable:
        public object Clone()
        {
            NDFormPagesContainer clone = new NDFormPagesContainer();
            // The owner editor is shared with the clone, not copied. Metadata passes through the
            // re-serialized document, so the clone's stored string can be formatted differently
            // from the original.
            clone._ownerEditor = _ownerEditor;
            clone.SetMetadata(_metadata?.ToString());
            Visibility visibility = Visibility.Visible;
            foreach (NDFormPage page in this.Children.OfType<NDFormPage>())
            {
                NDFormPage clonePage = new NDFormPage();
                Panel layer = null;
                AdornerDecorator decor = page.Children[0] as AdornerDecorator;
                if (decor != null)
                    layer = decor.Child as Panel;
                else
                    layer = page.Children[0] as Panel;
                // Each page gets a new, empty layer of the same Panel type and size, so the placed
                // controls are not copied; creating it needs a public parameterless constructor.
                Panel cloneLayer = Activator.CreateInstance(layer.GetType()) as Panel;
                
                clonePage.Width = page.Width;
                clonePage.Height = page.Height;
                clonePage.Background = page.Background;
                clonePage.Name = page.Name;
                // Starts as Visible and becomes Collapsed after the first page, whatever
                // visibility the source pages have.
                clonePage.Visibility = visibility;

                cloneLayer.Width = layer.Width;
                cloneLayer.Height = layer.Height;
                cloneLayer.Background = layer.Background;
                clonePage.Children.Add(cloneLayer);
                clone.Children.Add(clonePage);
                visibility = Visibility.Collapsed; // make only first page visible
            }
            clone.Width = Width;
            clone.Height = Height;
            clone.Background = Background;
            clone.Orientation = Orientation;
            clone.Visibility = this.Visibility;
            // The image cache is copied, but the bitmaps in this container's Resources are not;
            // the clone's Resources receive only the metadata string.
            clone._imagesCache = ResourcesImageCache.CopyFrom(_imagesCache);
            return clone;
        }
        public NDFormPagesContainer CreateShallowCopy()
        {
            // Despite its name, this returns exactly what Clone returns.
            return this.Clone() as NDFormPagesContainer;
        }

        public IDictionary<string, BitmapImage> ImageResources
        {
            get { return _imagesCache.Images; }
        }
        public string StoreImageResource(FrameworkElement owner, DependencyProperty ownerProperty, BitmapImage image)
        {
            // The cache chooses the key; TryFindResource also searches ancestors and application
            // resources, so an image already reachable up the tree is not added here again.
            string resKey = _imagesCache.Store(owner, ownerProperty, image);
            // Store image to the resources
            if (this.TryFindResource(resKey) == null)
            {
                // Freezing makes the bitmap read-only, so one resource instance can serve every
                // element that uses the key.
                if (!image.IsFrozen)
                    image.Freeze();
                this.Resources[resKey] = image;
            }
            return resKey;
        }
        public void RemoveImageResource(FrameworkElement owner, DependencyProperty ownerProperty, BitmapImage image)
        {
            // The resource entry is removed only when the cache's Remove returns true and no
            // reinitialization is running. Its key is rebuilt from the image's original URI
            // through CreateImageResKey, which must match the key Store returned.
            if (_imagesCache.Remove(owner, ownerProperty, image) && _reinitializationInProgress == 0)
                this.Resources.Remove(this.CreateImageResKey(image.UriSource.OriginalString));
        }
        public string TryFindImageResource(FrameworkElement owner, DependencyProperty ownerProperty, string imgKeyB64)
        {
            // A leading B64 is stripped, so B64abc looks up abc. The stripped key is returned even
            // when no bitmap is found; a bitmap that is found is added to the cache if its
            // original URI is not yet there.
            string resKey = imgKeyB64.StartsWith("B64") ? imgKeyB64.Substring(3) : imgKeyB64;
            BitmapImage image = this.TryFindResource(resKey) as BitmapImage;
            if (image != null)
            {
                if (!_imagesCache.Find(image.UriSource.OriginalString))
                    _imagesCache.Store(owner, ownerProperty, image);
            }
            return resKey;
        }
        public string CreateImageResKey(string originalPath)
        {
            return _imagesCache.CreateKey(originalPath);
        }
    }
}
