/*
 * Draws a selection frame around a designer element: a stroked rectangle slightly larger than the
 * element, plus an AdornerInfo text panel in its top-left corner. The frame's stroke switches
 * between two brushes according to IsSelected. A shared glow effect marks highlighting, and copy
 * mode fills the frame with a faded live image of the element. LeftOffset, TopOffset and SetOffset
 * shift the whole adorner through an extra translation added in GetDesiredTransform, then ask the
 * parent AdornerLayer to redraw. The info panel appears when the mouse enters the element, but
 * only after SetInfoText has supplied non-empty text, and hides when it leaves.
 */
using Calrerix.XAML.Designer.Editors.Resources;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;

namespace Calrerix.XAML.Designer.Editors.Adorners
{
    /// <summary>
    /// Базовый адорнер для выделения объекта в дизайнере.
    /// </summary>
    class SelectAdorner : Adorner
    {
        /// <summary>
        /// One effect shared by all instances; zero shadow depth makes the 18-pixel blur surround
        /// the element evenly instead of falling to one side.
        /// </summary>
        static DropShadowEffect _hilightEffect;        

        /// <summary>
        /// Loaded once in the static constructor and copied into each instance's _borderBrush and
        /// _selectedBorderBrush as their starting values.
        /// </summary>
        protected static Brush _brushBorder;
        protected static Brush _brushSelected;
        
        /// <summary>
        /// Decides which of the two per-instance brushes is currently on _main.Stroke.
        /// </summary>
        private bool _isSelected;
        private bool _isHilighted;

        private Brush _borderBrush;
        private Brush _selectedBorderBrush;
        
        /// <summary>
        /// Pixel offsets applied as a TranslateTransform in GetDesiredTransform.
        /// </summary>
        protected double _leftOffset;
        protected double _topOffset;
        
        protected bool _isCopyMode;
        
        protected AdornerInfo _infoCtrl;
        /// <summary>
        /// Set by SetInfoText and checked on mouse enter to decide whether the info panel may be
        /// shown.
        /// </summary>
        protected bool _showInfo;

        private Rectangle _main;
        /// <summary>
        /// The order gives the GetVisualChild indices: the frame at 0 is drawn first and the info
        /// panel at 1 is drawn over it.
        /// </summary>
        protected VisualCollection _visualChildren;


        static SelectAdorner()
        {
            _brushSelected = ResourceHelper.Default.GetBrush("SelectedAdornerBorderBrush");
            _brushBorder = ResourceHelper.Default.GetBrush("AdornerBorderBrush");

            _hilightEffect = new DropShadowEffect();
            _hilightEffect.Color = System.Windows.Media.Color.FromRgb(163, 0, 234);
            _hilightEffect.ShadowDepth = 0;
            _hilightEffect.BlurRadius = 18;
            _hilightEffect.Direction = 0;
        }

        public SelectAdorner(UIElement adornedElement) : base(adornedElement)
        {
            _leftOffset = 0.0;
            _topOffset = 0.0;

            _borderBrush = _brushBorder;
            _selectedBorderBrush = _brushSelected;
            // With a 2-pixel stroke and bounds inflated by one pixel in ArrangeOverride, a 100x40
            // element gets a frame arranged at (-1,-1) with size 102x42.
            _main = new Rectangle { Stroke = _borderBrush, StrokeThickness = 2 };
            _infoCtrl = new AdornerInfo { Visibility = Visibility.Hidden };

            _visualChildren = new VisualCollection(this) { _main, _infoCtrl };

            // Hovering over the adorned element, not the adorner, shows and hides the info panel.
            adornedElement.MouseEnter += SelectAdorner_PreviewMouseEnter;
            adornedElement.MouseLeave += SelectAdorner_PreviewMouseLeave;
        }
        
        public Brush BorderBrush
        {
            get { return _borderBrush; }
            // Repaints only while unselected; a selected frame keeps its selected brush and picks
            // up the new one when IsSelected turns false.
            set
            {
                _borderBrush = value;
                if (!_isSelected)
                    _main.Stroke = value;
            }
        }

        public Brush SelectedBorderBrush
        {
            get { return _selectedBorderBrush; }
            set
            {
                _selectedBorderBrush = value;
                if (_isSelected)
                    _main.Stroke = value;
            }
        }

        public bool IsSelected
        {
            get { return  _isSelected; }
            set
            {
                // Reassigns the stroke only on a real change; the brush is chosen from the current
                // per-instance values.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    _main.Stroke = value ? _selectedBorderBrush : _borderBrush;
                }
            }
        }

        /// <summary>
        /// Выделять виджет под указателем.
        /// </summary>
        public bool IsHilighted
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return _isHilighted; }
            set
            {
                if (_isHilighted != value)
                {
                    // The effect goes on the adorner itself, so the glow wraps both the frame and
                    // the info panel.
                    Effect = value ? _hilightEffect : null;
                    _isHilighted = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets left offset (in pixels, relative to the adorned element) of its visual representation.
        /// </summary>
        public double LeftOffset
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return _leftOffset; }
            set
            {
                _leftOffset = value;
                // Stores the value first so the redraw requested by UpdatePosition picks it up in
                // GetDesiredTransform.
                UpdatePosition();
            }
        }

        /// <summary>
        /// Gets or sets top offset (in pixels, relative to the adorned element) of its visual representation.
        /// </summary>
        public double TopOffset
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return _topOffset; }
            set
            {
                _topOffset = value;
                UpdatePosition();
            }
        }

        public bool IsCopyMode
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return _isCopyMode; }
            set
            {
                _isCopyMode = value;
                // если включится режим копирования, то отобразиться точная копия выделяемого объекта

                if (value)
                {
                    // The VisualBrush renders the adorned element live, so the frame shows its
                    // current look at 65% opacity.
                    var visual = new VisualBrush(AdornedElement) { Opacity = 0.65 };
                    _main.Fill = visual;
                }
                else
                {
                    _main.Fill = null;
                }
            }
        }

        protected override int VisualChildrenCount
        {
            get { return _visualChildren.Count; }
        }

        public void SetOffset(double left, double top)
        {
            _leftOffset = left;
            _topOffset = top;
            UpdatePosition();
        }

        public void SetInfoText(System.Collections.Generic.IEnumerable<string> textInfo)
        {
            _infoCtrl.SetInfoText(textInfo);
            // A null or empty sequence keeps the panel from appearing on the next mouse enter. A
            // panel that is already visible stays visible until the mouse leaves.
            _showInfo = (textInfo != null && textInfo.Count() > 0);
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            // The base transform comes first and the translation is appended, so an offset of (10,
            // -5) moves the adorner 10 pixels right and 5 pixels up from where it would otherwise
            // be placed.
            GeneralTransformGroup result = new GeneralTransformGroup
            {
                Children = { base.GetDesiredTransform(transform) }
            };

            TranslateTransform translate = new TranslateTransform(_leftOffset, _topOffset);
            result.Children.Add(translate);
            return result;
        }

        protected override Visual GetVisualChild(int index)
        {
            return _visualChildren[index];
        }

        protected override Size MeasureOverride(Size constraint)
        {
            Size size = base.MeasureOverride(constraint);
            // Measures the info panel so its DesiredSize is ready for ArrangeOverride; the
            // adorner's own size comes from the base measure.
            _infoCtrl.Measure(constraint);
            return size;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            
            // The frame follows the adorned element's RenderSize, not finalSize, and is grown by
            // one pixel on every side.
            Rect bounds = new Rect(AdornedElement.RenderSize);
            bounds.Inflate(1, 1);

            _main.Arrange(bounds);

            var infoSize = _infoCtrl.DesiredSize;
            // The info panel sits at its desired size, 8 pixels from the left and 3 pixels from
            // the top of the element.
            _infoCtrl.Arrange(new Rect(8, 3, infoSize.Width, infoSize.Height));


            return finalSize;
        }

        protected bool IsAdornedElementParentRtl()
        {
            // Checks the logical Parent. A parent that is not a FrameworkElement gives false,
            // while the direct cast throws if the adorned element itself is not a
            // FrameworkElement.
            FrameworkElement parent = ((FrameworkElement)AdornedElement)?.Parent as FrameworkElement;
            return parent != null && parent.FlowDirection == FlowDirection.RightToLeft;
        }        

        /// <summary>
        /// Updates rendering of adorner's visual children if current adorner is associated with some other adorner.
        /// </summary>
        private void UpdatePosition()
        {
            // Parent is an AdornerLayer only after the adorner has been added to one. Before that,
            // the offsets are only stored; once it has been added, Update makes the layer query
            // the transform again.
            AdornerLayer adornerLayer = this.Parent as AdornerLayer;
            if (adornerLayer != null)
            {
                adornerLayer.Update(AdornedElement);
            }
        }

        
        private void SelectAdorner_PreviewMouseLeave(object sender, MouseEventArgs e)
        {
            _infoCtrl.Visibility = System.Windows.Visibility.Hidden;
        }

        private void SelectAdorner_PreviewMouseEnter(object sender, MouseEventArgs e)
        {           
            if (_showInfo)
            {
                _infoCtrl.Visibility = System.Windows.Visibility.Visible;
            }
        }
    }
}
