/*
 * Canvas that draws a connecting line for each point pair in Connections during rendering. Each
 * line runs horizontally out of point a, slants across to 10 units before point b, and enters b
 * horizontally. When LeftWidth is positive, the first horizontal run ends at LeftWidth plus 3
 * instead. Every line is drawn twice: first with the wide border pen, then with the narrower
 * stroke pen over it, which gives an outlined line that is red on white by default.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Calrerix.Forms.Silverlight.Controls
{
    //!!! use to visually link elements on the form!!!
    // +---------------+
    // +   r0   +   r1 +
    // +---------------+

    public class P2PCanvas : Canvas
    {
        const int csXOff = 10;
        const int csXOffHalf = csXOff/2;

        /// <summary>
        /// Changing this list does not redraw the canvas. The lines update on the next OnRender,
        /// for example after InvalidateVisual.
        /// </summary>
        List<PointPair> mConnections = new List<PointPair>();

        public List<PointPair> Connections
        {
            get { return mConnections; }
        }

        public static DependencyProperty LinkStrokePenProperty =
            DependencyProperty.Register("LinkStrokePen", typeof(Pen), typeof(P2PCanvas), 
                new PropertyMetadata(new Pen(new SolidColorBrush(Colors.Red), 2)));

        public static DependencyProperty LinkBorderPenProperty =
            DependencyProperty.Register("LinkBorderPen", typeof(Pen), typeof(P2PCanvas), 
                new PropertyMetadata(new Pen(new SolidColorBrush(Colors.White), 4)));

        /// <summary>
        /// Registered with plain metadata without AffectsRender, so a new LeftWidth also waits for
        /// the next render.
        /// </summary>
        public static DependencyProperty LeftWidthProperty =
            DependencyProperty.Register("LeftWidth", typeof(double), typeof(P2PCanvas), new PropertyMetadata(0.0));

        public double   LeftWidth
        {
            get { return (double)GetValue(LeftWidthProperty);  }
            set { SetValue(LeftWidthProperty, value);  }
        }

        public Pen LinkStrokePen
        {
            get { return (Pen)GetValue(LinkStrokePenProperty); }
            set { SetValue(LinkStrokePenProperty, value); }
        }

        public Pen LinkBorderPen
        {
            get { return (Pen)GetValue(LinkBorderPenProperty); }
            set { SetValue(LinkBorderPenProperty, value); }
        }

        protected override void OnRender(DrawingContext dc)
        {
            Pen pen = LinkStrokePen;
            Pen penBorder = LinkBorderPen;
            double leftWidth = LeftWidth;

            foreach (PointPair ptPair in mConnections)
            {
                PathGeometry pathGeometry = new PathGeometry();
                PathFigure pathFigure = new PathFigure();

                pathFigure.StartPoint = ptPair.a;

                // small-to-left link

                if (leftWidth <= 0)
                {
                    // Example: a=(50,20) and b=(200,80) give the points (50,20), (60,20),
                    // (190,80), (200,80).
                    pathFigure.Segments.Add(new LineSegment(new Point(ptPair.a.X + csXOff, ptPair.a.Y), true));
                    pathFigure.Segments.Add(new LineSegment(new Point(ptPair.b.X - csXOff, ptPair.b.Y), true));
                    pathFigure.Segments.Add(new LineSegment(new Point(ptPair.b.X,           ptPair.b.Y), true));

                    pathGeometry.Figures.Add(pathFigure);
                }
                else
                {
                    // With LeftWidth 120, the same pair gives (50,20), (123,20), (190,80),
                    // (200,80).
                    pathFigure.Segments.Add(new LineSegment(new Point(leftWidth + 3, ptPair.a.Y), true));
                    pathFigure.Segments.Add(new LineSegment(new Point(ptPair.b.X  - csXOff, ptPair.b.Y), true));
                    pathFigure.Segments.Add(new LineSegment(new Point(ptPair.b.X,           ptPair.b.Y), true));

                    pathGeometry.Figures.Add(pathFigure);
                }

                // The border is drawn first so that the stroke lies on top of it.
                dc.DrawGeometry(null, penBorder, pathGeometry);
                dc.DrawGeometry(null, pen, pathGeometry);
            }
        }
    }
}
