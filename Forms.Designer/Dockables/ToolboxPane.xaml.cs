using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Adospace.AvalonDock;

namespace Calrerix.Studio.Dockables
{
    #region ToolboxPane

    /// <summary>
    /// Represents the FormsDesigner Toolbox pane.
    /// </summary>
    public partial class ToolboxPane : DockableContent
    {
        #region Construction

        /// <summary>
        /// Creates and initializes a new <see cref="ToolboxPane"/> instance.
        /// </summary>
        public ToolboxPane()
        {
            //Initialize components
            InitializeComponent();

            //Set caption
            this.Title = Properties.Resources.StrToolbox;
        }

        #endregion

        #region Event handling

        /// <summary>
        /// Invoked when an unhandled <see cref="Mouse.PreviewMouseDownEvent"/> attached event reaches an element in its route that is derived from this class.
        /// </summary>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> provding more details.</param>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            //Set this pane active if it's not
            if (this.IsActiveContent == false)
                this.SetAsActive();
            //Call base class method
            base.OnPreviewMouseDown(e);
        }

        #endregion
    }
    #endregion
}
