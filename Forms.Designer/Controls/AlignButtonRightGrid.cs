/*
 * Pins the first Button child, and the first Grid child in the same rectangle, to the right edge
 * of the enclosing TreeView's visible scroll area, whatever this grid's own horizontal offset. On
 * Loaded it finds the tree and its template ScrollViewer and subscribes to their width and scroll
 * changes. It removes those subscriptions on Unloaded.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Calrerix.Forms.Silverlight.Controls;

namespace Calrerix.Studio.Controls
{
	public class AlignButtonRightGrid : Grid
	{
		private ScrollViewer _scroll;
		private TreeView _tree;
		private Button _btn;
		private Grid _grid;

		public AlignButtonRightGrid()
		{
			this.Loaded += AlignButtonRightGrid_Loaded;
			this.Unloaded += AlignButtonRightGrid_Unloaded;
		}

		private void AlignButtonRightGrid_Unloaded(object sender, RoutedEventArgs e)
		{
			if (_scroll != null)
				_scroll.ScrollChanged -= _scroll_ScrollChanged;
			if (_tree != null)
				_tree.SizeChanged -= _tree_SizeChanged;
		}

		private void AlignButtonRightGrid_Loaded(object sender, RoutedEventArgs e)
		{
			_tree = VisualTreeWalker.FindParent<TreeView>(this);
			// The tree's template must contain a part named "_tv_scrollviewer_" for the scroll
			// handler to be attached.
			_scroll = (ScrollViewer)_tree.Template.FindName("_tv_scrollviewer_", _tree);
			_btn = this.InternalChildren.OfType<Button>().FirstOrDefault();
			_grid = this.InternalChildren.OfType<Grid>().FirstOrDefault();

			_scroll.ScrollChanged += _scroll_ScrollChanged;
			_tree.SizeChanged += _tree_SizeChanged;

			this.InvalidateArrange();
		}

		private void _tree_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (e.WidthChanged)
				this.InvalidateArrange();
		}

		private void _scroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			// Only horizontal scrolling matters, because vertical movement leaves the viewport's
			// right edge unchanged.
			if (e.HorizontalChange != 0)
				this.InvalidateVisual();
		}

		protected override Size ArrangeOverride(Size arrangeSize)
		{
			var sz = base.ArrangeOverride(arrangeSize);

			if (_scroll != null && _btn != null)
			{
				var pt = this.TranslatePoint(new Point(), _tree);
				var wbtn = _btn.DesiredSize.Width;

				// Example: viewport width 300, button width 40, grid 20 pixels right of the tree's
				// origin gives x = 300 - 40 - 20 + 2 = 242.
				var x = _scroll.ViewportWidth - wbtn - pt.X + 2;

				var rect = new Rect(x, 0, wbtn, _btn.ActualHeight);
				if (_btn.IsMeasureValid)
					_btn.InvalidateArrange();
				_btn.Arrange(rect);
				_grid.Arrange(rect);
			}

			return sz;
		}
	}
}
