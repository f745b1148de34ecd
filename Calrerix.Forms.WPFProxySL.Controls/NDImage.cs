/*
 * Image control for the form designer that keeps its picture as a base64 PNG string, so the image
 * can be stored inside the saved form. An inner Image inside a transparent Grid displays the
 * picture, and its alignment is bound to this control's content alignment. Setting Base64Source
 * decodes it into Source. Setting Source either shows the image or, for an NDBitmapSource, takes
 * over its base64 data and original URI. A null Source, or a control loaded without an image,
 * falls back to a NoImage placeholder that is encoded once at type initialization. For saving, the
 * control is swapped for a plain Image whose source is an NDBitmapSource, and loading reverses
 * that swap.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Calrerix.Controls.Design;
using Calrerix.Forms.Silverlight.Controls.Properties;

namespace Calrerix.Forms.Silverlight.Controls
{
    public class NDImage : ContentControl, IDesignCustomControl
    {
        /// <summary>
        /// Base64 text of the NoImage placeholder, shared by all instances.
        /// </summary>
        static string EmptyImageSource;

        Image _img;

        static NDImage()
        {
            // Stretch changes reported through Image's Stretch property for this type are
            // forwarded to this control's own Stretch.
            Image.StretchProperty.OverrideMetadata(typeof(NDImage),
                new PropertyMetadata { PropertyChangedCallback = OnInnerStretchChanged, DefaultValue = Stretch.Uniform });

            // create an empty image

            EmptyImageSource = ImageToBase64(new BitmapImage(new Uri("pack://application:,,,/Calrerix.Forms.WPFProxySL.Controls;component/Resources/NoImage.png", UriKind.Absolute)));
        }

        static void OnInnerStretchChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as NDImage).Stretch = (Stretch)e.NewValue;
        }

        public NDImage()
        {
            Grid canvas = new Grid() { Background = Brushes.Transparent };
            _img = new Image() { HorizontalAlignment = this.HorizontalContentAlignment, VerticalAlignment = this.VerticalContentAlignment };

            canvas.Children.Add(_img);

            // bind alignment to container control (this)

            BindingOperations.SetBinding(_img, Image.HorizontalAlignmentProperty, new Binding(HorizontalContentAlignmentProperty.Name) { Source = this });
            // Both alignments follow this control's content alignments, which SetContentAlignments
            // changes with the stretch mode.
            BindingOperations.SetBinding(_img, Image.VerticalAlignmentProperty, new Binding(VerticalContentAlignmentProperty.Name) { Source = this });

            // The grid becomes the content, and the Content property declared below only reads it.
            base.Content = canvas;
            
            Loaded += new RoutedEventHandler(NDImage_Loaded);
        }

        void NDImage_Loaded(object sender, RoutedEventArgs e)
        {
            // A control that still has no picture when loaded shows the placeholder. This also
            // sets Base64Source to the placeholder text, which is then what gets saved.
            if (_img.Source == null)
                Base64Source = EmptyImageSource;
        }

        #region Base64Source dependency property

        public static DependencyProperty Base64SourceProperty =
            DependencyProperty.Register("Base64Source", typeof(string), typeof (NDImage),
                new PropertyMetadata { PropertyChangedCallback = OnBase64SourceChanged });

        /// <summary>
        /// Every change of Base64Source is decoded and pushed into Source.
        /// </summary>
        static void OnBase64SourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as NDImage).Base64SourceToSource();
        }

        public string Base64Source
        {
            get { return (string)GetValue(Base64SourceProperty); }
            set { SetValue(Base64SourceProperty, value); }
        }

        bool _isStaticSource = false;
        /// <summary>
        /// Indicates whether the original source is a static bitmap.
        /// </summary>
        [ReadOnly(true)]
        public bool IsStaticSource
        {
            get { return _isStaticSource; }
            set { _isStaticSource = value; }
        }

        /// <summary>
        /// Gets or sets the original URI of the source file.
        /// </summary>
        public Uri  OriginalUri
        {
            get { return (Uri)GetValue(OriginalUriProperty); }
            set { SetValue(OriginalUriProperty, value); }
        }
        /// <summary>
        /// Set this to some non-null URI to indicate the original source URI.
        /// 
        /// Set Base64Source to the base64 string of the converted ImageSource (can be NoImage.png)
        /// </summary>
        public static DependencyProperty    OriginalUriProperty =
            DependencyProperty.Register("OriginalUri", typeof(Uri), typeof(NDImage));
        #endregion

        #region Stretch dependency property

        public static readonly DependencyProperty   StretchProperty =
            DependencyProperty.Register("Stretch", typeof(Stretch), typeof(NDImage),
                new PropertyMetadata { DefaultValue = Stretch.Uniform, PropertyChangedCallback = OnStretchChanged });

        public new Stretch Stretch
        {
            // Reads the inner image's value, which OnStretchChanged keeps in step with the
            // property.
            get { return _img.Stretch; }
            set 
            {
                SetValue(NDImage.StretchProperty, value);
                // Content alignment is adjusted only through this setter and ConfigureFromLoad. A
                // value set on StretchProperty directly updates the image but not the alignment.
                SetContentAlignments(value);
            }
        }

        static void OnStretchChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as NDImage)._img.Stretch = (Stretch)e.NewValue;
        }

        #endregion

        #region Source dependency property

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new ImageSource Source
        {
            // Returns what the inner image shows, which can differ from the stored property value,
            // for instance after an NDBitmapSource has been converted.
            get { return _img.Source; }
            set
            {
                SetValue(NDImage.SourceProperty, value);
            }
        }

        /// <summary>
        /// Resource Image source property. 
        /// 
        /// The type of the property is ImageSource. 
        /// 
        /// NDBitmapSource is an ImageSource containing source file information.
        /// </summary>
        public static DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(ImageSource), typeof(NDImage),
            new PropertyMetadata { PropertyChangedCallback = OnSourceChanged, CoerceValueCallback = CoerceSourceValue });

        /// <summary>
        /// An NDBitmapSource is not shown directly. Its URI and base64 data are copied, and when
        /// that base64 text differs from the current one, the Base64Source change decodes a plain
        /// BitmapImage that comes back here and is shown. Any other source is shown as is.
        /// </summary>
        void ProcessNewSource(ImageSource imgSrc)
        {
            NDBitmapSource ndSrc = imgSrc as NDBitmapSource;
            if (ndSrc != null)
            {
                OriginalUri = ndSrc.OriginalUri;
                Base64Source = ndSrc.Base64Source;
            }
            else
                _img.Source = imgSrc;
        }

        static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as NDImage).ProcessNewSource(e.NewValue as ImageSource);
        }

        static object CoerceSourceValue(DependencyObject d, object baseValue)
        {
            // Null is replaced by a fresh decode of the placeholder, so the stored Source is never
            // null.
            return baseValue == null ? Base64ToImage(EmptyImageSource) : baseValue;
        }
        #endregion

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new object Content { get { return base.Content; } }

        /// <summary>
        /// Encodes the image as a single-frame PNG and returns it as base64 text.
        /// </summary>
        public static string ImageToBase64(BitmapSource image)
        {
            BitmapFrame frame = BitmapFrame.Create(image);

            using (var imgStream = new MemoryStream())
            {
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(frame);
                encoder.Save(imgStream);

                return System.Convert.ToBase64String(imgStream.ToArray());
            }
        }

        public static BitmapImage Base64ToImage(string base64Source)
        {
            BitmapImage bmp = new BitmapImage();

            // Throws FormatException from Convert when the text is not valid base64.
            byte[] imgBytes = System.Convert.FromBase64String(base64Source);

            bmp.BeginInit();
            bmp.StreamSource = new MemoryStream(imgBytes);
            bmp.EndInit();
            // Freezing makes the bitmap immutable so it can be shared across threads.
            bmp.Freeze();

            return bmp;
        }

        void    Base64SourceToSource()
        {
            Source = Base64ToImage(Base64Source);
            // A new picture can have a different natural size, so layout is measured again.
            InvalidateMeasure();
        }

        void    SetContentAlignments(Stretch stretch)
        {
            // UniformToFill centers the content. Every other mode uses Stretch alignment.
            if (stretch == Stretch.UniformToFill)
            {
                HorizontalContentAlignment = HorizontalAlignment.Center;
                VerticalContentAlignment = VerticalAlignment.Center;
            }
            else
            {
                HorizontalContentAlignment = HorizontalAlignment.Stretch;
                VerticalContentAlignment = VerticalAlignment.Stretch;
            }
        }

        #region IDesignCustomControl Members

        protected override bool ShouldSerializeProperty(DependencyProperty dp)
        {
            // Content holds the internal grid, which the constructor rebuilds, so it is kept out
            // of serialization.
            if (dp.Name == "Content")
                return false;

            return base.ShouldSerializeProperty(dp);
        }

        public FrameworkElement CreateSerializedObject()
        {
            // The saved form stores a plain Image in place of this control.
            return new Image();
        }

        public void ConfigureForSave(FrameworkElement serializedObject)
        {
            Image extractedImg = serializedObject as Image;
            if (extractedImg != null)
            {
                NDBitmapSource newSrc = new NDBitmapSource(Base64Source);
                newSrc.OriginalUri = OriginalUri;

                extractedImg.Source = newSrc;
                // The alignments are cleared so that the values bound from this control are not
                // written to the saved Image.
                extractedImg.ClearValue(FrameworkElement.HorizontalAlignmentProperty);
                extractedImg.ClearValue(FrameworkElement.VerticalAlignmentProperty);
                extractedImg.Stretch = this.Stretch;
            }
        }

        public void ConfigureFromLoad(FrameworkElement loadedObject)
        {
            Image loadedImg = loadedObject as Image;
            // Anything other than an Image cannot be turned back into this control, and it raises
            // FormatException naming the type that was found.
            if (loadedImg == null)
                throw new System.FormatException(
                    string.Format(Properties.Resources.ErrCustomDeconf, "NDImage", loadedObject.GetType())
                );

            NDBitmapSource ndSrc = loadedImg.Source as NDBitmapSource;
            // An Image whose source is not an NDBitmapSource leaves the control unchanged, and the
            // control shows the placeholder on load if no source has been set by then.
            if (ndSrc != null)
            {
                Base64Source = ndSrc.Base64Source;
                OriginalUri = ndSrc.OriginalUri;
                Stretch = loadedImg.Stretch;
                SetContentAlignments(loadedImg.Stretch);
            }
        }

        /// <summary>
        /// Undo and redo keep no state for this control, and the data passed in is ignored.
        /// </summary>
        public void Undo(object actionKey, object[] undoData)
        {

        }

        public void Redo(object actionKey, object[] redoData)
        {

        }

        public void InitDesign(IDesignFormContainer formContainer)
        {
        }

        #endregion
    }
}
