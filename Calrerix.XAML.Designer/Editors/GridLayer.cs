/*
 * Draws a tiled grid as the background of a panel that ignores hit testing, sharing one frozen
 * brush among all registered instances. LoadSettings reads the grid options into static fields,
 * builds a brush tile of minor lines plus an optional super-square border, and assigns it to every
 * registered layer whose grid is turned on. Layers register on Loaded and unregister on Unloaded,
 * and changing IsGridVisible routes through ShowGrid, which builds the brush on first use.
 * SnapToGrid uses the same static cell size to pull a coordinate onto a nearby line.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Calrerix.XAML.Designer.Editors
{
    /// <summary>
    /// Provides the presentation of grid lines on undelying surface represented by successor classes
    /// </summary>
    public class GridLayer : Panel
    {
        #region Properties

        public static readonly DependencyProperty IsGridVisibleProperty =
            DependencyProperty.Register("IsGridVisible", typeof(bool), typeof(GridLayer), new UIPropertyMetadata(false, new PropertyChangedCallback(OnIsGridVisibleChanged)));

        public bool IsGridVisible
        {
            get { return (bool)GetValue(IsGridVisibleProperty); }
            set { SetValue(IsGridVisibleProperty, value); }
        }

        /// <summary>
        /// Runs when the value changes, so the brush is applied or cleared immediately.
        /// </summary>
        static void OnIsGridVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GridLayer gl = d as GridLayer;
            if (gl != null)
            {
                gl.ShowGrid((bool)e.NewValue);
            }
        }

        #endregion

        #region Fields
        /// <summary>
        /// Registry that lets LoadSettings push a rebuilt brush to the layers already on screen.
        /// </summary>
        static List<GridLayer> _grids = new List<GridLayer>();
        static bool _useSuper;
        static double _size;
        static Color _color;
        static DashStyle _dash;
        static Color _scolor;
        /// <summary>
        /// Cells per tile side, or 1 when the super grid is off.
        /// </summary>
        static int _sqrs;
        static Pen _pen;
        static Pen _spen;

        static DrawingBrush _gridBrush;
        #endregion end of Fields

        ~GridLayer()
        {
            _grids.Remove(this);
        }

        public GridLayer()
        {
            // The Contains check stops a reloaded layer from being listed twice, and reapplying
            // visibility picks up a brush rebuilt while the layer was unloaded.
            Loaded += (s, e) =>
            {
                if (!_grids.Contains(this)) _grids.Add(this);
                if (IsGridVisible) ShowGrid(true);
            };
            Unloaded += (s, e) => _grids.Remove(this);
            IsHitTestVisible = false;
        }
        #region methods

        public static void LoadSettings()
        {
            try
            {
                _useSuper = Options.FormsDesignerOptions.GridUseSupergrid;
                _size = Options.FormsDesignerOptions.GridSize;
                _color = Options.FormsDesignerOptions.GridColor;
                _dash = Options.FormsDesignerOptions.GridDashStyle;
                _scolor = Options.FormsDesignerOptions.GridSuperColor;
                _sqrs = _useSuper ? Options.FormsDesignerOptions.GridSuperSquares : 1;
            }
            catch
            {
                // Fallback values used when reading the options throws.
                _useSuper = true;
                _size = 24;
                _color = Colors.LightGray;
                _dash = DashStyles.Dot;
                _scolor = Colors.DarkGray;
                _sqrs = _useSuper ? 3 : 1;
            }

            _pen = new Pen(new SolidColorBrush(_color), 1);
            _spen = new Pen(new SolidColorBrush(_scolor), 1);
            _pen.DashStyle = _dash;
            _spen.DashStyle = _dash;

            // Tile side length, e.g. size 24 with 3 squares gives 72.
            double sqr = _size * _sqrs;
            double size = _size;

            DrawingGroup dg = new DrawingGroup();

            // Without the super grid the count goes from 1 to 2, so the loop runs once and draws
            // the tile's far edges at 24. With 3 squares it draws minor lines at 24 and 48, and
            // the block below draws the 72 edge in the super color.
            if (!_useSuper) _sqrs++;
            for (int i = 1; i < _sqrs; i++)
            {
                GeometryDrawing gd = new GeometryDrawing();
                GeometryGroup gg = new GeometryGroup();
                gg.Children.Add(new LineGeometry(new Point(0, size), new Point(sqr, size)));
                gg.Children.Add(new LineGeometry(new Point(size, 0), new Point(size, sqr)));
                gd.Geometry = gg;
                gd.Pen = _pen;
                dg.Children.Add(gd);
                size += _size;
            }
            if (_useSuper)
            {
                GeometryDrawing gd = new GeometryDrawing();
                GeometryGroup gg = new GeometryGroup();
                gg.Children.Add(new LineGeometry(new Point(0, sqr), new Point(sqr, sqr)));
                gg.Children.Add(new LineGeometry(new Point(sqr, sqr), new Point(sqr, 0)));
                gd.Geometry = gg;
                gd.Pen = _spen;
                dg.Children.Add(gd);
            }
            _gridBrush = new DrawingBrush(dg);
            // Absolute units keep each tile at its real size as it repeats across the panel.
            _gridBrush.Viewport = new Rect(0, 0, sqr, sqr);
            _gridBrush.Stretch = Stretch.None;
            _gridBrush.TileMode = TileMode.Tile;
            _gridBrush.ViewportUnits = BrushMappingMode.Absolute;

            // A frozen brush cannot be modified, so one instance can be assigned to many layers.
            _gridBrush.Freeze();

            // Обновите для всех сеток
            foreach(var grid in _grids)
            {
                if(grid.IsGridVisible) grid.Background = _gridBrush;
            }
        }

        /// <summary>
        /// Returns an adjusted offset that puts edgeCoord plus offset on a line. With size 24:
        /// offset 15 and edge 10 give 25, remainder 1, so within proximity it returns 14. A sum of
        /// 46 is 2 below 48, so with proximity above 2 it returns offset plus 2.
        /// </summary>
        public static double SnapToGrid(double edgeCoord, double offset)
        {
            double tmp = edgeCoord + offset;
            double mod = tmp % _size;
            double flr = tmp - mod;

            if (mod <= Options.FormsDesignerOptions.GridSnapProximity)
            { return offset - mod; }

            if (flr + _size - tmp < Options.FormsDesignerOptions.GridSnapProximity)
            {
                return offset + _size - mod;
            }

            return offset;
        }
        #endregion

        void ShowGrid(bool show)
        {
            // Builds the brush lazily the first time any layer shows its grid.
            if (_gridBrush == null)
            {
                LoadSettings();
            }
            this.Background = show ? _gridBrush : null;
        }
    }
}
