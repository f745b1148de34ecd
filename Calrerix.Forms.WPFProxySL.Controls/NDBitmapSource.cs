using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Calrerix.Forms.Silverlight.Controls
{
    /// <summary>
    /// An image kept as Base64 text together with the URI it came from, so that a form can hold its
    /// images in its own XAML (as NDImage sources and as "B64" resources of the pages container).
    /// It draws as the image decoded from Base64Source.
    /// </summary>
    public class NDBitmapSource : BitmapSource
    {
        public static readonly DependencyProperty Base64SourceProperty =
            DependencyProperty.Register("Base64Source", typeof(string), typeof(NDBitmapSource), new PropertyMetadata(null, OnBase64SourceChanged));

        public static readonly DependencyProperty OriginalUriProperty =
            DependencyProperty.Register("OriginalUri", typeof(Uri), typeof(NDBitmapSource), new PropertyMetadata(null));

        private BitmapSource _image;

        public NDBitmapSource()
        {
        }

        public NDBitmapSource(string base64Source)
        {
            Base64Source = base64Source;
        }

        /// <summary>
        /// The image file (PNG etc.) as Base64 text.
        /// </summary>
        public string Base64Source
        {
            get { return (string)GetValue(Base64SourceProperty); }
            set { SetValue(Base64SourceProperty, value); }
        }

        /// <summary>
        /// Where the image was taken from.
        /// </summary>
        public Uri OriginalUri
        {
            get { return (Uri)GetValue(OriginalUriProperty); }
            set { SetValue(OriginalUriProperty, value); }
        }

        private static void OnBase64SourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((NDBitmapSource)d)._image = null;
        }

        /// <summary>
        /// The decoded image (decoded on first use).
        /// </summary>
        private BitmapSource DecodedImage
        {
            get
            {
                if (_image == null)
                    _image = NDImage.Base64ToImage(Base64Source);
                return _image;
            }
        }

        public override int PixelWidth
        {
            get { return DecodedImage.PixelWidth; }
        }

        public override int PixelHeight
        {
            get { return DecodedImage.PixelHeight; }
        }

        public override double DpiX
        {
            get { return DecodedImage.DpiX; }
        }

        public override double DpiY
        {
            get { return DecodedImage.DpiY; }
        }

        public override PixelFormat Format
        {
            get { return DecodedImage.Format; }
        }

        public override BitmapPalette Palette
        {
            get { return DecodedImage.Palette; }
        }

        public override void CopyPixels(Int32Rect sourceRect, Array pixels, int stride, int offset)
        {
            DecodedImage.CopyPixels(sourceRect, pixels, stride, offset);
        }

        public override void CopyPixels(Array pixels, int stride, int offset)
        {
            DecodedImage.CopyPixels(pixels, stride, offset);
        }

        public override void CopyPixels(Int32Rect sourceRect, IntPtr buffer, int bufferSize, int stride)
        {
            DecodedImage.CopyPixels(sourceRect, buffer, bufferSize, stride);
        }

        protected override Freezable CreateInstanceCore()
        {
            return new NDBitmapSource();
        }
    }
}
