/*
 * Adds add-tab and delete-tab buttons to the resize adorner of an NDTabControl and marks
 * left-button presses on the tab control as handled. The base constructor runs first with the same
 * element and client; this one then rejects any element that is not an NDTabControl and a null
 * client, and stores the client itself.
 */
using System;
using System.Windows;
using Calrerix.Controls.Design;
using System.Windows.Input;
using Calrerix.Forms.Silverlight.Controls;
using Calrerix.XAML.Designer.Properties;

namespace Calrerix.XAML.Designer.Editors.Adorners {
    internal class TabControlResizingAdorner : ResizingAdorner {
        private NDTabControl _tabControl;

        public TabControlResizingAdorner(UIElement adornedElement, IDesignFormContainer client)
            : base(adornedElement, client) {
            _tabControl = adornedElement as NDTabControl;
            // Runs after the base constructor has already used the element.
            if(_tabControl == null) throw new ArgumentException("Invalid element type (expected NDTabControl)!");
            _client = client ?? throw new ArgumentNullException("client");
            // Handlers mark the mouse-up as handled once the tab action has run, so it does not
            // travel further.
            BuildAdornerButton("DataGridAddItemThumbStyle", Properties.Resources.TTAdornerBtnAddTab).PreviewMouseUp += new MouseButtonEventHandler(addTab_PreviewMouseUp);
            BuildAdornerButton("DataGridDelItemsThumbStyle", Properties.Resources.TTAdornerBtnDelTab).PreviewMouseUp += new MouseButtonEventHandler(delTab_PreviewMouseUp);
            _tabControl.MouseLeftButtonDown += new MouseButtonEventHandler(adornedElement_MouseLeftButtonDown);
        }

        private void addTab_PreviewMouseUp(object sender, MouseButtonEventArgs e) {
            _tabControl.NewTab();
            e.Handled = true;
        }

        private void delTab_PreviewMouseUp(object sender, MouseButtonEventArgs e) {
            _tabControl.DeleteSelectedTab();
            e.Handled = true;
        }

        private void adornedElement_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // Marking the press handled stops it bubbling past the tab control.
            e.Handled = true;
        }
    }
}
