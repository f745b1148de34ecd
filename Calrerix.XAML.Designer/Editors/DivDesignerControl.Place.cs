using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Calrerix.Controls.Design;
using Calrerix.Forms.Silverlight.Controls;
using Calrerix.Studio.Core.Designers;
using Calrerix.Studio.Core.XmlSchema;

namespace Calrerix.XAML.Designer.Editors
{
    /// <summary>
    /// Placing controls into the flow of the form (Div designer): new, pasted, wrapped and
    /// restored controls, labelled controls created from schema nodes, zoom.
    /// </summary>
    public partial class DivDesignerControl
    {
        private int _zoom = 100;

        /// <summary>Zoom of the design area in percent (20 - 400).</summary>
        public int Zoom
        {
            get { return _zoom; }
            set
            {
                _zoom = Math.Max(20, Math.Min(400, value));
                designGrid.LayoutTransform = _zoom == 100 ? Transform.Identity : new ScaleTransform(_zoom / 100.0, _zoom / 100.0);
            }
        }

        /// <summary>
        /// Puts a control into the panel at the child index (appended when negative), or a
        /// component into the component panel. The control is prepared for design when it is
        /// loaded (newElement_Loaded): it then gets the focus (focus) or is selected, and with
        /// rename it gets a new name even if its name is free (a pasted copy).
        /// </summary>
        internal void PlaceControlOnForm(FrameworkElement element, Panel parent, bool focus = false, int index = -1, bool rename = false)
        {
            if (element is IDesignerComponent)
            {
                // components are never loaded into the page: prepared (and shown in the component panel) at once
                PrepareDesignerControl(element, true, rename);
                return;
            }

            // a control moved to another place (e.g. into a wrapping div) is prepared again there
            if (_services.IsElementRegistered(element, out _))
                _services.Unregister(element);

            if (parent == null)
                parent = CurrentDesignPanel;
            if (index < 0 || index > parent.Children.Count)
                index = parent.Children.Add(element);
            else
                parent.Children.Insert(index, element);
            ReportOutlineAdd(parent, element, null, index);

            element.Resources[FocusAfterLoadResKey] = focus;
            if (rename)
                element.Resources[RenameAfterLoadResKey] = true;

            RoutedEventHandler clearRename = null;
            clearRename = (sender, e) =>
            {
                element.Loaded -= clearRename;
                element.Resources.Remove(RenameAfterLoadResKey);
            };
            element.Loaded += newElement_Loaded;
            element.Loaded += clearRename;

            // an element moved within the loaded page is not loaded again: finish it here
            if (element.IsLoaded)
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (element.Resources.Contains(FocusAfterLoadResKey))
                    {
                        newElement_Loaded(element, EventArgs.Empty);
                        clearRename(element, null);
                    }
                }), DispatcherPriority.Loaded);
        }

        /// <summary>
        /// Prepares the controls inside a panel for design (nested divs and containers
        /// included); forCurrentPage registers them with the designer services when they are on
        /// the current page (for the current page's own design panel the page is registered
        /// too). preparePanel prepares the panel itself as well.
        /// </summary>
        internal void PrepareDesignerControls(Panel panel, bool forCurrentPage, bool renameCopy, bool preparePanel = false)
        {
            if (panel == null)
                return;

            if (preparePanel)
                PrepareDesignerControl(panel, forCurrentPage, renameCopy);

            foreach (FrameworkElement element in panel.EnumerateElements(false, false).ToArray())
                PrepareDesignerControl(element, forCurrentPage, renameCopy);

            if (forCurrentPage && ndPagesContainer.FormPage != null && panel == GetPageDesignPanel(ndPagesContainer.FormPage))
                _services.RegisterPage(ndPagesContainer.FormPage);
        }

        /// <summary>
        /// Creates a label and a control for each schema node and inserts them into the panel
        /// from the child index on: the label before or after its control, each (or both
        /// together) wrapped in a div if asked.
        /// </summary>
        private void CreateLabeledControls(DropSchemaNodeOptions[] nodesOptions, Panel parent, int startChildIndex,
            LabelPlacementDiv labelPlacement, bool labelsInDiv, bool controlsInDiv, bool allInDiv)
        {
            if (nodesOptions == null)
                throw new ArgumentNullException("nodesOptions");

            var elements = new List<FrameworkElement>(nodesOptions.Length * 2);
            var labels = new Dictionary<TextBlockBorder, FrameworkElement>(nodesOptions.Length);
            foreach (var option in nodesOptions)
            {
                var label = new TextBlockBorder();
                var control = Activator.CreateInstance(option.ControlType) as FrameworkElement;
                SetDefaultProperties(label, true);
                SetDefaultProperties(control, true);
                label.Text = option.Node.NodeName;
                labels[label] = control;

                // map the node to the control
                SourceMappingBase[] sms = _studioSandbox.GetSourceMapping(option.ControlType);
                if (sms != null && sms.Length > 0)
                {
                    option.Node.Source = new SourceMapping(sms[0], control);
                    if (sms[0].ValueType == ESchemaValueType.Grid)
                    {
                        option.Node.Source.Row = Double.PositiveInfinity;  // fill all rows
                        option.Node.Source.Column = "0";
                    }
                }

                FrameworkElement labelPart = labelsInDiv ? new DivPanel { Children = { label } } : (FrameworkElement)label;
                FrameworkElement controlPart = controlsInDiv ? new DivPanel { Children = { control } } : control;
                var pair = labelPlacement == LabelPlacementDiv.After
                    ? new[] { controlPart, labelPart }
                    : new[] { labelPart, controlPart };

                if (allInDiv)
                {
                    var div = new DivPanel();
                    div.Children.Add(pair[0]);
                    div.Children.Add(pair[1]);
                    elements.Add(div);
                }
                else
                    elements.AddRange(pair);
            }

            var newElements = elements.ToArray();
            RegisterUndoNewControls(newElements, newElements, new ContainerPanelInfo(null, parent), startChildIndex);

            // the controls get their names when they are loaded: the labels point at them afterwards
            Dispatcher.BeginInvoke(new Action(() =>
            {
                foreach (var label in labels)
                    label.Key.LabelFor = label.Value.Name;
            }), DispatcherPriority.Background);
        }
    }
}
