/*
 * Lays out a 3x3 grid in which one SlidePanel child docks to the side named by the attached
 * SlideSide property, with a GridSplitter in the middle row or column for resizing. Adding the
 * panel as a child, or passing it to ShowPanel(SlidePanel), records it and calls PositionPanel.
 * PositionPanel places the panel and splitter in rows or columns and sizes the outer track.
 * ShowPanel(bool) shows or hides the panel and splitter together, and removing the panel as a
 * child hides the splitter. A second, different SlidePanel child is rejected.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using Calrerix.Studio.Core;

namespace Calrerix.Forms.Silverlight.Controls
{
    public class SlidePanelGrid : Grid
    {
        #region dependency properties

        /// <summary>
        /// Attached to the panel with Bottom as default; it is read in PositionPanel, so a later
        /// change takes effect only the next time the panel is positioned.
        /// </summary>
        public static readonly DependencyProperty SlideSideProperty =
            DependencyProperty.RegisterAttached("SlideSide", typeof(Dock), typeof(SlidePanelGrid), new PropertyMetadata(Dock.Bottom));

        /// <summary>
        /// Height in pixels given to a Top or Bottom panel that has no explicit Height of its own;
        /// 240 by default.
        /// </summary>
        public static readonly DependencyProperty DefaultPanelSizeProperty =
            DependencyProperty.Register("DefaultPanelSize", typeof(double), typeof(SlidePanelGrid), new PropertyMetadata(DEFAULT_PANEL_SIZE));

        #endregion dependency properties

        #region static methods

        public static Dock GetSlideSide(UIElement element)
        {
            // A null element is rejected with ArgumentNullException.
            if (element == null) throw new ArgumentNullException("element");
            return (Dock)element.GetValue(SlideSideProperty);
        }

        public static void SetSlideSide(UIElement element, Dock slideSide)
        {
            if (element == null) throw new ArgumentNullException("element");
            element.SetValue(SlideSideProperty, slideSide);
        }

        #endregion static methods

        #region constructor

        /// <summary>
        /// Three columns and three rows, with the middle ones fixed at the splitter thickness, so
        /// the splitter track sits between the panel and the content whichever side is used.
        /// </summary>
        public SlidePanelGrid()
        {
            this.ColumnDefinitions.Add(new ColumnDefinition());
            this.ColumnDefinitions.Add(new ColumnDefinition());
            this.ColumnDefinitions.Add(new ColumnDefinition());

            this.ColumnDefinitions[1].Width = new GridLength(DEFAULT_SPLITTER_SIZE);

            this.RowDefinitions.Add(new RowDefinition());
            this.RowDefinitions.Add(new RowDefinition());
            this.RowDefinitions.Add(new RowDefinition());

            this.RowDefinitions[1].Height = new GridLength(DEFAULT_SPLITTER_SIZE);

            // The splitter starts horizontal with a fixed height and hidden; PositionPanel
            // reorients it, and its visibility follows the panel.
            _splitter = new GridSplitter
            {
                Height = DEFAULT_SPLITTER_SIZE,
                Background = Brushes.Azure,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                BorderBrush = Brushes.DarkGray,
                Visibility = Visibility.Collapsed
            };

            // Adding it here also triggers OnVisualChildrenChanged, where it is ignored because it
            // is not a SlidePanel.
            this.Children.Add(_splitter);
        }

        #endregion constructor

        #region properties

        public double DefaultPanelSize
        {
            get { return (double)this.GetValue(DefaultPanelSizeProperty); }
            set { this.SetValue(DefaultPanelSizeProperty, value); }
        }

        /// <summary>
        /// True only when a panel is recorded and currently Visible; Hidden counts as closed.
        /// </summary>
        public bool IsPanelOpen { get { return ((_panel != null) && (_panel.Visibility == Visibility.Visible)); } }

        #endregion
        #region class fields
        #region constants

        /// <summary>
        /// Splitter thickness and fallback panel size, both in pixels.
        /// </summary>
        private const double DEFAULT_SPLITTER_SIZE = 6;
        private const double DEFAULT_PANEL_SIZE = 240;

        #endregion constants

        #region private fields

        private GridSplitter _splitter;
        private SlidePanel _panel;

        #endregion private fields
        #endregion class fields

        /// <summary>
        /// Tracks the single SlidePanel child as children are added or removed.
        /// </summary>
        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);

            var panel = visualAdded as SlidePanel;

            if (panel != null)
            {
                // A different second SlidePanel throws, but adding the panel already recorded,
                // e.g. after ShowPanel(SlidePanel), is accepted.
                if ((_panel != null) && (_panel != panel))
                {
                    throw new Exception("SlidePanelGrid only supports one SlidePanel child!");
                }
                else
                {
                    _panel = panel;
                    // The splitter copies the panel's current visibility, so a newly added
                    // collapsed panel keeps the splitter hidden.
                    _splitter.Visibility = _panel.Visibility;
                    PositionPanel();
                    // Returns early, so a removal reported in the same call is not examined.
                    return;
                }
            }

            panel = visualRemoved as SlidePanel;

            // Only removing the recorded panel clears it; removing any other child leaves the
            // state alone.
            if ((panel != null) && (panel == _panel))
            {
                _panel = null;
                _splitter.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Does nothing when no panel is recorded; showing also asks for keyboard focus on the
        /// panel.
        /// </summary>
        public void ShowPanel(bool show)
        {
            if (_panel != null)
            {
                if (show)
                {
                    _panel.Visibility = Visibility.Visible;
                    _splitter.Visibility = Visibility.Visible;
                    _panel.Focus();
                }
                else
                {
                    _panel.Visibility = Visibility.Collapsed;
                    _splitter.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Records a panel without adding it to Children or changing its visibility; null hides the
        /// current panel first and then forgets it.
        /// </summary>
        public void ShowPanel(SlidePanel panel)
        {
            if (panel != null)
            {
                _panel = panel;
                PositionPanel();
            }
            else
            {
                ShowPanel(false);
                _panel = null;
            }
        }

        /// <summary>
        /// Puts the panel and splitter in the tracks for the panel's SlideSide and sizes the
        /// panel's outer track, while the opposite outer track takes the remaining space as 1*.
        /// </summary>
        private void PositionPanel()
        {
            if (_panel == null) return;

            double size = DefaultPanelSize;
            var panelSize = new GridLength(0, GridUnitType.Auto);
            var middleSize = new GridLength(1, GridUnitType.Star);

            var side = GetSlideSide(_panel);

            // Stretch panel in alighned direction
            _panel.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            _panel.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;

            switch (side)
            {
                case Dock.Top:

                    // Use existing sizing for Width OR Height ONLY
                    if (!double.IsNaN(_panel.Height)) { size = _panel.Height; }
                    // e.g. a panel with Height 150 gets a 150-pixel first row, and one with no
                    // Height gets DefaultPanelSize, 240 by default.
                    RowDefinitions[0].Height = new GridLength(size);
                    RowDefinitions[2].Height = middleSize;
                    Grid.SetColumn(_panel, 0);
                    Grid.SetColumnSpan(_panel, 3);
                    Grid.SetRow(_panel, 0);
                    Grid.SetColumn(_splitter, 0);
                    Grid.SetColumnSpan(_splitter, 3);
                    Grid.SetRow(_splitter, 1);
                    Grid.SetColumnSpan(_splitter, 3);
                    _splitter.Cursor = Cursors.SizeNS;
                    _splitter.BorderThickness = new Thickness(0, 1, 0, 1);

                    break;

                case Dock.Bottom:

                    // Use existing sizing for Width OR Height ONLY
                    if (!double.IsNaN(_panel.Height)) { size = _panel.Height; }
                    // Mirror of Top: the panel takes the last row and the first row stretches.
                    RowDefinitions[2].Height = new GridLength(size);
                    RowDefinitions[0].Height = middleSize;
                    Grid.SetColumn(_panel, 0);
                    Grid.SetColumnSpan(_panel, 3);
                    Grid.SetRow(_panel, 2);
                    Grid.SetColumn(_splitter, 0);
                    Grid.SetColumnSpan(_splitter, 3);
                    Grid.SetRow(_splitter, 1);
                    Grid.SetColumnSpan(_splitter, 3);
                    _splitter.Cursor = Cursors.SizeNS;
                    _splitter.BorderThickness = new Thickness(0, 1, 0, 1);

                    break;

                case Dock.Left:

                    // Side panels get an Auto column, so the panel's own width decides the column
                    // and DefaultPanelSize is not used.
                    ColumnDefinitions[0].Width = panelSize;
                    ColumnDefinitions[2].Width = middleSize;
                    Grid.SetColumn(_panel, 0);
                    Grid.SetRow(_panel, 0);
                    Grid.SetRowSpan(_panel, 3);
                    Grid.SetColumn(_splitter, 1);
                    Grid.SetRow(_splitter, 0);
                    Grid.SetRowSpan(_splitter, 3);
                    Grid.SetColumnSpan(_splitter, 1);
                    // Clears the fixed height set in the constructor so the vertical splitter
                    // fills all three rows.
                    _splitter.Height = double.NaN;
                    _splitter.Cursor = Cursors.SizeWE;
                    _splitter.BorderThickness = new Thickness(1, 0, 1, 0);

                    break;

                case Dock.Right:

                    // Mirror of Left, with the panel in the last column.
                    ColumnDefinitions[2].Width = panelSize;
                    ColumnDefinitions[0].Width = middleSize;
                    Grid.SetColumn(_panel, 2);
                    Grid.SetRow(_panel, 0);
                    Grid.SetRowSpan(_panel, 3);
                    Grid.SetColumn(_splitter, 1);
                    Grid.SetRow(_splitter, 0);
                    Grid.SetRowSpan(_splitter, 3);
                    Grid.SetColumnSpan(_splitter, 1);
                    _splitter.Height = double.NaN;
                    _splitter.Cursor = Cursors.SizeWE;
                    _splitter.BorderThickness = new Thickness(1, 0, 1, 0);

                    break;
            }

            _splitter.Visibility = _panel.Visibility;
            // Explicit Width and Height are cleared after being read so the grid track governs the
            // size; a later Top or Bottom call therefore falls back to DefaultPanelSize unless
            // Height is set again.
            _panel.ClearValue(WidthProperty);
            _panel.ClearValue(HeightProperty);
        }

        /// <summary>
        /// Follows Parent links up to the outermost FrameworkElement and returns it.
        /// </summary>
        private FrameworkElement FindTopParent()
        {
            FrameworkElement parent = Parent as FrameworkElement;
            while (parent.Parent != null)
            {
                parent = parent.Parent as FrameworkElement;
            }
            return parent;
        }
    }
}
