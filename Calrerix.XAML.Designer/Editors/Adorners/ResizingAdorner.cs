/*
 * Lets the user resize the adorned element by dragging thumbs on its right edge, bottom edge and
 * bottom-right corner. Double-clicking a thumb maximizes the element along that thumb's axes.
 * Pressing a thumb records the element's Width and Height in _lastSize and sets IsResizing, and
 * the DragDelta handlers write new sizes only while that flag holds. On release, FinalSizeChanged
 * is raised with the recorded size if the size changed, while CancelResize puts the recorded size
 * back and aborts the drag. Tool buttons added through BuildAdornerButton are laid out right to
 * left just below and left of the bottom-right corner.
 */
using Calrerix.Controls.Design;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Calrerix.XAML.Designer.Editors.Adorners {
    /// <summary>
    /// Adorner of the focused control in the Canvas designer: selection frame, resizing thumbs
    /// (right, bottom, bottom-right corner) and optional tool buttons.
    /// </summary>
    internal class ResizingAdorner : SelectAdorner {
        /// <summary>
        /// Created once in the constructor; BuildAdornerThumb skips a field that is already set, so
        /// these thumbs are never replaced.
        /// </summary>
        private Thumb _right, _bottom, _bottomRight;
        /// <summary>
        /// Kept in the order BuildAdornerButton added them; ArrangeOverride places the last one
        /// nearest the corner.
        /// </summary>
        private List<Thumb> _toolThumbs = new List<Thumb>();
        /// <summary>
        /// Local Width and Height captured at the mouse press, NaN for an auto-sized dimension;
        /// restored by CancelResize and sent with FinalSizeChanged.
        /// </summary>
        private Size _lastSize;
        /// <summary>
        /// In this class it is used by MaximizeInClient, which moves and resizes through the
        /// designer rather than setting Width and Height directly.
        /// </summary>
        protected IDesignFormContainer _client;

        /// <param name="adornedElement">Element to be adorned.</param>
        /// <param name="client">Designer owning the element (moves and resizes it with undo).</param>
        public ResizingAdorner(UIElement adornedElement, IDesignFormContainer client)
            : base(adornedElement) {
            _client = client;
            IsSelected = true;
            // Each call creates a 5x5 styled thumb with its resize cursor and adds it to the
            // inherited visual children; the two side thumbs share one style.
            BuildAdornerThumb(ref _bottomRight, Cursors.SizeNWSE, "ResizingCornerThumbStyle");
            BuildAdornerThumb(ref _right, Cursors.SizeWE, "ResizingSideThumbStyle");
            BuildAdornerThumb(ref _bottom, Cursors.SizeNS, "ResizingSideThumbStyle");
            // Each thumb gets its own DragDelta handler, so the corner changes both dimensions and
            // each side changes one; the press and release handlers all thumbs share are hooked in
            // BuildAdornerThumb.
            _right.DragDelta += new DragDeltaEventHandler(thumbRight_DragDelta);
            _bottomRight.DragDelta += new DragDeltaEventHandler(thumbBottomRight_DragDelta);
            _bottom.DragDelta += new DragDeltaEventHandler(thumbBottom_DragDelta);
            // A double-click maximizes along the same axes that the thumb resizes.
            _right.MouseDoubleClick += new MouseButtonEventHandler(right_MouseDoubleClick);
            _bottomRight.MouseDoubleClick += new MouseButtonEventHandler(bottomRight_MouseDoubleClick);
            _bottom.MouseDoubleClick += new MouseButtonEventHandler(bottom_MouseDoubleClick);
        }

        /// <summary>
        /// Snap the dragged edges to the designer grid.
        /// </summary>
        public Boolean SnapToGrid { get; set; }

        /// <summary>
        /// Indicates whether the item is being resized.
        /// </summary>
        public Boolean IsResizing { get; private set; }

        /// <summary>
        /// Raised on mouse release only when the size differs from the one recorded at the press;
        /// the event args carry that recorded size.
        /// </summary>
        public event FinalSizeEventHandler FinalSizeChanged;

        /// <summary>
        /// Cancels the running resize and restores the size the element had when it started.
        /// </summary>
        public void CancelResize() {
            // With no drag running there is nothing to restore, so repeated calls do nothing.
            if (!IsResizing)
                return;
            // Cleared first, so any later DragDelta is ignored and the button-up handler raises no
            // FinalSizeChanged.
            IsResizing = false;
            // Writes back the recorded values, including NaN, which returns an auto-sized
            // dimension to Auto.
            SetElementSize(_lastSize.Width, _lastSize.Height);
            // Only a thumb that is still dragging is cancelled.
            foreach (Thumb thumb in new[] { _right, _bottom, _bottomRight }) {
                if (thumb.IsDragging)
                    thumb.CancelDrag();
            }
        }

        private void FireFinalSizeChanged() {
            if (FinalSizeChanged != null) FinalSizeChanged(this, new FinalSizeEventArgs(_lastSize));
        }

        #region BuildAdornerThumb
        /// <summary>
        /// Does nothing when the field already holds a thumb; otherwise the new thumb is assigned
        /// through ref, so the caller's field is set.
        /// </summary>
        private void BuildAdornerThumb(ref Thumb cornerThumb, Cursor customCursor, String styleKey) {
            if (cornerThumb != null)
                return;

            cornerThumb = new Thumb {
                Style = Editors.Resources.ResourceHelper.Default.GetStyle(styleKey),
                Cursor = customCursor,
                Height = 5,
                Width = 5,
                FlowDirection = FlowDirection.LeftToRight
            };

            // Every resize thumb shares these preview handlers, which record the start size and
            // close the resize whichever thumb is pressed.
            cornerThumb.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(resizeThumb_PreviewMouseLeftButtonDown);
            cornerThumb.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(resizeThumb_PreviewMouseLeftButtonUp);
            _visualChildren.Add(cornerThumb);
        }

        /// <summary>
        /// Adds a tool button (shown under the bottom-right corner of the element).
        /// </summary>
        protected Thumb BuildAdornerButton(String styleKey, String tooltip) {
            // Tool buttons are 17x17 with a hand cursor and get no press or release handlers here,
            // so clicking one never starts a resize; the caller hooks its own events on the
            // returned thumb.
            Thumb thumb = new Thumb {
                Style = Editors.Resources.ResourceHelper.Default.GetStyle(styleKey),
                Cursor = Cursors.Hand,
                Height = 17,
                Width = 17,
                ToolTip = tooltip
            };

            _toolThumbs.Add(thumb);
            _visualChildren.Add(thumb);
            return thumb;
        }
        #endregion

        /// <summary>
        /// Sends NaN for each chosen axis and keeps the current actual size for the other; e.g.
        /// double-clicking the right thumb of a 120x40 element sends (NaN, 40) to
        /// MoveAndResizeControl.
        /// </summary>
        private void MaximizeInClient(Boolean width, Boolean height) {
            FrameworkElement fe = AdornedElement as FrameworkElement;
            Size size = new Size(fe.ActualWidth, fe.ActualHeight);
            // IsResizing is true only for the duration of the client call.
            IsResizing = true;
            if (width) size.Width = Double.NaN;
            if (height) size.Height = Double.NaN;
            _client.MoveAndResizeControl(fe, null, size);
            IsResizing = false;
        }

        #region ArrangeOverride / MeasureOverride
        /// <summary>
        /// Reports the adorned element's rendered size so the adorner covers it exactly; the base
        /// measure still runs for its own children.
        /// </summary>
        protected override Size MeasureOverride(Size constraint) {
            base.MeasureOverride(constraint);
            return AdornedElement.RenderSize;
        }

        protected override Size ArrangeOverride(Size finalSize) {
            finalSize = base.ArrangeOverride(finalSize);
            // The thumbs sit just outside the element: the corner at (width, height), the right
            // strip at x = width over the full height, and the bottom strip at y = height over the
            // full width. For a 100x50 element the corner rect is (100, 50, 5, 5).
            Double fullWidth = AdornedElement.RenderSize.Width, fullHeight = AdornedElement.RenderSize.Height;
            _bottomRight.Arrange(new Rect(fullWidth, fullHeight, _bottomRight.Width, _bottomRight.Height));
            _right.Arrange(new Rect(fullWidth, 0, _right.Width, fullHeight));
            _bottom.Arrange(new Rect(0, fullHeight, fullWidth, _bottom.Height));
            // Tool buttons start 2 px beyond the corner, and each moves X back by 4 plus its width
            // before it is arranged. For width 100, height 50 and two 17 px tools, the last added
            // lands at X=81 and the first at X=60, both at Y=52.
            Rect workRect = new Rect(fullWidth + 2, fullHeight + 2, 0, 0);
            Thumb tool;
            for (Int32 i = _toolThumbs.Count - 1; i >= 0; --i) {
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
        /// A null argument leaves that dimension untouched, which lets the side thumbs change one
        /// axis only; values are written as local Width and Height.
        /// </summary>
        private void SetElementSize(Double? width, Double? height) {
            if (width != null) AdornedElement.SetValue(FrameworkElement.WidthProperty, (Double)width);
            if (height != null) AdornedElement.SetValue(FrameworkElement.HeightProperty, (Double)height);
        }

        /// <summary>
        /// The horizontal change is negated for right-to-left elements; vertical changes are used
        /// as given.
        /// </summary>
        private Double GetHorizontalDeltaChange(DragDeltaEventArgs args) {
            return (AdornedElement as FrameworkElement).FlowDirection == FlowDirection.RightToLeft
                ? -args.HorizontalChange
                : args.HorizontalChange;
        }

        /// <summary>
        /// New width for a horizontal drag: the right edge follows the grid when snapping is on.
        /// </summary>
        private Double GetNewWidth(FrameworkElement element, Double delta) {
            if (SnapToGrid) {
                // Canvas.Left is NaN when it is not set, so it is taken as 0 and the right edge is
                // measured from the element's origin.
                Double left = Canvas.GetLeft(element);
                if (Double.IsNaN(left)) left = 0;
                // The grid snap receives the current right edge and the raw delta, and the delta
                // it returns replaces the raw one.
                delta = GridLayer.SnapToGrid(left + element.ActualWidth, delta);
            }
            // The result is never below MinWidth and never below 1 px. For ActualWidth 30, delta
            // -50 and MinWidth 0: 30-50 = -20, max with 0 gives 0, and max with 1 gives 1.
            return Math.Max(Math.Max(element.ActualWidth + delta, element.MinWidth), 1);
        }

        /// <summary>
        /// New height for a vertical drag: the bottom edge follows the grid when snapping is on.
        /// </summary>
        private Double GetNewHeight(FrameworkElement element, Double delta) {
            if (SnapToGrid) {
                Double top = Canvas.GetTop(element);
                if (Double.IsNaN(top)) top = 0;
                delta = GridLayer.SnapToGrid(top + element.ActualHeight, delta);
            }
            // Same floor as the width: at least MinHeight and at least 1 px.
            return Math.Max(Math.Max(element.ActualHeight + delta, element.MinHeight), 1);
        }

        #region Event handlers
        private void resizeThumb_PreviewMouseLeftButtonDown(Object sender, MouseButtonEventArgs e) {
            FrameworkElement fe = AdornedElement as FrameworkElement;
            // Reads the local Width and Height, not the actual size, so an auto-sized element
            // records NaN; cancel then returns it to Auto, and the release check compares these
            // same values.
            _lastSize = new Size(fe.Width, fe.Height);
            IsResizing = true;
        }

        private void resizeThumb_PreviewMouseLeftButtonUp(Object sender, MouseButtonEventArgs e) {
            FrameworkElement fe = AdornedElement as FrameworkElement;
            // Equals is used because NaN == NaN is false, so with == an untouched auto-sized
            // element would look changed. A click without a drag raises nothing.
            if (IsResizing && !(_lastSize.Width.Equals(fe.Width) && _lastSize.Height.Equals(fe.Height)))
                FireFinalSizeChanged();
            IsResizing = false;
        }

        private void thumbBottomRight_DragDelta(Object sender, DragDeltaEventArgs args) {
            FrameworkElement adornedElement = AdornedElement as FrameworkElement;
            // Drags that began without the preview press, or that CancelResize stopped, are
            // ignored.
            if (adornedElement == null || !IsResizing)
                return;

            // Both sizes are computed from the current actual size on each event, so each delta is
            // applied on top of the previous one.
            SetElementSize(GetNewWidth(adornedElement, GetHorizontalDeltaChange(args)), GetNewHeight(adornedElement, args.VerticalChange));
        }

        private void thumbRight_DragDelta(Object sender, DragDeltaEventArgs args) {
            FrameworkElement adornedElement = AdornedElement as FrameworkElement;
            if (adornedElement == null || !IsResizing)
                return;

            SetElementSize(GetNewWidth(adornedElement, GetHorizontalDeltaChange(args)), null);
        }

        private void thumbBottom_DragDelta(Object sender, DragDeltaEventArgs args) {
            FrameworkElement adornedElement = AdornedElement as FrameworkElement;
            if (adornedElement == null || !IsResizing)
                return;

            SetElementSize(null, GetNewHeight(adornedElement, args.VerticalChange));
        }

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
