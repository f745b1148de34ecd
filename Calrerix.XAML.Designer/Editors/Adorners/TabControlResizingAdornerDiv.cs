/*
 * Adds add-tab and delete-tab tool buttons below an NDTabControl's resize adorner and marks
 * left-button presses on the tab control as handled. The base constructor runs first with the same
 * element and client; this one then rejects any element that is not an NDTabControl and a null
 * client. Button clicks call the tab control directly and mark the mouse-up as handled.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Calrerix.Controls.Design;
using Calrerix.Forms.Silverlight.Controls;
using Calrerix.XAML.Designer.Properties;

namespace Calrerix.XAML.Designer.Editors.Adorners {
    /// <summary>
    /// Adorner for resizing an adorned NDTabControl.
    /// </summary>
    internal class TabControlResizingAdornerDiv : ResizingAdornerDiv {
        private NDTabControl _tabControl;

        /// <param name="adornedElement">Element to be adorned.</param>
        public TabControlResizingAdornerDiv(UIElement adornedElement, IDesignFormContainer client)
            : base(adornedElement, client) {
            _tabControl = adornedElement as NDTabControl;
            if(_tabControl == null) throw new ArgumentException("Invalid element type (expected NDTabControl)!");
            _client = client ?? throw new ArgumentNullException("client");
            // Creation order sets position: ArrangeOverride puts the last tool rightmost, so the
            // delete button lands at X=W-19 and the add button at X=W-40 for an element W pixels
            // wide.
            BuildAdornerTool("DataGridAddItemThumbStyle", Properties.Resources.TTAdornerBtnAddTab).PreviewMouseUp += new MouseButtonEventHandler(addTab_PreviewMouseUp);
            BuildAdornerTool("DataGridDelItemsThumbStyle", Properties.Resources.TTAdornerBtnDelTab).PreviewMouseUp += new MouseButtonEventHandler(delTab_PreviewMouseUp);
            _tabControl.MouseLeftButtonDown += new MouseButtonEventHandler(adornedElement_MouseLeftButtonDown);
        }

        private void addTab_PreviewMouseUp(Object sender, MouseButtonEventArgs e) {
            _tabControl.NewTab();
            e.Handled = true;
        }

        private void delTab_PreviewMouseUp(Object sender, MouseButtonEventArgs e) {
            _tabControl.DeleteSelectedTab();
            e.Handled = true;
        }

        private void adornedElement_MouseLeftButtonDown(Object sender, MouseButtonEventArgs e) {
            // Marking the press handled stops it bubbling past the tab control.
            e.Handled = true;
        }
    }
}
