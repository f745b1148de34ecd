// Stand-in for the AvalonDock docking library (not served): only the members this project calls.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Adospace.AvalonDock
{
    /// <summary>
    /// An image that is drawn in grey while it is disabled (e.g. inside a disabled button).
    /// </summary>
    public class GreyableImage : Image
    {
        private ImageSource _colourSource;
        private bool _swapping;

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == SourceProperty && !_swapping)
            {
                _colourSource = Source;
                UpdateSource();
            }
            else if (e.Property == IsEnabledProperty)
            {
                UpdateSource();
            }
        }

        private void UpdateSource()
        {
            var bitmap = _colourSource as BitmapSource;
            _swapping = true;
            try
            {
                if (!IsEnabled && bitmap != null)
                {
                    // grey pixels, the alpha of the coloured image keeps the shape
                    SetCurrentValue(SourceProperty, new FormatConvertedBitmap(bitmap, PixelFormats.Gray32Float, null, 0));
                    OpacityMask = new ImageBrush(bitmap);
                }
                else
                {
                    SetCurrentValue(SourceProperty, _colourSource);
                    OpacityMask = null;
                }
            }
            finally
            {
                _swapping = false;
            }
        }
    }
}
