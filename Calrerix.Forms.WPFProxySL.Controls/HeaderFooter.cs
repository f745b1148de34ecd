/*
 * Hosts a header or footer band on a form page. Its child elements live in a designer layer panel,
 * a Canvas unless InitDesign supplies another Panel type, wrapped in a transparent Grid that
 * becomes the control's Content. Controls, AddControl, RemoveControl and EnumerateElements all
 * work on that layer's children, and swapping the layer type moves the existing children into the
 * new layer in order. During arrange the control pins itself to the top or bottom of its parent
 * through Canvas attached properties and takes the parent's Width.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using Calrerix.Controls.Design;
using Calrerix.Studio.Core;
using System.ComponentModel;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;

namespace Calrerix.Forms.Silverlight.Controls
{
    /// <summary>
    /// XAML children go to Controls, which is the layer's collection, while ShouldSerializeContent
    /// returning false keeps the wrapping Grid out of serialized output.
    /// </summary>
    [ContentProperty("Controls")]
    public class HeaderFooter : UserControl, IDesignControlsContainer, IDesignPagingControl
    {
        private IDesignFormContainer _formDesigner;
        private Panel _designerLayer;
        private Type _designerLayerType = typeof(Canvas);

        #region Properties

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public UIElementCollection Controls
        {
            // The constructor's call to CreateDesignPanel sets the layer, so this property reads a
            // collection from construction onward.
            get { return _designerLayer.Children; }
        }

        [Category("Behavior")]
        public HeaderFooterKind Kind
        {
            get { return (HeaderFooterKind)GetValue(KindProperty); }
            set { SetValue(KindProperty, value); }
        }

        #endregion

        /// <summary>
        /// A HeaderFooter whose Kind is never set counts as a footer and is placed at the bottom.
        /// </summary>
        public static readonly DependencyProperty KindProperty = DependencyProperty.Register("Kind", typeof(HeaderFooterKind), typeof(HeaderFooter), new PropertyMetadata(HeaderFooterKind.Footer));

        public HeaderFooter()
        {
            CreateDesignPanel();
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            Size ret = base.ArrangeOverride(arrangeBounds);

            var parent = Parent as Panel;

            // A header goes to the top-left corner. A footer goes to parent.Height minus its own
            // Height, so 1000 and 80 give a top of 920. A footer without a Panel parent keeps its
            // previous position.
            if (Kind == HeaderFooterKind.Header)
            {
                Canvas.SetTop(this, 0);
                Canvas.SetLeft(this, 0);
            }
            else if (parent != null)
            {
                Canvas.SetTop(this, parent.Height - Height);
                Canvas.SetLeft(this, 0);
            }

            // Follows the parent's Width property, not its ActualWidth.
            if (parent != null)
            {
                Width = parent.Width;
            }

            return ret;
        }

        public override bool ShouldSerializeContent()
        {
            return false;
        }

        #region IDesignControlsContainer Members

        /// <summary>
        /// A childIndex of -1 appends and returns the index Add reports; any other value inserts at
        /// that position and is returned unchanged. -1 comes back when there is no layer.
        /// </summary>
        public int AddControl(FrameworkElement control, int childIndex = -1)
        {
            int ret = -1;
            if (_designerLayer != null)
            {
                if (childIndex == -1)
                {
                    ret = _designerLayer.Children.Add(control);
                }
                else
                {
                    _designerLayer.Children.Insert(childIndex, control);
                    ret = childIndex;
                }
            }
            return ret;
        }

        /// <summary>
        /// activeOnly has no effect because there is only one layer. Cast throws if a child is not
        /// a FrameworkElement.
        /// </summary>
        public IEnumerable<FrameworkElement> EnumerateElements(bool activeOnly)
        {
            return _designerLayer.Children.Cast<FrameworkElement>();
        }

        public void InitDesign(Calrerix.Controls.Design.IDesignFormContainer formDesigner, Type designLayerType)
        {
            _formDesigner = formDesigner;
            // The panel is rebuilt only when the layer type actually changes, so repeated calls
            // with the same type keep the existing layer and its children.
            bool layerTypeChanged = _designerLayerType != designLayerType;
            _designerLayerType = designLayerType;
            if (layerTypeChanged && designLayerType != null)
            {
                CreateDesignPanel();
            }
        }

        /// <summary>
        /// Returns the index the control had, or -1 if the layer did not contain it.
        /// </summary>
        public int RemoveControl(FrameworkElement control)
        {
            int ret = -1;
            if (_designerLayer.Children.Contains(control))
            {
                ret = _designerLayer.Children.IndexOf(control);
                _designerLayer.Children.RemoveAt(ret);
            }
            return ret;
        }

        #endregion

        #region IDesignAdornerLayersContainer Members

        public void ActivateLayerWith(FrameworkElement element)
        {
        }

        /// <summary>
        /// No adorner decorator layers are kept, so these members return null rather than an empty
        /// sequence.
        /// </summary>
        public IEnumerable<AdornerDecorator> GetAllDecoratorLayers()
        {
            return null;
        }

        public IEnumerable<Panel> GetAllDesignerLayers()
        {
            return new Panel[] { _designerLayer };
        }

        public AdornerDecorator GetDecoratorLayer()
        {
            return null;
        }

        public AdornerDecorator GetDecoratorLayer(FrameworkElement forControl)
        {
            return null;
        }

        public Panel GetActiveDesignerLayer()
        {
            return _designerLayer;
        }

        #endregion

        #region IUndoableDesignContainer Members

        /// <summary>
        /// Undo and redo are not supported here; both throw NotSupportedException.
        /// </summary>
        public void Undo(object actionKey, object[] undoData)
        {
            throw new NotSupportedException();
        }

        public void Redo(object actionKey, object[] redoData)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region IDesignPagingControl Members

        public void OnPageAdded(int pageIndex)
        {
            throw new NotSupportedException();
        }

        public void OnPageRemoved(int pageIndex)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Private

        /// <summary>
        /// Children are moved from the old layer by repeatedly taking index 0 and appending, so [A,
        /// B, C] arrives in the new layer as [A, B, C]. Each child has to leave the old panel
        /// first, because an element can have only one parent panel.
        /// </summary>
        private void CreateDesignPanel()
        {
            var grid = new Grid() { Background = Brushes.Transparent };
            var ly = Activator.CreateInstance(_designerLayerType) as Panel;

            if (_designerLayer != null)
            {
                while (_designerLayer.Children.Count > 0)
                {
                    var ctl = _designerLayer.Children[0];
                    _designerLayer.Children.Remove(ctl);
                    ly.Children.Add(ctl);
                }
            }

            _designerLayer = ly;

            grid.Children.Add(_designerLayer);

            Content = grid;
        }

        #endregion
    }
}
