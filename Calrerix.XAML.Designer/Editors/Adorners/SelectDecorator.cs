/*
 * Marks a designer element's selection with a separate FrameworkElement placed next to it on a
 * Canvas rather than in an adorner layer. It copies the element's Canvas.Left/Top, optionally
 * shifted by SetOffset, and draws a 2-pixel border whose stroke switches between a plain and a
 * selected brush; both can be replaced per instance. Update re-syncs the position and is also run
 * on Loaded. Width/Height follow the element on each SizeChanged. A hover info panel appears only
 * after SetInfoText or ShowInfo has enabled it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Calrerix.XAML.Designer.Editors.Resources;
using Calrerix.Forms.Silverlight.Controls;
using System.Windows.Media.Effects;
using System.Windows.Input;

namespace Calrerix.XAML.Designer.Editors.Adorners {
    /// <summary>
    /// Adorner decorator class. 
    /// It is used to show a rectangle around the specified control, to indicate the control selection.
    /// </summary>
    internal class SelectDecorator : FrameworkElement {

        #region Private fields
        /// <summary>
        /// Static, so every highlighted decorator shares one effect instance.
        /// </summary>
        private static DropShadowEffect _hilightEffect;
        private static Brush _brushBorder;
        private static Brush _brushSelected;
        /// <summary>
        /// Field initializers run after the static constructor, so each instance starts with the
        /// resource brushes.
        /// </summary>
        private Brush _borderBrush = _brushBorder;
        private Brush _selectedBorderBrush = _brushSelected;
        protected FrameworkElement _decoratedElement;
        private Boolean _isSelected;
        private Boolean _isHilighted;
        protected Double _leftOffset;
        protected Double _topOffset;
        protected Boolean _isCopyMode;
        protected AdornerInfo _infoCtrl;
        protected Boolean _showInfo;
        private Rectangle _main;
        protected VisualCollection _visualChildren;
        #endregion

        static SelectDecorator() {
            _brushSelected = ResourceHelper.Default.GetBrush("SelectedAdornerBorderBrush");

            _brushBorder = ResourceHelper.Default.GetBrush("AdornerBorderBrush");

            _hilightEffect = new DropShadowEffect();
            _hilightEffect.Color = Color.FromRgb(131, 0, 154);
            _hilightEffect.ShadowDepth = 0;
            _hilightEffect.BlurRadius = 18;
            _hilightEffect.Direction = 0;
        }

        #region Constructor
        /// <param name="decoratedElement">Element to be decorated.</param>
        public SelectDecorator(FrameworkElement decoratedElement) {
            // A null element throws ArgumentNullException before any handler is attached.
            _decoratedElement = decoratedElement ?? throw new ArgumentNullException("decoratedElement");
            _isSelected = false;
            _visualChildren = new VisualCollection(this);

            _leftOffset = 0;
            _topOffset = 0;
            _decoratedElement.MouseEnter += new MouseEventHandler(SelectAdorner_PreviewMouseEnter);
            _decoratedElement.MouseLeave += new MouseEventHandler(SelectAdorner_PreviewMouseLeave);
            _decoratedElement.SizeChanged += new SizeChangedEventHandler(DecoratedElement_SizeChanged);

            // Canvas.GetLeft/GetTop return NaN when the element has no Canvas position, and that
            // NaN is copied as is.
            Canvas.SetLeft(this, Canvas.GetLeft(_decoratedElement));
            Canvas.SetTop(this, Canvas.GetTop(_decoratedElement));

            _main = new Rectangle();
            _main.Stroke = _borderBrush;
            _main.StrokeThickness = 2;
            _visualChildren.Add(_main);
            // Starts Hidden; MouseLeave later switches it to Collapsed.
            _infoCtrl = new AdornerInfo {
                Visibility = Visibility.Hidden
            };
            _visualChildren.Add(_infoCtrl);
            _showInfo = false;

            HorizontalAlignment = HorizontalAlignment.Left;
            VerticalAlignment = VerticalAlignment.Top;

            Loaded += new RoutedEventHandler(SelectDecorator_Loaded);
        }

        /// <summary>
        /// Re-copies the element's Canvas position without adding LeftOffset/TopOffset, then
        /// requests a new measure and arrange.
        /// </summary>
        internal void Update() {
            Canvas.SetLeft(this, Canvas.GetLeft(_decoratedElement));
            Canvas.SetTop(this, Canvas.GetTop(_decoratedElement));
            InvalidateMeasure();
            InvalidateArrange();
        }
        #endregion

        #region Event handling
        private void SelectDecorator_Loaded(Object sender, RoutedEventArgs e) {
            Update();
        }

        private void SelectAdorner_PreviewMouseLeave(Object sender, MouseEventArgs e) {
            _infoCtrl.Visibility = Visibility.Collapsed;
            InvalidateVisual();
        }

        private void SelectAdorner_PreviewMouseEnter(Object sender, MouseEventArgs e) {
            if(_showInfo) {
                _infoCtrl.Visibility = Visibility.Visible;
                InvalidateVisual();
            }
        }

        private void DecoratedElement_SizeChanged(Object sender, SizeChangedEventArgs e) {
            // Copies the declared Width/Height, not ActualWidth/ActualHeight, so an element
            // without an explicit size passes NaN on.
            Width = _decoratedElement.Width;
            Height = _decoratedElement.Height;
        }
        #endregion

        #region Properties
        public UIElement DecoratedElement {
            get { return _decoratedElement; }
        }

        public Brush BorderBrush {
            get { return _borderBrush; }
            set {
                // Applied at once only while unselected; otherwise it is stored and used when
                // IsSelected turns false.
                _borderBrush = value;
                if(!_isSelected) {
                    _main.Stroke = value;
                }
            }
        }

        public Brush SelectedBorderBrush {
            get { return _selectedBorderBrush; }
            set {
                // Applied at once only while selected; otherwise it is stored for the next
                // selection.
                _selectedBorderBrush = value;
                if(_isSelected) {
                    _main.Stroke = value;
                }
            }
        }

        /// <summary>
        /// Current object is selected.
        /// </summary>
        public Boolean IsSelected {
            get { return _isSelected; }
            set {
                if(_isSelected != value) {
                    _isSelected = value;
                    _main.Stroke = value ? _selectedBorderBrush : _borderBrush;
                }
            }
        }

        public Boolean IsHilighted {
            [System.Diagnostics.DebuggerStepThrough]
            get { return _isHilighted; }
            set {
                if(_isHilighted != value) {
                    Effect = value == true ? _hilightEffect : null;
                    _isHilighted = value;
                }
            }
        }

        /// <summary>
        /// Read-only; changed only through SetOffset.
        /// </summary>
        public Double LeftOffset {
            [System.Diagnostics.DebuggerStepThrough]
            get { return _leftOffset; }
        }

        public Double TopOffset {
            [System.Diagnostics.DebuggerStepThrough]
            get { return _topOffset; }
        }

        public Boolean IsCopyMode {
            [System.Diagnostics.DebuggerStepThrough]
            get { return _isCopyMode; }
            set {
                _isCopyMode = value;
                if(value) {
                    VisualBrush adornedElementRectangle = new VisualBrush(_decoratedElement);
                    adornedElementRectangle.Opacity = 0.65;
                    _main.Fill = adornedElementRectangle;
                } else {
                    _main.Fill = null;
                }
            }
        }

        public Boolean ShowInfo {
            [System.Diagnostics.DebuggerStepThrough]
            get { return _showInfo; }
            [System.Diagnostics.DebuggerStepThrough]
            set { _showInfo = value; }
        }
        #endregion

        public void SetOffset(Double offsetX, Double offsetY) {
            // Skipped when both offsets are unchanged. For an element at (50,30), an offset of
            // (10,-5) puts the decorator at (60,25).
            if(offsetX != _leftOffset || offsetY != _topOffset) {
                Canvas.SetLeft(this, offsetX + Canvas.GetLeft(_decoratedElement));
                Canvas.SetTop(this, offsetY + Canvas.GetTop(_decoratedElement));
                _leftOffset = offsetX;
                _topOffset = offsetY;
            }
        }

        public void SetInfoText(IEnumerable<String> textInfo) {
            _infoCtrl.SetInfoText(textInfo);
            // Null or empty text disables the hover panel; Count() enumerates the sequence once.
            _showInfo = textInfo != null && textInfo.Count() > 0;
        }

        protected override Int32 VisualChildrenCount {
            get {
                return _visualChildren.Count;
            }
        }

        protected override Visual GetVisualChild(Int32 index) {
            return _visualChildren[index];
        }

        protected override Size MeasureOverride(Size availableSize) {
            // Bounds the info panel by half the primary screen size, regardless of the space the
            // decorator itself is offered.
            Size size = new Size(SystemParameters.PrimaryScreenWidth / 2, SystemParameters.PrimaryScreenHeight / 2);
            _infoCtrl.Measure(size);
            return base.MeasureOverride(availableSize);
        }

        protected override Size ArrangeOverride(Size finalSize) {
            // Sized from the element's RenderSize and inflated by 1 on each side, so the 2-pixel
            // stroke straddles the element's edge.
            Rect wholeRect = new Rect(_decoratedElement.RenderSize);
            wholeRect.Inflate(1.0, 1.0);
            _main.Arrange(wholeRect);
            // The info panel is arranged only while visible, at a fixed offset of (16,3).
            if(_infoCtrl.IsVisible) {
                Size size = _infoCtrl.DesiredSize;
                _infoCtrl.Arrange(new Rect(16, 3, size.Width, size.Height));
            }
            return finalSize;
        }
    }
}
