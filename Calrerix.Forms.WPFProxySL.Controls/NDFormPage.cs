/*
 * A designer page: a StackPanel whose first child is the design layer that holds the form's
 * controls. Its size comes from PageWidth and PageHeight, which default to 794x1122, the A4
 * portrait entry in NDFormPagesContainer's table. An optional drop shadow is drawn around it, and
 * DropShadow controls both its Effect and its Margin.
 */
using Calrerix.Controls.Design;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace Calrerix.Forms.Silverlight.Controls
{
    public class NDFormPage : StackPanel, IDesignFormPage
    {
        public static readonly DependencyProperty PageWidthProperty
            = DependencyProperty.Register("PageWidth", typeof(double), typeof(NDFormPage), new PropertyMetadata(794.0, PageWidthChanged));
        public static readonly DependencyProperty PageHeightProperty
            = DependencyProperty.Register("PageHeight", typeof(double), typeof(NDFormPage), new PropertyMetadata(1122.0, PageHeightChanged));

        private bool _dropShadow = true;

        public NDFormPage()
        {
            if (!this.DropShadow)
                return;

            if (this.Parent != null && this.Parent is DataGridCell)
                this.Background = (this.Parent as DataGridCell).Background;
            UpdateAppearance();
        }

        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public bool DropShadow
        {
            get { return _dropShadow; }
            set
            {
                if (_dropShadow == value)
                    return;
                _dropShadow = value;
                UpdateAppearance();
            }
        }
        private static void PageWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        public double PageWidth
        {
            get { return (double)GetValue(NDFormPage.PageWidthProperty); }
            set
            {
                // Width follows only when this setter is used; SetValue, bindings and the XAML
                // loader write the dependency property directly and leave Width unchanged.
                SetValue(NDFormPage.PageWidthProperty, value);
                this.Width = value;
            }
        }
        private static void PageHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        public double PageHeight
        {
            get { return (double)GetValue(NDFormPage.PageHeightProperty); }
            set
            {
                SetValue(NDFormPage.PageHeightProperty, value);
                this.Height = value;
            }
        }

        /// <summary>
        /// The shadow and a 10-unit margin are always applied together and removed together.
        /// </summary>
        private void UpdateAppearance()
        {
            if (DropShadow)
            {
                var dse = new DropShadowEffect();
                dse.BlurRadius = 15;
                dse.Color = System.Windows.Media.Colors.Gray;
                dse.Direction = -45.0;
                dse.ShadowDepth = 8.0;
                Effect = dse;
                Margin = new Thickness(10);
            }
            else
            {
                Effect = null;
                Margin = new Thickness(0);
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // A page hosted directly in a DataGridCell takes the cell's background.
            if (this.Parent != null && this.Parent is DataGridCell)
                this.Background = (this.Parent as DataGridCell).Background;
        }

        protected override bool ShouldSerializeProperty(DependencyProperty dp)
        {
            // Margin and Effect are derived from DropShadow, so they are not saved; DropShadow
            // itself is hidden from designer serialization, so a saved page reloads with the
            // shadow on.
            if (dp == MarginProperty || dp == EffectProperty)
                return false;
            return base.ShouldSerializeProperty(dp);
        }

        public void AddElement(FrameworkElement control)
        {
            // Controls go into the first child, the design layer; when the page is empty or that
            // child is not a Panel, the call does nothing.
            if (Children.Count > 0 && Children[0] is Panel panel)
                panel.Children.Add(control);
        }

        public void RemoveElement(FrameworkElement control)
        {
            if (Children.Count > 0 && Children[0] is Panel panel)
                panel.Children.Remove(control);
        }

        public Panel GetDesignLayer()
        {
            // Unlike AddElement, this does not check Count, so an empty page throws; a first child
            // that is not a Panel gives null.
            return Children[0] as Panel;
        }
    }
}
