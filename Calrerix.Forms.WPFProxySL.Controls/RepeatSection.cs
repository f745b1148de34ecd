/*
 * Acts as a repeating-section container in the designer. Children added before InitDesign are held
 * in a standalone UIElementCollection. The first InitDesign call creates a Panel of the requested
 * type inside a transparent Grid, makes it the Content and moves those children into it. After
 * that, Controls, AddControl, RemoveControl and EnumerateElements work on the layer's children,
 * and a later InitDesign with a different Panel type moves them into a fresh layer. The
 * SectionAdded and SectionRemoved events pass the affected RepeatSectionPanel inside a
 * RepeatSectionEventArgs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrerix.Controls.Design;
using System.Windows.Controls;
using System.Windows;
using Calrerix.Studio.Core;
using System.Windows.Documents;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Markup;

namespace Calrerix.Forms.Silverlight.Controls
{
    /// <summary>
    /// XAML children land in Controls, which before design initialisation is the standalone
    /// collection. The Grid set as Content is not serialized.
    /// </summary>
    [ContentProperty("Controls")]
    public class RepeatSection : UserControl, IDesignControlsContainer
    {
        /// <summary>
        /// A shared zero-length array that GetAllDesignerLayers returns before a layer exists, so
        /// callers get an empty sequence without a new allocation on each call.
        /// </summary>
        private static Panel[] _emptyDesignLayers = new Panel[0];
        private IDesignFormContainer _formDesigner;
        private Panel _designLayer = null;
        /// <summary>
        /// Holds the children until the first layer is created, then is set to null; from that
        /// point on, Controls reads the layer instead.
        /// </summary>
        private UIElementCollection _controls;
        private Type _designLayerType = typeof(Canvas);

        #region Properties

        public RepeatSectionPanel[] Sections
        {
            get
            {
                return null;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public UIElementCollection Controls
        {
            get { return _designLayer == null ? _controls : _designLayer.Children; }
        }

        [Category("Behavior")]
        public bool AutoAddFirstSection
        {
            get { return (bool)GetValue(AutoAddFirstSectionProperty); }
            set { SetValue(AutoAddFirstSectionProperty, value); }
        }

        [Category("Behavior")]
        public RepeatSectionPageBehavior EndOfPageBehavior
        {
            get { return (RepeatSectionPageBehavior)GetValue(EndOfPageBehaviorProperty); }
            set { SetValue(EndOfPageBehaviorProperty, value); }
        }

        [Category("Behavior")]
        public RepeatSectionExpandDirection ExpandDirection
        {
            get { return (RepeatSectionExpandDirection)GetValue(ExpandDirectionProperty); }
            set { SetValue(ExpandDirectionProperty, value); }
        }

        [Category("Behavior")]
        public Double NewPageTop
        {
            get { return (double)GetValue(NewPageTopProperty); }
            set { SetValue(NewPageTopProperty, value); }
        }

        #endregion

        public event RepeatSectionEventHandler SectionAdded;
        public event RepeatSectionEventHandler SectionRemoved;

        /// <summary>
        /// Defaults: AutoAddFirstSection is true, EndOfPageBehavior is InsertPageAfterThis,
        /// ExpandDirection is OnlyDown and NewPageTop is NaN. None of them registers a change
        /// callback, so setting one only stores the value.
        /// </summary>
        public static readonly DependencyProperty AutoAddFirstSectionProperty = DependencyProperty.Register("AutoAddFirstSection", typeof(bool), typeof(RepeatSection), new PropertyMetadata(true));
        public static readonly DependencyProperty EndOfPageBehaviorProperty = DependencyProperty.Register("EndOfPageBehavior", typeof(RepeatSectionPageBehavior), typeof(RepeatSection), new PropertyMetadata(RepeatSectionPageBehavior.InsertPageAfterThis));
        public static readonly DependencyProperty ExpandDirectionProperty = DependencyProperty.Register("ExpandDirection", typeof(RepeatSectionExpandDirection), typeof(RepeatSection), new PropertyMetadata(RepeatSectionExpandDirection.OnlyDown));
        public static readonly DependencyProperty NewPageTopProperty = DependencyProperty.Register("NewPageTop", typeof(double), typeof(RepeatSection), new PropertyMetadata(double.NaN));

        public RepeatSection()
        {
            // The collection is created with this control as both visual and logical parent, so
            // children added in XAML before design initialisation are parented to the
            // RepeatSection itself.
            _controls = new UIElementCollection(this, this);
        }

        public override bool ShouldSerializeContent()
        {
            return false;
        }

        #region IDesignAdornerLayersContainer Members

        public void ActivateLayerWith(FrameworkElement element)
        {
        }
        #endregion

        #region IDesignControlsContainer Members

        /// <summary>
        /// Before InitDesign creates a layer, nothing is added and -1 is returned. Any negative
        /// childIndex appends.
        /// </summary>
        public int AddControl(FrameworkElement control, int childIndex = -1)
        {
            int ret = -1;
            if (_designLayer != null)
            {
                if (childIndex < 0)
                {
                    ret = _designLayer.Children.Add(control);
                }
                else
                {
                    _designLayer.Children.Insert(childIndex, control);
                    return childIndex;
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns null, not an empty sequence, before a layer exists; activeOnly is not used.
        /// </summary>
        public IEnumerable<FrameworkElement> EnumerateElements(bool activeOnly)
        {
            return _designLayer?.Children.Cast<FrameworkElement>();
        }

        public void InitDesign(Calrerix.Controls.Design.IDesignFormContainer formDesigner, Type designLayerType)
        {
            Panel ly = null;
            // A new layer is created when the requested type differs from the current layer's
            // type, which includes the first call when there is no layer yet. If the type does not
            // produce a Panel, the cast gives null and the current layer stays.
            if (designLayerType != _designLayer?.GetType())
            {
                ly = Activator.CreateInstance(designLayerType) as Panel;
            }

            if (ly != null)
            {
                var grid = new Grid() { Background = Brushes.Transparent };
                grid.Children.Add(ly);
                Content = grid;
                // On the first switch the pre-init collection is drained and dropped; on later
                // switches the children come from the previous layer.
                if (_controls != null)
                {
                    MoveElementCollection(_controls, ly.Children);
                    _controls = null;
                }
                else if (_designLayer != null)
                {
                    MoveElementCollection(_designLayer.Children, ly.Children);
                }
                _designLayer = ly;
            }
            // The type and the designer are stored even when no new layer was made.
            _designLayerType = designLayerType;
            _formDesigner = formDesigner;
        }

        public int RemoveControl(FrameworkElement control)
        {
            int ret = -1;
            if (_designLayer.Children.Contains(control))
            {
                ret = _designLayer.Children.IndexOf(control);
                _designLayer.Children.RemoveAt(ret);
            }
            return ret;
        }

        #endregion

        #region IDesignAdornerLayersContainer Members


        public IEnumerable<AdornerDecorator> GetAllDecoratorLayers()
        {
            return null;
        }

        public IEnumerable<Panel> GetAllDesignerLayers()
        {
            if (_designLayer == null)
            {
                return _emptyDesignLayers;
            }
            return new Panel[] { _designLayer };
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
            return _designLayer;
        }

        #endregion

        #region IUndoableDesignContainer Members

        public void Undo(object actionKey, object[] undoData)
        {
            throw new NotSupportedException();
        }

        public void Redo(object actionKey, object[] redoData)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Private

        private RepeatSectionPanel AddSection()
        {
            RepeatSectionPanel section = new RepeatSectionPanel(this);
            SectionAdded?.Invoke(this, new RepeatSectionEventArgs(section));
            return section;
        }

        private void RemoveSection(RepeatSectionPanel section)
        {
            SectionRemoved?.Invoke(this, new RepeatSectionEventArgs(section));
        }

        /// <summary>
        /// Walks the source from the end and inserts each element at index 0 of the target, so
        /// source [A, B, C] keeps its order and ends up ahead of anything already in the target.
        /// Each element is removed from the source first so that it has only one parent.
        /// </summary>
        private void MoveElementCollection(UIElementCollection source, UIElementCollection target)
        {
            for (int i = source.Count - 1; i >= 0; i--)
            {
                var ctl = source[i];
                source.RemoveAt(i);
                target.Insert(0, ctl);
            }
        }

        #endregion
    }

    /// <summary>
    /// Carries the RepeatSectionPanel affected by SectionAdded or SectionRemoved. The constructor
    /// is internal, so only this assembly creates instances.
    /// </summary>
    public class RepeatSectionEventArgs : EventArgs
    {
        public readonly RepeatSectionPanel Section;

        internal RepeatSectionEventArgs(RepeatSectionPanel section)
        {
            Section = section;
        }
    }
}
