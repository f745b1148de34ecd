/*
 * Lays out design-surface children in a flow inside a 15-unit margin band: ordinary elements sit
 * side by side in lines that wrap when the width runs out, while ArrangeOverride gives each nested
 * DivPanel a row of its own with a MARGIN_SIZE gap above and below. MeasureOverride and
 * ArrangeOverride walk InternalChildren with the same line rules, and ArrangeLine places each
 * finished line. OnRender paints the margin band and, when there are no children, a dashed drop
 * hint. A top-level panel subscribes to SizeChanged on the ScrollViewer that
 * VisualTreeWalker.FindParent returns for it, and reads that viewport width when measured with
 * infinite width. Nested panels skip this and use the width their parent measures them with.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;

namespace Calrerix.Forms.Silverlight.Controls
{
    public class DivPanel : Panel
    {
        /// <summary>
        /// Overrides the defaults for all DivPanels and builds drawing resources that every
        /// instance shares. The transparent background lets empty areas of the panel receive mouse
        /// hit tests.
        /// </summary>
        static DivPanel()
        {
            BackgroundProperty.OverrideMetadata(typeof(DivPanel), new FrameworkPropertyMetadata(Brushes.Transparent));
            HorizontalAlignmentProperty.OverrideMetadata(typeof(DivPanel), new FrameworkPropertyMetadata(HorizontalAlignment.Stretch));
            VerticalAlignmentProperty.OverrideMetadata(typeof(DivPanel), new FrameworkPropertyMetadata(VerticalAlignment.Top));
            // One FormattedText is shared by all instances, so OnRender has to set its size limits
            // and DPI before each draw.
            _emptyDivText = new FormattedText("Drop controls here...",
                                              System.Globalization.CultureInfo.InvariantCulture,
                                              FlowDirection.LeftToRight,
                                              new Typeface(new FontFamily("Segoe UI"), FontStyles.Italic, FontWeights.Normal, FontStretches.Expanded),
                                              12,
                                              Brushes.Silver,
                                              1)
                            {TextAlignment = TextAlignment.Center, LineHeight = 12};
            _penEmptyDivText = new Pen(Brushes.Silver, 2) {DashStyle = new DashStyle(new[] {2d}, 1)};
            // The pen is MARGIN_SIZE thick, and OnRender strokes it along a rectangle inset by
            // half that, 7.5. The stroke therefore covers exactly the 0 to 15 band on each side
            // that layout reserves as margin.
            _penPadding = new Pen(new SolidColorBrush(Color.FromArgb(64, 224, 224, 208)), MARGIN_SIZE);
            _piVisualOffset = typeof(UIElement).GetProperty("VisualOffset", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        }

        public DivPanel()
            : base()
        {
            // These are set as local values as well as through metadata, so they take precedence
            // over values coming from a style.
            VerticalAlignment = VerticalAlignment.Top;
            HorizontalAlignment = HorizontalAlignment.Stretch;

            // The ScrollViewer lookup is repeated once the panel is loaded into the full tree, and
            // the handler detaches itself after that single run.
            Loaded += DivPanel_Loaded;
        }

        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
            // OnRender draws the empty hint only when there are no children, so a repaint and
            // layout pass are forced whenever the count lands on 0 or 1, as in going from 1 to 0
            // or from 0 to 1.
            if (InternalChildren.Count <= 1)
            {
                InvalidateVisual();
                UpdateLayout();
            }
        }

        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
            // A new parent can mean a different ancestor ScrollViewer, so the subscription is
            // rebuilt on every parent change.
            HookParentScrollBarResize();
        }

        private void DivPanel_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= DivPanel_Loaded;
            HookParentScrollBarResize();
            // The measure is redone only when a ScrollViewer was found, because MeasureOverride's
            // infinite-width fallback reads its viewport width.
            if (_parentSV != null)
            {
                InvalidateMeasure();
                UpdateLayout();
            }
        }

        private void _parentSV_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // If a measure is already pending, the coming layout pass reads the new viewport width
            // anyway, so no extra invalidation is made.
            if (IsMeasureValid)
            {
                InvalidateMeasure();
                UpdateLayout();
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            // When CustomRendering is true, neither the padding band nor the empty hint is drawn.
            if (!CustomRendering)
            {
                //Draw padding drag area
                Rect rect = new Rect(RenderSize);
                rect.Inflate(-7.5, -7.5);
                dc.DrawRectangle(null, _penPadding, rect);

                //Draw "empty edit panel" hint
                if (InternalChildren.Count == 0 || (InternalChildren.Count == 1 && InternalChildren[0] == null))
                {
                    // The hint box sits 10 units in from the top-left corner and never shrinks
                    // below 20 by 20. With ActualWidth 50 it is 30 wide; with ActualWidth 25 it is
                    // clamped to 20.
                    rect = new Rect(10, 10, Math.Max(ActualWidth - 20, 20), Math.Max(ActualHeight - 20, 20));
                    dc.DrawRoundedRectangle(null, _penEmptyDivText, rect, 4, 4);
                    rect.Inflate(-3, -3);

                    // These limits are reassigned on every call because the static text object is
                    // shared with every other DivPanel.
                    _emptyDivText.MaxTextWidth = rect.Width;
                    _emptyDivText.MaxTextHeight = rect.Height;
                    _emptyDivText.PixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;

                    Point pos = rect.TopLeft;
                    // This centres the text vertically. With ActualHeight 50 the box is 30 high
                    // and, after the inset, starts at y 13 with height 24; text 12 high is drawn
                    // at y 13 + 6 = 19.
                    pos.Y += (rect.Height - _emptyDivText.Height) / 2;
                    dc.DrawText(_emptyDivText, pos);
                }
            }
        }

        /// <summary>
        /// Heights are summed the same way ArrangeOverride places children, starting from
        /// MARGIN_SIZE_2 for the top and bottom margins. The returned width is the available width,
        /// not the widest child.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            double w = constraint.Width;
            double h = constraint.Height;

            // An unbounded host gives infinite width, so the viewport or form container width
            // minus a vertical scroll bar is used instead.
            if (double.IsPositiveInfinity(w))
            {
                w = GetParentScrollBarWidth();
            }

            // A nested panel gives up the two margins of the width its parent offered, so 300
            // becomes 270.
            if (Parent is DivPanel)
            {
                w -= MARGIN_SIZE_2;
            }

            // The width is clamped to MaxWidth and to zero, so 10 - 30 becomes 0.
            w = Math.Max(0, Math.Min(MaxWidth, w));

            Size ret = new Size(w, MARGIN_SIZE_2);

            double lineH = 0;
            double lineW = 0;

            UIElementCollection controls = InternalChildren;
            bool isDiv, prevIsDiv = false;

            for (int i = 0, cnt = controls.Count; i < cnt; i++)
            {
                UIElement ctl = controls[i];

                if (ctl != null)
                {
                    isDiv = ctl is DivPanel;

                    // A child that follows a DivPanel starts below a MARGIN_SIZE gap.
                    if (prevIsDiv)
                    {
                        ret.Height += MARGIN_SIZE;
                    }

                    // DivPanel children are offered the full width. Other children get only what
                    // remains on the current line after both margins, so w 300 with 100 already
                    // used leaves 170.
                    Size patentSize = new Size(isDiv ? w : Math.Max(0, w - lineW - MARGIN_SIZE_2), h);

                    ctl.Measure(patentSize);
                    patentSize = ctl.DesiredSize;

                    // A child stays on the current line only if both margins still fit. With w
                    // 300, lineW 100 and a 200-wide child, 300 is not below 270, so the child
                    // wraps. A DivPanel child that passes this test is counted in the line like
                    // any other child.
                    if (patentSize.Width + lineW < w - MARGIN_SIZE_2)
                    {
                        lineH = Math.Max(lineH, patentSize.Height);
                        lineW += patentSize.Width;
                    }
                    else if (isDiv)
                    {
                        // A DivPanel that does not fit closes the current line and adds its own
                        // height. The gap before it is added only when a non-DivPanel preceded it,
                        // because a preceding DivPanel has already added its gap.
                        ret.Height += lineH + patentSize.Height;
                        if (i > 0 && !prevIsDiv)
                        {
                            ret.Height += MARGIN_SIZE;
                        }
                        lineW = 0;
                        lineH = 0;
                    }
                    else
                    {
                        ctl.Measure(new Size(Math.Max(0, w - MARGIN_SIZE_2), h));
                        patentSize = ctl.DesiredSize;

                        ret.Height += lineH;
                        lineW = patentSize.Width;
                        lineH = patentSize.Height;
                    }

                    prevIsDiv = isDiv;
                }
            }

            ret.Height += lineH; //Last line

            // Only a panel with no entries at all is raised to at least 50 by 50, so a 0-wide
            // measure reports 50 wide.
            if (controls.Count == 0)
            {
                if (ret.Width < MIN_EMPTY_SIZE) ret.Width = MIN_EMPTY_SIZE;
                if (ret.Height < MIN_EMPTY_SIZE) ret.Height = MIN_EMPTY_SIZE;
            }

            // Under a hooked ScrollViewer the reported width is 3 less, so 300 becomes 297. Widths
            // below 3 are left as they are, so the result never goes negative.
            if (_parentSV != null && ret.Width >= 3)
            {
                ret.Width -= 3;
            }

            return ret;
        }

        /// <summary>
        /// Walks the children while tracking the current line's start index, left edge and height,
        /// and hands each completed line to ArrangeLine. Null and Collapsed children are skipped
        /// here, but a Collapsed child inside a line's index range is still arranged by
        /// ArrangeLine.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            int lineStart = 0;
            bool prevIsDiv = false;
            double left = MARGIN_SIZE;
            double top = MARGIN_SIZE;
            double lineH = 0;

            UIElementCollection controls = InternalChildren;

            Size innerSize = finalSize.Reduce(MARGIN_SIZE_2, MARGIN_SIZE_2);

            for (int i = 0, cnt = controls.Count; i < cnt; i++)
            {
                UIElement ctl = controls[i];

                if (ctl != null && ctl.Visibility != Visibility.Collapsed)
                {
                    Size elementSize = ctl.DesiredSize;

                    bool isDiv = ctl is DivPanel;

                    if (prevIsDiv)
                    {
                        top += MARGIN_SIZE;
                    }

                    // A child wraps when its right edge would pass innerSize.Width + MARGIN_SIZE.
                    // With inner width 270, left 115 and a 200-wide child, 315 > 285, so it wraps.
                    if (elementSize.Width + left > innerSize.Width + MARGIN_SIZE || isDiv)
                    {
                        if (isDiv)
                        {
                            // A DivPanel first flushes the pending line, then is placed at the
                            // left margin below it at its desired size. lineStart moves past the
                            // DivPanel so the next line begins after it.
                            ArrangeLine(top, lineH, lineStart, i);
                            top += lineH;
                            if (i > 0 && !prevIsDiv)
                            {
                                top += MARGIN_SIZE;
                            }
                            ctl.Arrange(new Rect(MARGIN_SIZE, top, elementSize.Width, elementSize.Height));
                            top += elementSize.Height;

                            left = MARGIN_SIZE;
                            lineH = 0;
                            lineStart = i + 1;
                        }
                        else
                        {
                            // An ordinary child that overflows flushes the line built so far and
                            // starts a new line with itself as the first element. If that line is
                            // still empty, the flush arranges nothing.
                            ArrangeLine(top, lineH, lineStart, i);
                            left = MARGIN_SIZE + elementSize.Width;
                            top += lineH + (isDiv && i > 0 ? MARGIN_SIZE : 0);
                            lineH = elementSize.Height;
                            lineStart = i;
                        }
                    }
                    else
                    {
                        // The line grows to its tallest child, and ArrangeLine later gives every
                        // child in the line that height.
                        double childBounds = elementSize.Height;
                        left += elementSize.Width;

                        if (childBounds > lineH)
                        {
                            lineH = childBounds;
                        }
                    }

                    prevIsDiv = isDiv;
                }
            }

            // Places the line that is still open. lineStart equals Count when the last child was a
            // DivPanel, so nothing remains.
            if (lineStart < controls.Count)
            {
                ArrangeLine(top, lineH, lineStart, controls.Count);
            }

            return finalSize;
        }

        /// <summary>
        /// Places children from start to end - 1 left to right from x = MARGIN_SIZE, each at its
        /// desired width and at the shared line height. Widths 100 and 200 at y 15 give rectangles
        /// at x 15 and x 115.
        /// </summary>
        private bool ArrangeLine(double y, double lineH, int start, int end)
        {
            bool arrangedDiv = false;
            double pos = MARGIN_SIZE;
            double w;

            UIElementCollection controls = InternalChildren;

            for (int i = start; i < end; i++)
            {
                UIElement child = controls[i];

                if (child != null)
                {
                    if (child is DivPanel) arrangedDiv = true;

                    w = child.DesiredSize.Width;
                    Rect bounds = new Rect(pos, y, w, lineH);

                    child.Arrange(bounds);
                    pos += w;
                }
            }

            return arrangedDiv;
        }

        /// <summary>
        /// The old subscription is always dropped first, so repeated calls leave no duplicate
        /// handler and no stale viewer. Only a panel whose logical parent is not a DivPanel looks
        /// for a ScrollViewer, so nested panels never subscribe.
        /// </summary>
        private void HookParentScrollBarResize()
        {
            if (_parentSV != null)
            {
                _parentSV.SizeChanged -= _parentSV_SizeChanged;
                _parentSV = null;
            }

            if (!(Parent is DivPanel))
            {
                _parentSV = VisualTreeWalker.FindParent<ScrollViewer>(this);
                if (_parentSV != null)
                {
                    _parentSV.SizeChanged += _parentSV_SizeChanged;
                }
            }
        }

        /// <summary>
        /// A viewport of 800 with a 17-wide vertical scroll bar yields 783. Without a hooked
        /// ScrollViewer, the form container's ActualWidth is reduced the same way, and 0 is
        /// returned when neither is found.
        /// </summary>
        private double GetParentScrollBarWidth()
        {
            if (_parentSV != null)
            {
                return _parentSV.ViewportWidth - SystemParameters.VerticalScrollBarWidth;
            }

            NDFormPagesContainer fc = VisualTreeWalker.FindFormContainer(this);

            if (fc == null) return 0;
            return fc.ActualWidth - SystemParameters.VerticalScrollBarWidth;
        }

        private static bool DoubleGreaterThan(double d1, double d2)
        {
            return d1 >= d2 && !DoubleAreClose(d1, d2);
        }

        private static bool DoubleAreClose(double value1, double value2)
        {
            if (value1 == value2)
            {
                return true;
            }
            double eps = (Math.Abs(value1) + Math.Abs(value2) + 10.0) * 2.2204460492503131E-16;
            double dif = value1 - value2;
            return (-eps < dif) && (eps > dif);
        }

        private static readonly FormattedText _emptyDivText;
        private static readonly Pen _penEmptyDivText;
        private static readonly Pen _penPadding;
        private const double MARGIN_SIZE = 15.0;
        /// <summary>
        /// MARGIN_SIZE_2 is the two side margins together: left plus right, or top plus bottom.
        /// </summary>
        private const double MARGIN_SIZE_2 = 30.0;
        private const double MIN_EMPTY_SIZE = 50.0;
        private static System.Reflection.PropertyInfo _piVisualOffset;
        /// <summary>
        /// Assigned only by HookParentScrollBarResize, and non-null only on a top-level panel that
        /// found a ScrollViewer.
        /// </summary>
        private System.Windows.Controls.ScrollViewer _parentSV;
        protected bool CustomRendering;
    }
}
