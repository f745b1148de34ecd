using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Calrerix.XAML.Designer.Editors.Adorners
{
    /// <summary>
    /// Creates the rubber band ("lasso") shown while selecting controls with the mouse.
    /// </summary>
    internal static class SelectRectangle
    {
        private static readonly Brush _stroke = Brushes.DimGray;
        private static readonly Brush _fill = new SolidColorBrush(Color.FromArgb(0x20, 0x33, 0x99, 0xFF));
        private static readonly DoubleCollection _dashes = new DoubleCollection(new double[] { 3, 2 });

        static SelectRectangle()
        {
            _fill.Freeze();
            _dashes.Freeze();
        }

        /// <summary>
        /// Dashed rectangle for the Canvas designer; it is added to the canvas and placed with
        /// Canvas.Left/Top, Width and Height.
        /// </summary>
        public static Rectangle Create()
        {
            return new Rectangle
            {
                Stroke = _stroke,
                StrokeThickness = 1,
                StrokeDashArray = _dashes,
                Fill = _fill,
                IsHitTestVisible = false,
                Width = 0,
                Height = 0
            };
        }

        /// <summary>
        /// Rubber band adorner for a page panel of the Div designer; it stays collapsed until a
        /// selection starts.
        /// </summary>
        public static DivRectSelectAdorner CreateAdorner(Panel pagePanel)
        {
            return new DivRectSelectAdorner(pagePanel)
            {
                Stroke = new Pen(_stroke, 1) { DashStyle = new DashStyle(_dashes, 0) },
                Fill = _fill,
                IsHitTestVisible = false,
                Visibility = Visibility.Collapsed
            };
        }
    }
}
