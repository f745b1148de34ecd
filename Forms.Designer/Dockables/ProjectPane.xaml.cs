using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Adospace.AvalonDock;
using Calrerix.Studio.Core.Project;
using Calrerix.Studio.Controls.Specialized;
using Calrerix.Studio.Controls;

namespace Calrerix.Studio.Dockables
{
    #region ProjectPane

    /// <summary>
    /// Represents the project pane.
    /// </summary>
    public partial class ProjectPane : DockableContent
    {
        #region Properties

        /// <summary>
        /// Gets or sets the project's root gile item.
        /// </summary>
        public ProjectItemRoot RootItem
        {
            get
            {
                //We forward to tree and return value
                return this.treeProject.RootItem;
            }
            set
            {
                //We forward to tree
                this.treeProject.RootItem = value;
            }
        }

        #endregion

        #region Construction

        /// <summary>
        /// Creates and initializes a new <see cref="ProjectPane"/> instance.
        /// </summary>
        public ProjectPane()
        {
            //Initialize components
            InitializeComponent();

            //We create event for activation/deactivation
            this.IsActiveContentChanged += new EventHandler(projectPane_IsActiveContentChanged);

            //We add changed handler
            this.treeProject.theTree.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(Tree_SelectedItemChanged);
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

        private void Tree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            //We get selected container
            ProjectTreeViewItem item = this.treeProject.SelectedContainer;

            //Set the value
            if (item != null)
                item.IsParentTreeViewFocused = this.IsActiveContent;
        }


        private void projectPane_IsActiveContentChanged(object sender, EventArgs e)
        {
            //We update selected container
            ProjectTreeViewItem item = this.treeProject.SelectedContainer;

            //Set the value
            if (item != null)
                item.IsParentTreeViewFocused = this.IsActiveContent;
        }

        private void projectPane_Loaded(object sender, RoutedEventArgs e)
        {
            //We set the initial caption
            this.Title = this.treeProject.Caption;

            //We change it when caption changes
            this.treeProject.CaptionChanged += new EventHandler(treeProject_CaptionChanged);
        }

        private void treeProject_CaptionChanged(object sender, EventArgs e)
        {
            //Just change it
            this.Title = this.treeProject.Caption;
        }

        #endregion
    }

    #endregion
}
