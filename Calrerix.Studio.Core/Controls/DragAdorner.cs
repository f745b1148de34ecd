/*
 * Draws drop-position feedback over an adorned element while something is dragged across it.
 * Setting Place selects the drawing: a translucent filled rectangle for Over, or a 2-unit line
 * along the top edge for Above or the bottom edge for Under. The rectangle and line endpoints are
 * recomputed from the element's render size at construction and again whenever that size changes.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Calrerix.Studio.Core.Controls
{
    public class DragAdorner : Adorner
    {
        public DragAdornerPlace Place
        {
            get { return _place; }
            set
            {
                _place = value;
                // Forces OnRender to run again, so a new Place shows at once without waiting for a
                // layout pass.
                InvalidateVisual();
            }
        }

        // Determines area where target is dragged.
        private Rect _rc;
        /// <summary>
        /// Endpoints of the Above and Under lines, kept in step with _rc by UpdateCoordinates.
        /// </summary>
        private Point _ptUp1;
        private Point _ptUp2;
        private Point _ptDown1;
        private Point _ptDown2;

        // Drag adorner place.
        private DragAdornerPlace _place;

        // Drag adorner brush.
        private static Brush _brush = new SolidColorBrush(Color.FromArgb((byte)64, (byte)128, (byte)0, (byte)128));
        /// <summary>
        /// The brush and pen are static and shared by every instance. The fill uses the line's
        /// colour at alpha 64 of 255, so content stays visible under it.
        /// </summary>
        private static Pen _pen = new Pen(new SolidColorBrush(Color.FromArgb((byte)255, (byte)128, (byte)0, (byte)128)), 2);

        public DragAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            // Keeps the adorner from catching mouse and drag input, so drag events still reach the
            // adorned element beneath it.
            IsHitTestVisible = false;
            UpdateCoordinates(adornedElement.RenderSize);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            UpdateCoordinates(sizeInfo.NewSize);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            switch (_place)
            {
                case DragAdornerPlace.Over:
                    drawingContext.DrawRectangle(_brush, null, _rc);
                    break;
                case DragAdornerPlace.Above:
                    drawingContext.DrawLine(_pen, _ptUp1, _ptUp2);
                    break;
                case DragAdornerPlace.Under:
                    drawingContext.DrawLine(_pen, _ptDown1, _ptDown2);
                    break;
                // Any other place value draws nothing.
                default:
                    return;
            }
        }

        /// <summary>
        /// The lines reach 2 units past each side and sit 1 unit below the edge. For a 100x20
        /// element, the top line runs from (-2,1) to (102,1) and the bottom line from (-2,21) to
        /// (102,21).
        /// </summary>
        private void UpdateCoordinates(Size sz)
        {
            _rc = new Rect(sz);
            _ptUp1 = new Point(-2, _rc.Top + 1);
            _ptUp2 = new Point(_rc.Right + 2, _ptUp1.Y);
            _ptDown1 = new Point(-2, _rc.Bottom + 1);
            _ptDown2 = new Point(_ptUp2.X, _ptDown1.Y);
        }
    }
}
