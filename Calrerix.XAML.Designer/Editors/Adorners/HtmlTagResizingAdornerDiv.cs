/*
 * Puts a caption above a resizable HtmlTag in the designer, showing its name as "< name />" in a
 * small white-on-selection-brush label. The label is a child visual of the adorner, measured with
 * the adorner's size and arranged near its top-left corner. While the adorner is loaded it listens
 * for changes of HtmlTag.TagNameProperty on the adorned element through a
 * DependencyPropertyDescriptor, refreshes the caption and queues a relayout. The listener is
 * removed on Unloaded and once more in the finalizer.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Calrerix.Controls.Design;
using Calrerix.Forms.Silverlight.Controls;

namespace Calrerix.XAML.Designer.Editors.Adorners
{
    /// <summary>
    /// To resize HtmlTag
    /// </summary>
    class HtmlTagResizingAdornerDiv : ResizingAdornerDiv
    {
        System.Windows.Controls.Label _labelTag;
        HtmlTag _resizee;
        /// <summary>
        /// Descriptor for HtmlTag.TagNameProperty; AddValueChanged on it delivers change callbacks
        /// for one element instance.
        /// </summary>
        System.ComponentModel.DependencyPropertyDescriptor _dpd;

        public HtmlTagResizingAdornerDiv(UIElement adornedElement, IDesignFormContainer client)
            : base(adornedElement, client)
        {
            // Any element other than HtmlTag makes construction fail with ArgumentException.
            _resizee = adornedElement as HtmlTag;
            if (_resizee == null)
            {
                throw new ArgumentException("Invalid element type (expected HtmlTag)!");
            }

            this._labelTag = new System.Windows.Controls.Label
            {
                Background = SelectAdornerDiv._brushSelected,
                Content = "< " + _resizee.TagName + " />",
                FontSize = 9,
                Foreground = Brushes.White,
                Height = 16d,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                Margin = new Thickness(0, -16, 0, 0),
                Padding = new Thickness(4, 1, 4, 1),
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                VerticalContentAlignment = System.Windows.VerticalAlignment.Center
            };

            this.AddChildVisual(_labelTag);

            // Only looks up the property here; the subscription itself waits for Loaded.
            _dpd = System.ComponentModel.DependencyPropertyDescriptor.FromProperty(
                HtmlTag.TagNameProperty, typeof(HtmlTag));
            this.Loaded += HtmlTagResizingAdornerDiv_Loaded;
            this.Unloaded += HtmlTagResizingAdornerDiv_Unloaded;
        }

        void HtmlTagResizingAdornerDiv_Loaded(object sender, RoutedEventArgs e)
        {
            // The caption is refreshed on every load because the name may have changed while
            // unloaded; removing before adding keeps a repeated Loaded from registering the
            // callback twice.
            _labelTag.Content = "< " + _resizee.TagName + " />";
            _dpd.RemoveValueChanged(this.AdornedElement, Resizee_TagNameChanged);
            _dpd.AddValueChanged(this.AdornedElement, Resizee_TagNameChanged);
        }

        void HtmlTagResizingAdornerDiv_Unloaded(object sender, RoutedEventArgs e)
        {
            // AddValueChanged keeps a strong reference to the handler, so unhooking on unload lets
            // the adorner be released.
            _dpd.RemoveValueChanged(this.AdornedElement, Resizee_TagNameChanged);
        }

        /// <summary>
        /// Removes the callback only while both the descriptor and the adorned element are still
        /// set, then drops the descriptor.
        /// </summary>
        ~HtmlTagResizingAdornerDiv()
        {
            if (_dpd != null && this.AdornedElement != null)
            {
                _dpd.RemoveValueChanged(this.AdornedElement, Resizee_TagNameChanged);
                _dpd = null;
            }
        }

        void Resizee_TagNameChanged(object sender, EventArgs e)
        {
            // The caption text changes immediately; the relayout and redraw are posted at
            // Background priority, so they run after higher-priority dispatcher work.
            _labelTag.Content = "< " + _resizee.TagName + " />";
            Dispatcher.BeginInvoke(new Action(() =>
            {
                _labelTag.InvalidateMeasure();
                _labelTag.InvalidateArrange();

                InvalidateVisual();
            }), DispatcherPriority.Background);
        }

        /// <summary>
        /// The label gets the adorner's own desired size as available space, and the returned size
        /// ignores the label, so the caption never enlarges the adorner.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            Size s = base.MeasureOverride(constraint);
            _labelTag.Measure(s);
            return s;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Size s = base.ArrangeOverride(finalSize);
            // Placed two pixels in and one up at its measured size; the -16 top margin set in the
            // constructor shifts it above the element's top edge.
            _labelTag.Arrange(new Rect(2, -1, _labelTag.ActualWidth, _labelTag.ActualHeight));
            return s;
        }
    }
}
