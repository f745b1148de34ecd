/*
 * Grid that starts collapsed, staying hidden until made visible, e.g. by
 * SlidePanelGrid.ShowPanel(true).
 */
using System.Windows;
using System.Windows.Controls;

namespace Calrerix.Forms.Silverlight.Controls
{
    public class SlidePanel : Grid
    {
        #region constructor

        public SlidePanel()
        {
            this.Visibility = Visibility.Collapsed;
        }

        #endregion constructor
    }
}
