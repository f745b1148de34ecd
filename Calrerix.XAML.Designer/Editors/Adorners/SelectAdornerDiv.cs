/*
 * Base adorner that draws a 2-pixel border rectangle around a designer element, an info panel
 * shown on hover and an optional drop-target rectangle. Its brushes and highlight effect are
 * static and loaded from ResourceHelper once. The border's stroke reflects the selected, plain or
 * drag-over state, and its fill shows either a semi-transparent copy-mode preview or a hint that
 * the element is hidden while its parent is visible. Derived adorners append extra visuals through
 * AddChildVisual; they draw above the three base visuals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using Calrerix.XAML.Designer.Editors.Resources;

namespace Calrerix.XAML.Designer.Editors.Adorners {
    /// <summary>
    /// Adorner panel class.
    /// </summary>
    internal class SelectAdornerDiv : Adorner {
        #region Fields
        /// <summary>
        /// Static, so one effect instance is shared by every highlighted adorner.
        /// </summary>
        private static DropShadowEffect _hilightEffect;
        /// <summary>
        /// Border fill used when the element is hidden but its parent is visible.
        /// </summary>
        protected static readonly Brush _brushInvis;
        protected static readonly Brush _brushBorder;
        protected static readonly Brush _brushSelected;
        protected static readonly Brush _brushDragOver;
        protected static readonly Brush _brushDropTarget;
        private Boolean _isSelected;
        private Boolean _isHilighted;
        protected Boolean _isCopyMode;
        /// <summary>
        /// Set by SetInfoText; read on MouseEnter to decide whether the info panel appears.
        /// </summary>
        private Boolean _showInfo;
        protected AdornerInfo _infoCtrl;
        private Rectangle _main;
        private Boolean _isDragOver;
        /// <summary>
        /// Rectangle in adorner coordinates; null keeps the drop-target rectangle collapsed and
        /// unarranged.
        /// </summary>
        private Rect? _rcDropTarget;
        private Rectangle _dropTarget;
        private Boolean _isBorderVisible;
        /// <summary>
        /// Index order is main, info, drop target, then derived visuals; later entries draw on top.
        /// </summary>
        private VisualCollection _visualChildren;
        #endregion

        /// <summary>
        /// Runs once before the first instance, so every adorner shares the same brush objects.
        /// </summary>
        static SelectAdornerDiv() {
            _brushSelected = ResourceHelper.Default.GetBrush("SelectedAdornerBorderBrush");

            _brushBorder = ResourceHelper.Default.GetBrush("AdornerBorderBrush");

            _brushDragOver = ResourceHelper.Default.GetBrush("DragOverAdornerBorderBrush");

            _brushDropTarget = ResourceHelper.Default.GetBrush("DropTargetAdornerBorderBrush");

            _hilightEffect = new DropShadowEffect {
                Color = Color.FromRgb(163, 0, 234),
                ShadowDepth = 0,
                BlurRadius = 18,
                Direction = 0
            };

            _brushInvis = ResourceHelper.Default.GetBrush("InvisibilityHintBrush");
        }

        #region Properties
        public Boolean IsBorderVisible {
            get { return _isBorderVisible; }
            set {
                _isBorderVisible = value;
                // Uses Hidden rather than Collapsed, so the rectangle keeps its layout slot while
                // invisible.
                _main.Visibility = value ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public Boolean IsCopyMode {
            [System.Diagnostics.DebuggerStepThrough]
            get { return _isCopyMode; }
            set {
                _isCopyMode = value;
                if(value) {
                    // A VisualBrush of the adorned element at 65% opacity gives a ghost image
                    // inside the border. Turning copy mode off sets Fill to null, which also
                    // removes any invisibility hint.
                    VisualBrush adornedElementRectangle = new VisualBrush(AdornedElement);
                    adornedElementRectangle.Opacity = 0.65;
                    _main.Fill = adornedElementRectangle;
                } else {
                    _main.Fill = null;
                }
            }
        }

        public Boolean IsDragOverIndicated {
            [System.Diagnostics.DebuggerStepThrough]
            get { return _isDragOver; }
            set {
                // Leaving drag-over restores the selected or plain stroke and clears any
                // drop-target rectangle.
                if(_isDragOver != value) {
                    _isDragOver = value;
                    if(value) _main.Stroke = _brushDragOver;
                    else _main.Stroke = _isSelected ? _brushSelected : _brushBorder;
                    if(!value) SetDropTargetRect(null);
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

        public Boolean IsSelected {
            get { return _isSelected; }
            set {
                if(_isSelected != value) {
                    _isSelected = value;
                    _main.Stroke = value ? _brushSelected : _brushBorder;
                }
            }
        }

        /// <summary>
        /// Null when the adorned element is not a FrameworkElement or has no logical parent.
        /// </summary>
        protected UIElement ParentElement {
            get { return (AdornedElement as FrameworkElement)?.Parent as UIElement; }
        }

        protected override Int32 VisualChildrenCount {
            get {
                return _visualChildren.Count;
            }
        }
        #endregion

        public SelectAdornerDiv(UIElement adornedElement)
            : base(adornedElement) {
            _main = new Rectangle {
                IsHitTestVisible = false,
                Stroke = _brushBorder,
                StrokeThickness = 2
            };

            // Initial hint needs the element not visible and the parent visible (IsVisible); a
            // null parent counts as not visible.
            if(!adornedElement.IsVisible && (ParentElement?.IsVisible ?? false)) _main.Fill = _brushInvis;

            _infoCtrl = new AdornerInfo {
                Visibility = Visibility.Collapsed
            };

            _dropTarget = new Rectangle {
                IsHitTestVisible = false,
                StrokeThickness = 3,
                Stroke = _brushDropTarget,
                Visibility = Visibility.Collapsed
            };

            _visualChildren = new VisualCollection(this) {
                _main,
                _infoCtrl,
                _dropTarget,
            };

            // Hover handlers sit on the adorned element, so entering it shows the info panel when
            // text is set.
            adornedElement.MouseEnter += new MouseEventHandler(SelectAdorner_PreviewMouseEnter);
            adornedElement.MouseLeave += new MouseEventHandler(this.SelectAdorner_PreviewMouseLeave);
            adornedElement.IsVisibleChanged += new DependencyPropertyChangedEventHandler(this.AdornedElement_IsVisibleChanged);
        }

        /// <summary>
        /// A null rectangle collapses the marker. UpdateLayout forces an immediate layout pass, so
        /// ArrangeOverride places the new rectangle right away.
        /// </summary>
        public void SetDropTargetRect(Rect? rect) {
            _dropTarget.Visibility = rect.HasValue ? Visibility.Visible : Visibility.Collapsed;
            _rcDropTarget = rect;
            InvalidateVisual();
            UpdateLayout();
        }

        public void SetInfoText(IEnumerable<String> textInfo) {
            _infoCtrl.SetInfoText(textInfo);
            // Null or empty text prevents the panel from appearing on the next hover; Count()
            // enumerates the sequence once.
            _showInfo = textInfo != null && textInfo.Count() > 0;
        }

        protected void AddChildVisual(Visual child) {
            _visualChildren.Add(child);
        }

        protected override Visual GetVisualChild(Int32 index) {
            return _visualChildren[index];
        }

        /// <summary>
        /// Measures the info panel so its DesiredSize is ready when ArrangeOverride places it.
        /// </summary>
        protected override Size MeasureOverride(Size constraint) {
            Size desiredSize = base.MeasureOverride(constraint);
            _infoCtrl.Measure(constraint);
            return desiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize) {
            // Inflating by 1 on each side turns a 200x100 element into (-1,-1,202,102), so the
            // 2-pixel stroke straddles the element's edge.
            Rect wholeRect = new Rect(finalSize);
            wholeRect.Inflate(1, 1);
            _main.Arrange(wholeRect);
            if(_rcDropTarget != null) _dropTarget.Arrange((Rect)_rcDropTarget);
            Size size = _infoCtrl.DesiredSize;
            // Info panel sits at a fixed offset of (8,3) from the element's top-left corner.
            _infoCtrl.Arrange(new Rect(8, 3, size.Width, size.Height));
            return base.ArrangeOverride(finalSize);
        }

        private void SelectAdorner_PreviewMouseLeave(Object sender, MouseEventArgs e) {
            _infoCtrl.Visibility = Visibility.Collapsed;
        }

        private void SelectAdorner_PreviewMouseEnter(Object sender, MouseEventArgs e) {
            if(this._showInfo) {
                _infoCtrl.Visibility = Visibility.Visible;
            }
        }

        private void AdornedElement_IsVisibleChanged(Object sender, DependencyPropertyChangedEventArgs e) {
            // Becoming visible clears the fill, which also removes a copy-mode preview fill.
            if((Boolean)e.NewValue)
                _main.ClearValue(Rectangle.FillProperty);
            else
                IndicateInvisibility();
        }

        private void IndicateInvisibility() {
            // Unlike the constructor check, this tests the parent's Visibility property and not
            // IsVisible.
            if(ParentElement?.Visibility == Visibility.Visible)
                _main.Fill = _brushInvis;
            else
                _main.ClearValue(Rectangle.FillProperty);
        }
    }
}
