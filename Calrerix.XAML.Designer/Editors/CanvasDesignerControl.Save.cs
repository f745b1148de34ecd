/*
 * Handles two designer tasks: it drops labeled controls built from schema nodes, and it turns the
 * designed pages into the XML document that gets saved or published. For a drop,
 * CreateLabeledControls makes a label and control pair for each node and registers undo. It then
 * queues FinishCreateLabeledControls on the dispatcher, which places the pairs using their
 * measured sizes. For a save, PrepareSave strips design-time state from the live pages container,
 * serializes it and restores that state in a finally block. It then parses the XAML into a
 * separate copy and adds components and images to it. PrepareFormForSave and
 * PrepareFormControlForSave remove design extenders from that copy before it is serialized again
 * inside a StackPanel.
 */
using Calrerix.Controls.Design;
using Calrerix.Forms.Silverlight.Controls;
using Calrerix.Studio.Core;
using Calrerix.Studio.Core.Designers;
using Calrerix.Studio.Core.Metadata;
using Calrerix.Studio.Core.Project;
using Calrerix.Studio.Core.Toolbox;
using Calrerix.Studio.Core.XAML;
using Calrerix.Studio.Core.XmlSchema;
using Calrerix.XAML.Designer.Controls;
using Calrerix.XAML.Designer.Options;
using Calrerix.XAML.Designer.Validations;
using Adospace.AvalonDock;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.Xml;


namespace Calrerix.XAML.Designer.Editors
{
	/// <summary>
	/// Interaction logic for CanvasDesignerControl.xaml
	/// </summary>
    public partial class CanvasDesignerControl : DocumentContent, ITabDocument, IParentTabDocument, IFormDesigner, IDesignFormContainer, IOutlineSource
    {
        #region Context Drop

        /// <summary>
        /// This method drops predefined controls (ctrlType instances) generated
        /// from client application schema.
        /// </summary>
        /// <param name="nodes"></param>
        /// <param name="ptStart">Point of origin</param>
        private void CreateLabeledControls(IEnumerable<SchemaNode> nodes, Type ctrlType, Point ptStart,
                                           IDesignControlsContainer parent)
        {
            // The sequence is enumerated twice, once by Count() and once by the foreach, so it
            // must yield the same nodes both times or the options array will not match.
            if (nodes == null)
                throw new ArgumentNullException("nodes");

            // IsSubclassOf is false for FrameworkElement itself, so only strictly derived control
            // types pass this check.
            if (ctrlType == null || !ctrlType.IsSubclassOf(typeof(FrameworkElement)))
                throw new ArgumentException("ctrlType argument is null or is not FrameworkElement type!");

            // This overload takes its layout from the designer options; the public overload below
            // receives the same four values from its caller.
            var direction = FormsDesignerOptions.XmlSchemaDropDefaultDirection;
            var lblPlace = FormsDesignerOptions.XmlSchemaDropDefaultLabelPlace;
            var spaceLabel = FormsDesignerOptions.XmlSchemaDropLabelSpace;
            var spaceCtrl = FormsDesignerOptions.XmlSchemaDropControlSpace;

            DropSchemaNodeOptions[] options = new DropSchemaNodeOptions[nodes.Count()];

            int index = 0;
            foreach (var node in nodes)
                options[index++] = new DropSchemaNodeOptions(node, ctrlType);

            // Every node gets the same control type here; the public overload allows a different
            // ControlType for each entry.
            CreateLabeledControls(options, direction, lblPlace,
                                  spaceLabel, spaceCtrl, ptStart, parent);
        }

        /// <summary>
        /// This method drops predefined controls (TextBox instances) generated
        /// from client application schema.
        /// </summary>
        /// <param name="nodes"></param>
        /// <param name="ptStart">Point of origin</param>
        /// <param name="direction">Next control placement</param>
        /// <param name="labelPlace">Label placement</param>
        public void CreateLabeledControls(DropSchemaNodeOptions[] nodesOptions, DropDirection direction, LabelPlacement labelPlace,
                                          int spcLblCtrl, int spcControls, Point ptStart, IDesignControlsContainer parent)
        {
            // An empty array still deselects everything and schedules the finish step, which then
            // places nothing and only refreshes the property view.
            if (nodesOptions == null)
                throw new ArgumentNullException("nodesOptions");

            //Deselect all
            _services.DeselectAll(null);

            Type ctrlType;
            TextBlockBorder lblCtrl;
            FrameworkElement ctrl;
            // Pairs are interleaved: even slots hold labels and odd slots hold controls. For 3
            // nodes the array has 6 entries, and node 1 uses slots 2 and 3.
            // FinishCreateLabeledControls relies on this layout when it steps by two.
            FrameworkElement[] elements = new FrameworkElement[nodesOptions.Length * 2];

            for (int i = 0; i < nodesOptions.Length; i++)
            {
                ctrlType = nodesOptions[i].ControlType;

                //Create controls
                lblCtrl = new TextBlockBorder();
                // Activator.CreateInstance needs a public parameterless constructor on the control
                // type.
                ctrl = Activator.CreateInstance(ctrlType) as FrameworkElement;

                elements[i * 2] = lblCtrl;
                elements[i * 2 + 1] = ctrl;

                //Set default properties for new controls
                SetDefaultProperties(lblCtrl, true);
                // Passing true also applies the default control style after the toolbox default
                // properties are set.
                SetDefaultProperties(ctrl, true);

                //Assign value to control
                lblCtrl.Text = nodesOptions[i].Node.NodeName;

                //Assing source mapping
                SourceMappingBase[] sms = _studioSandbox.GetSourceMapping(ctrlType);
                // Only the first mapping returned for the control type is used, and nodes with no
                // mapping keep their existing Source.
                if (sms != null && sms.Length > 0)
                {
                    // This changes the caller's schema node: its Source is set to a new mapping
                    // bound to the control just created.
                    nodesOptions[i].Node.Source = new SourceMapping(sms[0], ctrl);

                    if (sms[0].ValueType == ESchemaValueType.Grid)
                    {
                        // For grid-valued mappings, a positive-infinity Row marks all rows, and
                        // the column is fixed to "0".
                        nodesOptions[i].Node.Source.Row = Double.PositiveInfinity;  //fill all rows
                        nodesOptions[i].Node.Source.Column = "0";
                    }
                }
            }

            // Undo is registered for all labels and controls before they are positioned. A null
            // parent passes a null layer.
            RegisterUndoNewControls(elements, parent?.GetActiveDesignerLayer());

            // The finish step reads this list by position: 0 elements, 1 start point, 2 direction,
            // 3 label placement, 4 design panel, 5 label spacing, 6 control spacing. Adding items
            // in a different order breaks its casts.
            List<object> param = new List<object>(7);
            param.Add(elements);
            param.Add(ptStart);
            param.Add(direction);
            param.Add(labelPlace);
            param.Add(this.CurrentDesignPanel);
            param.Add(spcLblCtrl);
            param.Add(spcControls);

            //Finish creating labeled controls at background dispatcher priority.
            this.Dispatcher.BeginInvoke(new ParameterizedThreadStart(FinishCreateLabeledControls),
                                        System.Windows.Threading.DispatcherPriority.Background, new object[] { param });
        }

        /// <summary>
        /// Runs later at Background dispatcher priority, after work queued at higher priorities.
        /// This matters because it reads ActualWidth and ActualHeight, which only have values once
        /// layout has measured the new elements.
        /// </summary>
        private void FinishCreateLabeledControls(object param)
        {
            List<object> parameters = param as List<object>;

            FrameworkElement[] elements = parameters[0] as FrameworkElement[];
            Point ptStart = (Point)parameters[1];
            DropDirection direction = (DropDirection)parameters[2];
            LabelPlacement placement = (LabelPlacement)parameters[3];
            // The panel is the one that was current when the drop started, and its rendered size
            // is the wrap boundary used below.
            Size panelSize = ((Panel)parameters[4]).RenderSize;

            double doubleX, tempX;
            // tempX/tempY is the position of the next label and doubleX/doubleY the position of
            // its control. Both start at the rounded drop point, and ptStart is a local copy, so
            // the caller's point does not change.
            tempX = doubleX = ptStart.X = CanvasDesignerServices.Round(ptStart.X);
            double doubleY, tempY;
            tempY = doubleY = ptStart.Y = CanvasDesignerServices.Round(ptStart.Y);
            int spcControls = (int)parameters[6];
            int spcLblCtrl = (int)parameters[5];

            double incX = 0;
            double incY = 0;

            // With labels in front, every control is offset by the widest label so the controls
            // line up in one column. For labels 40, 70 and 55 wide, maxLblCol is 70.
            double maxLblCol = 0;
            if (placement == LabelPlacement.Infront)
            {
                // Stepping by two from index 0 visits only the labels.
                for (int i = 0; i < elements.Length; i+=2)
                    if (maxLblCol < elements[i].ActualWidth)
                        maxLblCol = elements[i].ActualWidth;
            }

            TextBlockBorder lblCtrl;
            FrameworkElement ctrl;

            for (int i = 0; i < elements.Length; i+=2)
            {
                lblCtrl = elements[i] as TextBlockBorder;
                ctrl = elements[i + 1];

                //Adjust label name
                lblCtrl.LabelFor = ctrl.Name;

                //place lbl
                _services.PlaceControl(lblCtrl, tempX, tempY);

                // For a placement other than Infront or Above, the control position and increments
                // keep their values from the previous pair, which are the start point and zero for
                // the first pair.
                switch (placement)
                {
                    case LabelPlacement.Infront:

                        // Example: tempX 10, spcLblCtrl 5 and maxLblCol 70 put the control at x 85
                        // on the label's row.
                        doubleX = tempX + spcLblCtrl + maxLblCol;
                        doubleY = tempY;

                        // The pair's footprint is the label column plus the gap plus the control
                        // width. Its height is the taller of the two.
                        incX = maxLblCol + spcLblCtrl + ctrl.ActualWidth;
                        incY = Math.Max(lblCtrl.ActualHeight, ctrl.ActualHeight);

                        break;
                    case LabelPlacement.Above:

                        doubleX = tempX;
                        // Example: a label 20 high at y 10 with spcLblCtrl 5 puts the control at y
                        // 35, directly under the label.
                        doubleY = tempY + spcLblCtrl + lblCtrl.ActualHeight;

                        // When stacked, the pair is as wide as the wider element and as tall as
                        // both heights plus the gap.
                        incX = Math.Max(lblCtrl.ActualWidth, ctrl.ActualWidth);
                        incY = lblCtrl.ActualHeight + spcLblCtrl + ctrl.ActualHeight;

                        break;
                }

                // Moves the cursor for the next pair. Diagonal moves it in both axes by the
                // footprint plus spcControls.
                switch (direction)
                {
                    case DropDirection.Horizontal:

                        tempX += incX + spcControls;

                        break;
                    case DropDirection.Vertical:

                        tempY += incY + spcControls;

                        break;
                    case DropDirection.Diagonal:

                        tempX += incX + spcControls;
                        tempY += incY + spcControls;

                        break;
                }

                // Wrapping happens after this pair's label and control positions are already
                // fixed, so only later pairs move. X goes back to 0, not to the drop point.
                // Example: on a panel 500 wide, tempX 520 becomes 0 and tempY grows by incY +
                // spcControls.
                if (tempX > panelSize.Width)
                {
                    tempX = 0;
                    tempY += incY + spcControls;
                }

                // When the cursor passes the panel height, Y goes back to 0 and the next pairs
                // shift right by one footprint.
                if (tempY > panelSize.Height)
                {
                    tempY = 0;
                    tempX += incX + spcControls;
                }

                //place ctrl
                _services.PlaceControl(ctrl, doubleX, doubleY);
            }

            // Refreshes the property view for whichever item the services report as focused after
            // the placement.
            ShowProperties(_services.FocusedItem);
        }

        #endregion //Context Drop

        #region Parent container

        /// <summary>
        /// The search stops at the NDFormPage that holds the reference, so containers outside that
        /// page are never returned.
        /// </summary>
        internal IDesignControlsContainer FindParentContainer(FrameworkElement reference)
        {
            NDFormPage pageStop = VisualTreeWalker.FindParent<NDFormPage>(reference);
            return FindParentContainer<IDesignControlsContainer>(reference, pageStop);
        }

        /// <summary>
        /// Walks up the logical Parent chain recursively, starting with the parent, so the
        /// reference itself is never tested. It returns null when the stop element is reached. If
        /// the chain ends first, the next call gets null and throws ArgumentNullException.
        /// </summary>
        internal T FindParentContainer<T>(FrameworkElement reference, FrameworkElement parentStop) where T: class
        {
            if (reference == null)
                throw new ArgumentNullException("reference");

            FrameworkElement parent = reference.Parent as FrameworkElement;
            if (parentStop != null && parent == parentStop)
                return default(T);

            if (parent is T)
                return parent as T;
            else
                return FindParentContainer<T>(parent, parentStop);
        }

        #endregion //Parent container

        #region Utilities

        /// <summary>
        /// Clears the local values of the type's editable dependency properties, except the
        /// non-reset ones. It then reapplies the toolbox defaults without the default style, again
        /// leaving the non-reset properties alone.
        /// </summary>
        private void ResetControlProperties(FrameworkElement element)
        {
            Type eType = element.GetType();

            var propList = _studioSandbox.GetControlEditableProperties(null, eType);

            foreach (var prop in propList)
            {
                if (!DefaultStyle.IsNonResetProperty(prop.Name))
                {
                    // Editable properties that have no matching dependency property are left
                    // untouched.
                    DependencyProperty dp = TypeHelper.GetDependencyPropertyByName(eType, prop.Name);
                    if (dp != null)
                        element.ClearValue(dp);
                }
            }

            SetDefaultProperties(element, false, true);
        }

        /// <summary>
        /// Default values come from the toolbox item registered for the element's runtime type.
        /// They are resolved through reflection on the item's ControlType and written with
        /// PropertyInfo.SetValue.
        /// </summary>
        private void SetDefaultProperties(FrameworkElement element, bool applyDefaultStyle, bool skipNonResetProps = false)
        {
            PropertyInfo pi;

            ToolboxItem item = _studioSandbox.GetToolboxItem(element.GetType());
            foreach (var dp in item.DefaultProperties)
            {
                // When skipNonResetProps is false, every default property is applied. When it is
                // true, the ones DefaultStyle marks as non-reset are skipped.
                if (!skipNonResetProps ||
                    !DefaultStyle.IsNonResetProperty(dp.Name))
                {
                    pi = item.ControlType.GetProperty(dp.Name);
                    if (pi != null)
                    {
                        var val = dp.ProcessValue(pi);
                        // ProcessValue returning UnsetValue means there is no value to apply, so
                        // the property keeps its current value.
                        if (val != DependencyProperty.UnsetValue)
                            pi.SetValue(element, val, null);
                    }
                    else
                    {
                        // A default naming a property the control type lacks is only traced; the
                        // loop goes on with the next default.
                        System.Diagnostics.Trace.WriteLine("[" + item.Name + "]: Property doesn't exist (" + dp.Name + "=\"" + dp.ValueText + "\")!");
                    }
                }
            }

            // Apply style to new controls...
            if (applyDefaultStyle)
                ApplyDefaultControlStyle(element);
        }

        #endregion Utilities

        #region IO Operations

        /// <summary>
        /// Returns null when duplicate names are found, which PublishSaveAsync treats as a
        /// cancelled save. Otherwise it returns the postprocessed XML of a detached copy of the
        /// form. The live container is changed and then restored during serialization, except for
        /// its size and context menus.
        /// </summary>
        protected XmlDocument PrepareSave(NDFormPagesContainer pagesContainer, bool publish, bool storeComponents = true)
        {
            List<ControlInfo> badElements = new List<ControlInfo>();
            // badElements collects every control whose Name appears more than once, ordered by
            // name and then page. The user sees them all in one message, and each one is
            // highlighted.
            if (!NamesAreUnique(pagesContainer, ref badElements))
            {
                StringBuilder message = new StringBuilder(256);
                message.AppendLine(Properties.Resources.ErrSaveNonUniqueNames);
                message.AppendLine();
                foreach (ControlInfo ci in badElements)
                {
                    message.AppendLine();
                    // Each line reads like "    name [TypeName] - Page n", built from the
                    // element's Name, its runtime type name and its page index.
                    message.AppendFormat(String.Format("    {0} [{1}] - Page {2}", ci.Element.Name, ci.Element.GetType().Name, ci.PageIndex));
                }
                _studioSandbox.ShowMessage(message.ToString(), Properties.Resources.ErrTrouble, MessageBoxButton.OK,
                                           MessageBoxImage.Hand);

                // Selection is cleared and HilightControl is called with null before it is called
                // once for each duplicate control.
                _services.DeselectAll(null);
                HilightControl(null);
                foreach(ControlInfo ci in badElements)
                    HilightControl(ci);

                return null; //don't save!
            }

            //Set proper positions
            pagesContainer.ClearValue(FrameworkElement.HeightProperty);
            // Height and Width are cleared so the serialized container has no fixed size. Nothing
            // in this method sets them back on the live container.
            pagesContainer.ClearValue(FrameworkElement.WidthProperty);

            // The current page is remembered before its property is cleared, and it is restored at
            // the end of the finally block.
            NDFormPage curPage = pagesContainer.FormPage;
            pagesContainer.ClearValue(NDFormPagesContainer.CurrentPageProperty);

            //Rename empty
            _services.RenamePages(pagesContainer, _outlineListener);

            //Traverse all forms, for current hierarchy : for containers assign behaviors
            Dictionary<IDesignControlsContainer, List<object[]>> adorners = new Dictionary<IDesignControlsContainer, List<object[]>>();
            int index;
            // The same element sequence is walked again in the finally block to put back what is
            // removed here.
            IEnumerable<FrameworkElement> elements = pagesContainer.EnumerateElements();
            foreach (FrameworkElement element in elements)
            {
                element.ClearValue(FrameworkElement.ContextMenuProperty);
                // Each decorator layer of a design container is taken out of its parent panel so
                // it is not serialized. Its panel and index are recorded first so it can be
                // reinserted at the same slot.
                if (element is IDesignControlsContainer)
                {
                    var container = element as IDesignControlsContainer;
                    var decorators = container.GetAllDecoratorLayers();
                    if (decorators != null)
                    {
                        foreach (AdornerDecorator ad in decorators)
                        {
                            Panel parent = ad?.Parent as Panel;
                            if (parent != null) {
                                Panel parentPanel = parent;
                                // The index is read before Remove, while the decorator is still a
                                // child of the panel.
                                index = parentPanel.Children.IndexOf(ad);

                                List<object[]> decorList;
                                // Each container gets its own list of [panel, index, decorator]
                                // entries.
                                if (!adorners.TryGetValue(container, out decorList))
                                {
                                    decorList = new List<object[]>(1);
                                    adorners[container] = decorList;
                                }
                                adorners[container].Add(new object[] { parentPanel, index, ad });
                                //Remove decorator
                                parentPanel.Children.Remove(ad);
                            }
                        }
                    }
                }
            }

            // The grid is taken out of its parent panel for serialization and inserted again at
            // index 0 afterwards.
            Panel gridParent = theGrid.Parent as Panel;
            if (gridParent != null)
                gridParent.Children.Remove(theGrid);

            // The image resources are captured before the resource dictionary is cleared. Only
            // these entries are written back to the live container later in this method.
            var resources = pagesContainer.ImageResources;
            pagesContainer.Resources.Clear();

            // Elements hidden in the designer are given their form visibility so the XAML shows
            // them as the form defines them. The finally block sets all of them back to Collapsed.
            var _hiddenList = _services.HiddenElements;
            foreach (var he in _hiddenList)
                he.Element.Visibility = he.Visibility;

            string content = "";
            // The finally block restores the live designer even when serialization throws; the
            // exception still reaches the caller.
            try
            {
                //Serialize Xaml
                content = XamlSerializer.Write(pagesContainer);
            }
             finally
            {
                //Restore all decorators
                foreach (FrameworkElement element in elements)
                {
                    // Context menus cleared before serialization are set to null here rather than
                    // restored.
                    element.ContextMenu = null;
                    if (element is IDesignControlsContainer)
                    {
                        List<object[]> decorList;
                        var container = element as IDesignControlsContainer;
                        // Decorators are reinserted in recording order at the indices captured
                        // during removal.
                        if (container != null && adorners.TryGetValue(container, out decorList))
                        {
                            foreach (var decorInfo in decorList)
                                ((Panel)decorInfo[0]).Children.Insert((int)decorInfo[1], (FrameworkElement)decorInfo[2]);
                        }
                    }
                }
                adorners.Clear();

                foreach (var he in _hiddenList)
                    he.Element.Visibility = Visibility.Collapsed;

                // The grid goes back as the first child of the same parent it was removed from.
                if (gridParent != null)
                    gridParent.Children.Insert(0, theGrid);

                // Restores the page that was current before CurrentPageProperty was cleared.
                pagesContainer.FormPage = curPage;
            }

            /* Postprocess xaml code */
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(content);

            //Flatten some text properties with embedded elements in its values. This is very
            //important for databinding operations. All bindings inside of these text properties
            //are lost otherwise.
            XmlElement cnvElem = doc.DocumentElement;
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
            // XPath cannot match the unprefixed XAML default namespace, so the WPF presentation
            // namespace is bound to the prefix "wpf" for the query below.
            nsmgr.AddNamespace("wpf", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");

            // The XPath selects the Location attributes of TextDecoration elements;
            // TextDecorations is the property those values are flattened into.
            XamlFlattenAttributesEx(cnvElem, "//wpf:TextDecoration/@Location", "TextDecorations", true, nsmgr);

            //Read the postprocessed xml back into a working copy of the form
            content = doc.OuterXml;

            // Parsing the postprocessed XAML builds a separate object tree. All later additions
            // and stripping act on this copy, which keeps them off the designer.
            NDFormPagesContainer formCopy = XamlReader.Parse(content) as NDFormPagesContainer;

            // Components are cloned into the design panel of the first page at position 0,0. The
            // originals stay in the component panel.
            if (storeComponents)
            {
                //Store components to the first page
                var formPC = GetPageDesignPanel((formCopy.Children[0]) as NDFormPage);

                foreach (ComponentItem item in componentPanel.Items)
                {
                    if (item != null && item.Element != null && formPC != null)
                    {
                        // The clone is cast directly to IDesignerComponent before InitComponent is
                        // called, so every component element must implement that interface.
                        FrameworkElement clone = XamlSerializer.Clone(item.Element) as FrameworkElement;
                        Canvas.SetTop(clone, 0);
                        Canvas.SetLeft(clone, 0);
                        ((IDesignerComponent)clone)?.InitComponent(null, null);
                        formPC.Children.Add(clone);
                    }
                }
            }

            // Add Image resources to form...
            foreach (KeyValuePair<string, BitmapImage> kvp in resources)
            {
                // Each image is added twice: as Base64 under "B64" plus its key, and as the bitmap
                // under the key itself. For key "logo" the Base64 entry is "B64logo".
                String b64ResKey = ("B64" + kvp.Key);

                NDBitmapSource randSrc = new NDBitmapSource(NDImage.ImageToBase64(kvp.Value))
                {
                    OriginalUri = kvp.Value.UriSource
                };

                formCopy.Resources[b64ResKey] = randSrc;
                formCopy.Resources[kvp.Key] = kvp.Value;
            }

            /* Continue preparations */
            StackPanel form = PrepareFormForSave(formCopy, publish);

            // Restore Image resources to pagesContainer...
            foreach (KeyValuePair<string, BitmapImage> kvp in resources)
            {
                // After preparation the bitmap entry is removed from the copy, so only the Base64
                // entry is serialized. The bitmap is written back into the live container, whose
                // resources were cleared earlier.
                formCopy.Resources.Remove(kvp.Key);   // remove the bitmap

                pagesContainer.Resources[kvp.Key] = kvp.Value;
            }

            //Store xaml code in string
            content = XamlSerializer.Write(form);

            // The wrapped form is serialized a second time and loaded into a new document for
            // final postprocessing.
            XmlDocument saveDoc = new XmlDocument();
            saveDoc.LoadXml(content);

            //Adjust content
            PostprocessXmlForm(saveDoc);

            return saveDoc;
        }
        
        /// <summary>
        /// Modifies the detached copy in place and wraps it in a new StackPanel. The form must be a
        /// root element, which holds for the tree produced by XamlReader.Parse.
        /// </summary>
        protected StackPanel PrepareFormForSave(NDFormPagesContainer form, bool publish)
        {
            //Adjust content (eliminate all design extenders)
            form.ClearValue(UIElement.ClipToBoundsProperty);
            form.ClearValue(FrameworkElement.FocusableProperty);
            form.ClearValue(UIElement.VisibilityProperty);

            foreach (NDFormPage page in form.Children)
            {
                // The typed foreach casts every child to NDFormPage; a child of another type makes
                // the cast throw.
                if (page == null)
                    continue;

                page.ClearValue(UIElement.EffectProperty);
                page.ClearValue(UIElement.VisibilityProperty);

                //Remove Decorator
                AdornerDecorator dec = (page.Children[0]) as AdornerDecorator;
                // The decorator in the first slot is replaced by its child, but the child is
                // appended at the end of Children, not at index 0.
                if (dec != null)
                {
                    UIElement child = dec.Child;
                    //Replace Decorator with its Child
                    page.Children.Remove(dec);    //Remove Decorator
                    dec.Child = null;      //Be sure remove child from decorator, otherwise XmlSerialization throw error

                    page.Children.Add(child);  //Return child element
                }
                
                // Every remaining page child is cast to Panel, and each panel is given the page's
                // height.
                foreach (Panel panel in page.Children)
                    if (panel != null)
                    {
                        //Remove default properties
                        panel.ClearValue(FrameworkElement.FocusableProperty);
                        panel.SetValue(FrameworkElement.HeightProperty, page.Height);
                        FrameworkElement fel;
                        // The loop runs backward by index; replacing a custom control removes and
                        // inserts at the same index, so the count stays the same.
                        for (int i = panel.Children.Count - 1; i >= 0; i--)
                        {
                            fel = panel.Children[i] as FrameworkElement;
                            PrepareFormControlForSave(form, fel);
                        }
                    }
            }

            // The XML schema and its target system are stored only for a save, not a publish, and
            // only when the schema has a root element.
            if (!publish && _xmlSchema.RootElement != null)
            {
                form.Resources[XMLSCHEMA_RESKEY] = _xmlSchema.GetXml().OuterXml;
                form.Resources[XMLSCHEMA_TARGETSYSTEMUID_RESKEY] = _xmlSchema.TargetSystem.Uid;
                form.Resources[XMLSCHEMA_TARGETSYSTEMNAME_RESKEY] = _xmlSchema.TargetSystem.Name;
            }
            
            // Metadata is stored in both save and publish modes whenever it has at least one
            // entry.
            if (_metadata != null && _metadata.Count > 0)
                form.SetMetadata(_metadata.GetXml().OuterXml);

            // Default styles are copied into the form resources only when saving.
            if (!publish)
                StoreStylesToResources(form.Resources, _defaultStyles);

            return new StackPanel() { Children = { form } };
        }

        /// <summary>
        /// Builds the design-time object for a loaded control: the configuring type for this
        /// document type and element type is created, given the element's editable properties and
        /// initialized, then configured from the element. It returns false when no type is
        /// registered or the instance is not an IDesignCustomControl.
        /// </summary>
        internal bool TryDeconfigureControl(FrameworkElement element, out FrameworkElement copy)
        {
            copy = null;
            Type tDesignCust = StudioSandbox.GetConfiguringObjectType(DocumentType.Uid, element.GetType());
            if (tDesignCust != null)
            {
                IDesignCustomControl configObj = Activator.CreateInstance(tDesignCust) as IDesignCustomControl;

                if (configObj != null)
                {
                    // Get the current configuring element
                    CopyEditableProperties(element, configObj as FrameworkElement, false);

                    InitDesignControl(configObj as FrameworkElement);
                    configObj.ConfigureFromLoad(element);

                    copy = configObj as FrameworkElement;
                    return true;
                }
            }
            return false;
        }

		/// <summary>
		/// Processes children depth-first before the element itself. Custom design controls are
		/// swapped in their parent panel for the serialized object they produce, and design-only
		/// property values are then cleared from whichever element remains.
		/// </summary>
		private void PrepareFormControlForSave(NDFormPagesContainer parentPagesContainer, FrameworkElement element)
        {
            if (element == null)
                return;

            #region Handle child elements in container

            var designContainer = element as IDesignControlsContainer;
            if (designContainer != null)
            {
                designContainer.InitDesign(parentPagesContainer, typeof(Canvas));

                // The children are copied into an array first because recursion can remove and
                // insert elements in the container while it is being walked.
                FrameworkElement[] elementList = designContainer.EnumerateElements().ToArray();
                foreach (FrameworkElement child in elementList)
                    PrepareFormControlForSave(parentPagesContainer, child);     //use recursion
            }

            #endregion

            #region Handle user controls

            var designer = element as IDesignCustomControl;
            if (designer != null)
            {
                //First initialize ...
                FrameworkElement copy = designer.CreateSerializedObject();

                // When CreateSerializedObject returns null, the design control is kept and only
                // its properties are cleaned.
                if(copy != null)
                {
                    // Copy editable properties
                    CopyEditableProperties(element, copy, true);

                    designer.InitDesign(parentPagesContainer);
                    //... then save
                    designer.ConfigureForSave(copy);

                    // Without a Panel parent the copy is not inserted anywhere, yet the cleanup
                    // below still acts on the copy.
                    Panel parent = element.Parent as Panel;
                    if (parent != null)
                    {
                        int index = parent.Children.IndexOf(element);
                        parent.Children.RemoveAt(index);
                        if (copy != null)
                            parent.Children.Insert(index, copy);
                    }
                    element = copy;
                }
            }

            #endregion

            //Finally ...
            if (element != null)
            {
                element.ClearValue(UIElement.ClipToBoundsProperty);
                element.ClearValue(FrameworkElement.FocusableProperty);
                element.ClearValue(FrameworkElement.CursorProperty);
                element.ClearValue(FrameworkElement.MinHeightProperty);
                element.ClearValue(FrameworkElement.MinWidthProperty);
                element.ClearValue(DesignerProperties.IsInDesignModeProperty);

                NDTextBox ndTextBox = element as NDTextBox;
                if (ndTextBox != null)
                {
                    //We should ensure here that RegEx validation role will be correctly serialized
                    DesignRegularExpressionRole regExpRole = ndTextBox.ValidationRole as DesignRegularExpressionRole;
                    if (regExpRole != null)
                    {
                        ndTextBox.ValidationRole = RegExpRoleStrip(regExpRole);
                    }
                }

                Visibility formVisibility;
                // Elements hidden in the designer get back the visibility recorded for the form.
                if (_services.IsElementHidden(element, out formVisibility))
                {
                    element.Visibility = formVisibility;
                }
                
                // Hidden is saved as Collapsed.
                if (element.Visibility == Visibility.Hidden)
                    element.Visibility = Visibility.Collapsed;

                Type eType = element.GetType();
                // The content property name is cached by the type's short Name, so two types with
                // the same short name share one entry.
                if (!_contentPropertyCache.ContainsKey(eType.Name))
                {
                    ContentPropertyAttribute cpAttr = TypeDescriptor.GetAttributes(eType)[typeof(ContentPropertyAttribute)] as ContentPropertyAttribute;
                    if (cpAttr != null)
                        _contentPropertyCache[eType.Name] = cpAttr.Name;
                }
            }
        }

        /// <summary>
        /// A null role maps to null.
        /// </summary>
        private RegularExpressionRole RegExpRoleStrip(DesignRegularExpressionRole roleEx)
        {
            if(roleEx != null)
                return new RegularExpressionRole()
                {
                    Pattern = roleEx.Pattern,
                    ValidationError = roleEx.ValidationError,
                    Data = roleEx.Encode()
                };
            return null;
        }

        /// <summary>
        /// Duplicates are found across all controls returned by QueryAllControls. Example: names A,
        /// B and A on pages 1, 2 and 3 add both A entries, page 1 before page 3. A null container
        /// returns true without any check. Entries are appended to the list, which is never cleared
        /// here.
        /// </summary>
        protected bool NamesAreUnique(NDFormPagesContainer pagesContainer, ref List<ControlInfo> badElements)
        {
            if (pagesContainer == null)
                return true;

            badElements.AddRange(QueryAllControls(null).
                                GroupBy(ci => ci.Element.Name).
                                Where(g => g.Count() > 1).ToDictionary(g => g.Key, g2 => g2.Select(ci => ci)).
                                SelectMany(p => p.Value).
                                OrderBy(ci => ci.Element.Name).
                                ThenBy(ci => ci.PageIndex));

            return badElements.Count == 0;
        }

        #endregion //IO Operations
    }
}
