using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Adospace.AvalonDock;
using System.Xml;
using Calrerix.Studio.Controls;

namespace Calrerix.Studio.Dockables
{
    #region PropertiesPane

    /// <summary>
    /// Represents a properties tool pane.
    /// </summary>
    public partial class PropertiesPane : DockableContent
    {
        #region Construction

        /// <summary>
        /// Creates and initializes a new <see cref="PropertiesPane"/> instance.
        /// </summary>
        public PropertiesPane()
        {
            //Initialize components
            InitializeComponent();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Focuses the inner name box. Optionally, selects all text it.
        /// </summary>
        public void FocusName(bool selectAll)
        {
            //We get the inner textbox
            TextBox box = this.thePropsView.txtName;

            //Focus it
            box.Focus();

            //Should we select it's content
            if (selectAll)
                box.SelectAll();
        }



        /// <summary>
        /// Resets the view.
        /// </summary>
        public void Reset()
        {
            this.thePropsView.Reset();
        }

        #endregion

        #region Event handling

        /// <summary>
        /// Invoked when an unhandled <see cref="Keyboard.PreviewKeyDownEvent"/> attached event reaches an element in its route that is derived from this class.
        /// </summary>
        /// <param name="e">The <see cref="KeyEventArgs"/> provding more details.</param>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            //Check to see which key got presses
            switch(e.Key)
            {
                //F2 - focus name
                case Key.F2:

                    //Focus it and select text
                    FocusName(true);

                    //Mark as handled
                    e.Handled = true;
                    return;

                //F4 - focus content/text
                case Key.F4:

                    //Focus the property
                    FocusProperty("Content", "Text");

                    //Mark as handled
                    e.Handled = true;
                    return;

                //F5 - focus class
                case Key.F5:

                    //Focus the property
                    FocusProperty("Html5.Class");

                    //Mark as handled
                    e.Handled = true;
                    return;

                //F6- focus label class
                case Key.F6:

                    //Focus the property
                    FocusProperty("Html5.LabelClass");

                    //Mark as handled
                    e.Handled = true;
                    return;

                //F7- focus attributes
                case Key.F7:

                    //Focus the property
                    FocusProperty("Html5.Attributes");

                    //Mark as handled
                    e.Handled = true;
                    return;
            }

            //Other keys go to base method
            base.OnPreviewKeyDown(e);
        }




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

        #region Helpers

        /// <summary>
        /// Focuses specific property in grid.
        /// </summary>
        /// <param name="propertyNames">Names of the property.</param>
        private void FocusProperty(params string[] propertyNames)
        {
            this.thePropsView.FocusProperty(propertyNames);
        }

        #endregion

        #region Layout persistency

        /// <summary>
        /// Saves the layout.
        /// </summary>
        public override void SaveLayout(XmlWriter storeWriter)
        {
            //We first save base class
            base.SaveLayout(storeWriter);

            //We get the grid
            WPG.PropertyGrid grid = this.thePropsView.propGrid;

            //If sorted alphabetically, we save that
            storeWriter.WriteAttributeString("SortAlphabetically", (grid.Categorized == false).ToString());

            //And save position of the grid slider
            storeWriter.WriteAttributeString("GridSplitterWidth", grid.NameWidth.ToString());
        }

        /// <summary>
        /// Restores the layout.
        /// </summary>
        public override void RestoreLayout(XmlElement contentElement)
        {
            //First base class
            base.RestoreLayout(contentElement);

            //We get the grid
            WPG.PropertyGrid grid = this.thePropsView.propGrid;

            //If we have sort alphabetically attribute, we restore it
            if(contentElement.HasAttribute("SortAlphabetically"))
                grid.Categorized = Convert.ToBoolean(contentElement.GetAttribute("SortAlphabetically")) == false;

            //If we nevave position of grid splitter, we restore it
            if(contentElement.HasAttribute("GridSplitterWidth"))
                grid.NameWidth = Convert.ToDouble(contentElement.GetAttribute("GridSplitterWidth"));
        }

        #endregion
    }

    #endregion
}
