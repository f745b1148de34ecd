/*
 * Puts a fixed "Repeat Section" caption above a resizable RepeatSection in the designer, drawn on
 * SelectAdorner's selection brush. The constructor rejects other elements and appends the label to
 * the base class's visual children. ArrangeOverride places it after the base arrangement at its
 * fixed 70 by 16 size.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Calrerix.Controls.Design;
using Calrerix.Forms.Silverlight.Controls;
using System.Windows.Media;
using System.Windows.Input;

namespace Calrerix.XAML.Designer.Editors.Adorners
{
    class RepeatSectionResizingAdorner : ResizingAdorner
    {
        /// <summary>
        /// Caption with explicit Width and Height, which ArrangeOverride uses directly.
        /// </summary>
        Label _labelTag;
        RepeatSection _repeatSection;

        public RepeatSectionResizingAdorner(UIElement adornedElement, IDesignFormContainer client)
            : base(adornedElement, client)
        {
            // Any element other than RepeatSection makes construction fail with ArgumentException.
            _repeatSection = adornedElement as RepeatSection;
            if (_repeatSection == null)
            {
                throw new ArgumentException("Invalid element type (expected RepeatSection)!");
            }
            _labelTag = new Label
            {
                Background = SelectAdorner._brushSelected,
                Content = "Repeat Section",
                FontSize = 9,
                Foreground = Brushes.White,
                Height = 16d,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                Margin = new Thickness(0, -16, 0, 0),
                Padding = new Thickness(4, 1, 4, 1),
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                VerticalContentAlignment = System.Windows.VerticalAlignment.Center,
                Width = 70d
            };
            // Appended to the base class's _visualChildren list; this class never measures the
            // label, so its set Width and Height decide its size.
            _visualChildren.Add(_labelTag);

        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Size s = base.ArrangeOverride(finalSize);
            // Arranged at (2, -1) with the set 70 by 16 size; with the -16 top margin the caption
            // sits above the section's top edge.
            _labelTag.Arrange(new Rect(2, -1, _labelTag.Width, _labelTag.Height));
            return s;
        }

        void adornedElement_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // This control should be resizeable/movable/selectable 
        }
    }
}
