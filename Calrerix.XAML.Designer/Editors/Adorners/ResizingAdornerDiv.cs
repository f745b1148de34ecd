/*
 * Draws a selection border with three 5-pixel resize thumbs (bottom-right corner, right edge,
 * bottom edge) over a designer element, plus any 17-pixel tool buttons added by derived classes,
 * and turns thumb drags into local Width/Height values on that element. Pressing the left button
 * on a resize thumb snapshots the element's DesiredSize and its local Width/Height values and sets
 * IsResizing. Escape restores that snapshot. Releasing the button raises FinalSizeChanged only if
 * DesiredSize has changed since the press. Double-clicking a thumb hands the resize to the
 * IDesignFormContainer instead, with NaN in the dimension or dimensions that thumb controls.
 */
using Calrerix.Controls.Design;
using Calrerix.Forms.Silverlight.Controls;
using Calrerix.XAML.Designer.Properties;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Calrerix.XAML.Designer.Editors.Adorners {
    /// <summary>
    /// Adorner panel class for WList design (resizing).
    /// </summary>
    internal class ResizingAdornerDiv : SelectAdornerDiv {
        /// <summary>
        /// Created once in the constructor; ArrangeOverride uses them without null checks.
        /// </summary>
        private Thumb _right, _bottom, _bottomRight;
        /// <summary>
        /// Tool buttons in creation order; ArrangeOverride walks the list backwards, so the last
        /// one added ends up rightmost.
        /// </summary>
        private List<Thumb> _toolThumbs = new List<Thumb>();
        /// <summary>
        /// DesiredSize captured on thumb press; it is compared on release, restored on Escape, and
        /// carried by FinalSizeChanged.
        /// </summary>
        private Size _lastSize;
        /// <summary>
        /// Results of ReadLocalValue at thumb press, so either value may be
        /// DependencyProperty.UnsetValue; null means no snapshot is pending.
        /// </summary>
        private Object _lastWidth, _lastHeight;
        /// <summary>
        /// Static, so one value is shared by every instance.
        /// </summary>
        private static Boolean _snapToGrid;
        /// <summary>
        /// Non-null only when the adorned element is a DivPanel; SetElementSize uses it to apply
        /// the 50-pixel minimum for empty panels.
        /// </summary>
        private DivPanel _div;
        /// <summary>
        /// Protected so derived constructors can reassign it after their own checks.
        /// </summary>
        protected IDesignFormContainer _client;

        public static Boolean SnapToGrid {
            get { return _snapToGrid; }
            set { _snapToGrid = value; }
        }

        /// <param name="adornedElement">Element to be adorned.</param>
        public ResizingAdornerDiv(UIElement adornedElement, IDesignFormContainer client)
            : base(adornedElement) {
            _client = client;
            // Switches the inherited border to the selected brush from the start.
            IsSelected = true;
            _div = adornedElement as DivPanel;
            BuildAdornerThumb(ref _bottomRight, Cursors.SizeNWSE, "ResizingCornerThumbStyle");
            BuildAdornerThumb(ref _right, Cursors.SizeWE, "ResizingSideThumbStyle");
            BuildAdornerThumb(ref _bottom, Cursors.SizeNS, "ResizingSideThumbStyle");
            _right.DragDelta += new DragDeltaEventHandler(thumbRight_DragDelta);
            _bottomRight.DragDelta += new DragDeltaEventHandler(thumbBottomRight_DragDelta);
            _bottom.DragDelta += new DragDeltaEventHandler(thumbBottom_DragDelta);
            _right.MouseDoubleClick += new MouseButtonEventHandler(right_MouseDoubleClick);
            _bottomRight.MouseDoubleClick += new MouseButtonEventHandler(bottomRight_MouseDoubleClick);
            _bottom.MouseDoubleClick += new MouseButtonEventHandler(bottom_MouseDoubleClick);
            // Escape during a drag cancels the resize, see ResizingAdorner_PreviewKeyDown.
            PreviewKeyDown += new KeyEventHandler(ResizingAdorner_PreviewKeyDown);
            adornedElement.Focus();
        }

        /// <summary>
        /// Indicates whether the items is resized.
        /// </summary>
        public Boolean IsResizing { get; private set; }


        /// <summary>
        /// The event args carry _lastSize, the DesiredSize snapshot taken when the thumb was
        /// pressed.
        /// </summary>
        public event FinalSizeEventHandler FinalSizeChanged;

        private void FireFinalSizeChanged() {
            if(FinalSizeChanged != null) FinalSizeChanged(this, new FinalSizeEventArgs(_lastSize));
        }

        #region BuildAdornerThumb
        /// <summary>
        /// Takes the field by ref so it can create and store the thumb in place; an already built
        /// thumb is left alone, so a second call adds no duplicate visual. Every resize thumb gets
        /// the press/release handlers that drive the snapshot and commit logic, and its flow
        /// direction is pinned to left-to-right.
        /// </summary>
        private void BuildAdornerThumb(
            ref Thumb cornerThumb,
            Cursor customCursor, String styleKey) {
            if (cornerThumb != null)
                return;

            cornerThumb = new Thumb {
                Style = Editors.Resources.ResourceHelper.Default.GetStyle(styleKey),
                Cursor = customCursor,
                Height = 5,
                Width = 5,
                FlowDirection = FlowDirection.LeftToRight
            };

            cornerThumb.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(resizeThumb_PreviewMouseLeftButtonDown);
            cornerThumb.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(resizeThumb_PreviewMouseLeftButtonUp);
            AddChildVisual(cornerThumb);
        }

        /// <summary>
        /// Unlike BuildAdornerThumb, there is no duplicate check: each call appends a new 17x17
        /// hand-cursor thumb. The thumb gets no resize handlers, so callers attach their own to the
        /// returned thumb.
        /// </summary>
        protected Thumb BuildAdornerTool(
            String styleKey,
            String tooltip) {
            Thumb thumb = new Thumb {
                Style = Editors.Resources.ResourceHelper.Default.GetStyle(styleKey),
                Cursor = Cursors.Hand,
                Height = 17,
                Width = 17,
                ToolTip = tooltip
            };

            _toolThumbs.Add(thumb);
            AddChildVisual(thumb);
            return thumb;
        }
        #endregion

        /// <summary>
        /// Starts from the element's ActualWidth/ActualHeight and replaces only the chosen
        /// dimensions with NaN; for example, a 200x100 element with width only gives (NaN, 100).
        /// IsResizing is true only while the client call runs.
        /// </summary>
        private void MaximizeInClient(Boolean width, Boolean height) {
            FrameworkElement fe = AdornedElement as FrameworkElement;
            Size size = new Size(fe.ActualWidth, fe.ActualHeight);
            IsResizing = true;
            if(width) size.Width = Double.NaN;
            if(height) size.Height = Double.NaN;
            _client.MoveAndResizeControl(fe, null, size);
            IsResizing = false;
        }

        #region ArrangeOverride / MeasureOverride
        /// <summary>
        /// Reports the adorned element's RenderSize whatever the constraint is; the base measure
        /// pass is not called here.
        /// </summary>
        protected override Size MeasureOverride(Size constraint) {
            constraint = AdornedElement.RenderSize;
            return constraint;
        }

        /// <summary>
        /// Lets the base arrange the border, info and drop-target visuals first, then places the
        /// thumbs just outside the element. For a 200x100 element the corner goes at (200,100,5,5),
        /// the right strip at (200,0,5,100) and the bottom strip at (0,100,200,5).
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize) {
            finalSize = base.ArrangeOverride(finalSize);
            Double fullWidth = AdornedElement.RenderSize.Width, fullHeight = AdornedElement.RenderSize.Height;
            _bottomRight.Arrange(new Rect(fullWidth, fullHeight, _bottomRight.Width, _bottomRight.Height));
            _right.Arrange(new Rect(fullWidth, 0, _right.Width, fullHeight));
            _bottom.Arrange(new Rect(0, fullHeight, fullWidth, _bottom.Height));
            // Tool row starts 2 pixels past the bottom-right corner; each tool moves the left edge
            // back by 4 plus its width, so two 17-pixel tools on a 200-wide element land at X=181
            // and X=160.
            Rect workRect = new Rect(fullWidth + 2, fullHeight + 2, 0, 0);
            Thumb tool;
            for(Int32 i = _toolThumbs.Count - 1; i >= 0; --i) {
                tool = _toolThumbs[i];
                workRect.Width = tool.Width;
                workRect.Height = tool.Height;
                workRect.X -= 4 + tool.Width;
                tool.Arrange(workRect);
            }
            return finalSize;
        }

        #endregion

        /// <summary>
        /// True only when the adorned element is a FrameworkElement whose logical Parent is a
        /// FrameworkElement with RightToLeft flow.
        /// </summary>
        private Boolean IsAdornedElementParentRtl() {
            FrameworkElement parent = AdornedElement as FrameworkElement;
            parent = parent == null ? null : parent.Parent as FrameworkElement;
            return parent != null && parent.FlowDirection == FlowDirection.RightToLeft;
        }

        /// <summary>
        /// A null argument leaves that dimension unchanged. For an empty DivPanel, values under 50
        /// are dropped rather than clamped: dragging to 40 keeps the previous size, while a panel
        /// with children or any other element takes 40.
        /// </summary>
        private void SetElementSize(Double? width, Double? height) {
            Boolean isEmptyDiv = _div != null && _div.Children.Count == 0;
            if(width != null) {
                if(!isEmptyDiv || ((Double)width >= 50)) AdornedElement.SetValue(FrameworkElement.WidthProperty, (Double)width);
            }
            if(height != null) {
                if(!isEmptyDiv || ((Double)height >= 50)) AdornedElement.SetValue(FrameworkElement.HeightProperty, (Double)height);
            }
        }

        /// <summary>
        /// Null means nothing was snapshotted. UnsetValue means the element had no local value
        /// before the drag, so the value is cleared and the element falls back to its style or
        /// default rather than keeping a pinned size.
        /// </summary>
        private void RestoreLocalValue(DependencyProperty property, Object value) {
            if(value == null) return;
            if(value == DependencyProperty.UnsetValue) AdornedElement.ClearValue(property);
            else AdornedElement.SetValue(property, value);
        }

        /// <summary>
        /// Negates the horizontal drag when the adorned element itself flows right-to-left; a
        /// HorizontalChange of 10 becomes -10.
        /// </summary>
        private Double GetHorizontalDeltaChange(DragDeltaEventArgs args) {
            return (AdornedElement as FrameworkElement).FlowDirection == FlowDirection.RightToLeft
                ? -args.HorizontalChange
                : args.HorizontalChange;
        }

        #region Event handlers
        private void ResizingAdorner_PreviewKeyDown(Object sender, KeyEventArgs e) {
            // With Alt involved, Key reports System and the real key is in SystemKey, so both
            // forms of Escape are caught.
            if((e.Key != Key.System ? e.Key : e.SystemKey) == Key.Escape) {
                AdornedElement.RenderSize = _lastSize;
                RestoreLocalValue(FrameworkElement.WidthProperty, _lastWidth);
                RestoreLocalValue(FrameworkElement.HeightProperty, _lastHeight);
                // Clearing IsResizing here means the following button release raises no
                // FinalSizeChanged.
                IsResizing = false;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Runs as a Preview handler, so the snapshot is taken before the Thumb starts its drag.
        /// </summary>
        private void resizeThumb_PreviewMouseLeftButtonDown(Object sender, MouseButtonEventArgs e) {
            _lastSize = AdornedElement.DesiredSize;
            _lastWidth = AdornedElement.ReadLocalValue(FrameworkElement.WidthProperty);
            _lastHeight = AdornedElement.ReadLocalValue(FrameworkElement.HeightProperty);
            IsResizing = true;
        }

        private void resizeThumb_PreviewMouseLeftButtonUp(Object sender, MouseButtonEventArgs e) {
            // Skipped after an Escape cancel (IsResizing false) or when the size is exactly
            // unchanged.
            if(IsResizing && _lastSize != AdornedElement.DesiredSize) FireFinalSizeChanged();
            _lastWidth = _lastHeight = null;
            IsResizing = false;
        }

        /// <summary>
        /// Width and height are bounded below by MinWidth/MinHeight and then by 1. For example,
        /// ActualWidth 120 with a change of -150 gives -30, MinWidth 0 raises that to 0, and the
        /// floor makes it 1.
        /// </summary>
        private void thumbBottomRight_DragDelta(Object sender, DragDeltaEventArgs args) {
            FrameworkElement adornedElement = AdornedElement as FrameworkElement;
            Thumb thumb = sender as Thumb;
            if(adornedElement == null || thumb == null)
                return;

            Double dragDeltaValue = GetHorizontalDeltaChange(args);
            Double width = Math.Max(adornedElement.ActualWidth + dragDeltaValue, adornedElement.MinWidth);
            Double height = Math.Max(args.VerticalChange + adornedElement.ActualHeight, adornedElement.MinHeight);
            if(width < 1) width = 1;
            if(height < 1) height = 1;
            SetElementSize(width, height);
        }

        /// <summary>
        /// Only MinWidth bounds the result here; there is no floor of 1 as in the corner handler.
        /// </summary>
        private void thumbRight_DragDelta(Object sender, DragDeltaEventArgs args) {
            FrameworkElement adornedElement = AdornedElement as FrameworkElement;
            Thumb thumb = sender as Thumb;
            if(adornedElement == null || thumb == null)
                return;

            Double dragDeltaValue = GetHorizontalDeltaChange(args);
            Double width = Math.Max(adornedElement.ActualWidth + dragDeltaValue, adornedElement.MinWidth);
            SetElementSize(width, null);
        }

        private void thumbBottom_DragDelta(Object sender, DragDeltaEventArgs args) {
            FrameworkElement adornedElement = AdornedElement as FrameworkElement;
            Thumb thumb = sender as Thumb;
            if(adornedElement == null || thumb == null)
                return;

            Double height = Math.Max(args.VerticalChange + adornedElement.ActualHeight, adornedElement.MinHeight);
            SetElementSize(null, height);
        }

        /// <summary>
        /// Corner double-click passes NaN for both dimensions; the right thumb passes it for width
        /// only and the bottom thumb for height only.
        /// </summary>
        private void bottomRight_MouseDoubleClick(Object sender, MouseButtonEventArgs e) {
            MaximizeInClient(true, true);
        }

        private void right_MouseDoubleClick(Object sender, MouseButtonEventArgs e) {
            MaximizeInClient(true, false);
        }

        private void bottom_MouseDoubleClick(Object sender, MouseButtonEventArgs e) {
            MaximizeInClient(false, true);
        }
        #endregion
    }
}
