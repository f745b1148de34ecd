// Stand-in for the AvalonDock docking library (not served): only the members this project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Adospace.AvalonDock
{
    /// <summary>
    /// Lays its children (panes or other resizing panels) side by side along <see cref="Orientation"/>,
    /// with a splitter between each two. A child's share is its attached <c>ResizingPanel.ResizeLength</c>
    /// (pixels, star or auto; one star by default).
    /// </summary>
    public class ResizingPanel : Grid
    {
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register(nameof(Orientation), typeof(Orientation), typeof(ResizingPanel),
                new FrameworkPropertyMetadata(Orientation.Horizontal));

        public static readonly DependencyProperty ResizeLengthProperty =
            DependencyProperty.RegisterAttached("ResizeLength", typeof(GridLength), typeof(ResizingPanel),
                new FrameworkPropertyMetadata(new GridLength(1, GridUnitType.Star)));

        private static readonly GridLengthConverter LengthConverter = new GridLengthConverter();

        /// <summary>The definitions of the children (not of the splitters).</summary>
        private readonly List<DefinitionBase> _parts = new List<DefinitionBase>();

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public static GridLength GetResizeLength(UIElement element)
        {
            return (GridLength)element.GetValue(ResizeLengthProperty);
        }

        public static void SetResizeLength(UIElement element, GridLength value)
        {
            element.SetValue(ResizeLengthProperty, value);
        }

        /// <summary>
        /// Once the children are known (end of XAML loading), puts each in its own column (row) and
        /// a splitter between them.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            bool horizontal = Orientation == Orientation.Horizontal;
            UIElement[] children = Children.Cast<UIElement>().ToArray();
            for (int i = 0; i < children.Length; i++)
            {
                if (i > 0)
                {
                    var splitter = new GridSplitter
                    {
                        ResizeBehavior = GridResizeBehavior.PreviousAndNext,
                        ResizeDirection = horizontal ? GridResizeDirection.Columns : GridResizeDirection.Rows,
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        VerticalAlignment = VerticalAlignment.Stretch,
                    };
                    if (horizontal)
                        splitter.Width = 4;
                    else
                        splitter.Height = 4;
                    AddPart(splitter, GridLength.Auto, horizontal);
                    Children.Add(splitter);
                }
                _parts.Add(AddPart(children[i], GetResizeLength(children[i]), horizontal));
            }
        }

        private DefinitionBase AddPart(UIElement element, GridLength length, bool horizontal)
        {
            if (horizontal)
            {
                var column = new ColumnDefinition { Width = length };
                SetColumn(element, ColumnDefinitions.Count);
                ColumnDefinitions.Add(column);
                return column;
            }
            var row = new RowDefinition { Height = length };
            SetRow(element, RowDefinitions.Count);
            RowDefinitions.Add(row);
            return row;
        }

        /// <summary>The children's lengths as the splitters left them, e.g. "250;1*".</summary>
        internal string SaveSizes()
        {
            return string.Join(";", _parts.Select(part => LengthConverter.ConvertToInvariantString(Length(part))));
        }

        internal void RestoreSizes(string sizes)
        {
            string[] lengths = sizes.Split(';');
            for (int i = 0; i < lengths.Length && i < _parts.Count; i++)
            {
                var length = (GridLength)LengthConverter.ConvertFromInvariantString(lengths[i]);
                var column = _parts[i] as ColumnDefinition;
                if (column != null)
                    column.Width = length;
                else
                    ((RowDefinition)_parts[i]).Height = length;
            }
        }

        private static GridLength Length(DefinitionBase part)
        {
            var column = part as ColumnDefinition;
            return column != null ? column.Width : ((RowDefinition)part).Height;
        }
    }
}
