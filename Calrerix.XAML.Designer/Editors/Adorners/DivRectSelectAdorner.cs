/*
 * Draws a lasso rectangle over the adorned element, outlined by a one-pixel black pen with a
 * transparent fill unless callers replace them. SetRect, SetPos and SetSize store the new values
 * and call UpdateLayout at once, so pending layout runs before they return.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Media.Effects;
using Calrerix.Forms.Silverlight.Controls;
using Calrerix.Controls.Design;

namespace Calrerix.XAML.Designer.Editors.Adorners
{
    /// <summary>
    /// "Lasso" selection tool for DivCanvas2
    /// </summary>
    class DivRectSelectAdorner : Adorner
    {
        /// <summary>
        /// Stroke and Fill can be replaced after construction; OnRender uses whatever they hold on
        /// its next call.
        /// </summary>
        public Pen Stroke { get; set; }
        public Brush Fill { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double W { get; set; }
        public double H { get; set; }

        public DivRectSelectAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            this.Stroke = new Pen(Brushes.Black, 1);
            this.Fill = Brushes.Transparent;
        }

        /// <summary>
        /// Sets position and size together; InvalidateVisual queues a redraw with the new
        /// rectangle.
        /// </summary>
        public void SetRect(double x, double y, double w, double h)
        {
            X = x;
            Y = y;
            W = w;
            H = h;
            InvalidateVisual();
            UpdateLayout();
        }

        public void SetRect(Rect rc)
        {
            SetRect(rc.X, rc.Y, rc.Width, rc.Height);
        }

        /// <summary>
        /// Changes only W and H and invalidates measure, so the new size reaches layout through
        /// MeasureOverride.
        /// </summary>
        public void SetSize(double w, double h)
        {
            W = w;
            H = h;
            InvalidateMeasure();
            UpdateLayout();
        }

        public void SetSize(Size sz)
        {
            SetSize(sz.Width, sz.Height);
        }

        public void SetPos(double x, double y)
        {
            X = x;
            Y = y;
            InvalidateVisual();
            UpdateLayout();
        }

        public void SetPos(Point pt)
        {
            SetPos(pt.X, pt.Y);
        }

        /// <summary>
        /// Desired size is the rectangle's own width and height; the constraint is ignored.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            return new Size(W, H);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // Rect throws ArgumentException if W or H is negative, so callers must pass
            // non-negative sizes.
            drawingContext.DrawRectangle(Fill, Stroke, new Rect(X, Y, W, H));
        }
    }
}
