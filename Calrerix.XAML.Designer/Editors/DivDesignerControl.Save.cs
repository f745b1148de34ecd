/*
 * Saving and loading of the Div designer's form (adapted from the Canvas designer): the form is
 * checked for unique names, stripped of design-time decorations and serialized, its XAML is
 * post-processed to the runtime (Silverlight) form and pre-processed back when loaded; custom
 * controls are swapped for their design-time counterparts and back. Divs (and other panels)
 * nest directly in a Div form, so their children are processed as well.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.Xml;
using Calrerix.Controls.Design;
using Calrerix.Forms.Silverlight.Controls;
using Calrerix.Studio.Core;
using Calrerix.Studio.Core.Designers;
using Calrerix.Studio.Core.Toolbox;
using Calrerix.Studio.Core.XAML;
using Calrerix.XAML.Designer.Controls;
using Calrerix.XAML.Designer.Validations;

namespace Calrerix.XAML.Designer.Editors
{
    public partial class DivDesignerControl
    {
        /// <summary>
        /// Clears every editable dependency property that DefaultStyle does not mark as non-reset.
        /// It then reapplies the toolbox defaults with skipNonResetProps, so those same non-reset
        /// properties stay untouched. Editable properties with no matching dependency property keep
        /// their values.
        /// </summary>
        private void ResetControlProperties(FrameworkElement element)
        {
            Type eType = element.GetType();

            var propList = _studioSandbox.GetControlEditableProperties(null, eType);

            foreach (var prop in propList)
            {
                if (!DefaultStyle.IsNonResetProperty(prop.Name))
                {
                    DependencyProperty dp = TypeHelper.GetDependencyPropertyByName(eType, prop.Name);
                    if (dp != null)
                        element.ClearValue(dp);
                }
            }

            SetDefaultProperties(element, false, true);
        }

        /// <summary>
        /// Writes each toolbox default through reflection on the toolbox item's ControlType.
        /// skipNonResetProps filters out the properties that DefaultStyle keeps across a reset. A
        /// default that names a property the type lacks is only traced, and applyDefaultStyle
        /// applies the default control style after all the values are set.
        /// </summary>
        private void SetDefaultProperties(FrameworkElement element, bool applyDefaultStyle, bool skipNonResetProps = false)
        {
            PropertyInfo pi;

            ToolboxItem item = _studioSandbox.GetToolboxItem(element.GetType());
            foreach (var dp in item.DefaultProperties)
            {
                if (!skipNonResetProps ||
                    !DefaultStyle.IsNonResetProperty(dp.Name))
                {
                    pi = item.ControlType.GetProperty(dp.Name);
                    if (pi != null)
                    {
                        // A default whose ProcessValue result is DependencyProperty.UnsetValue is
                        // skipped, so the property keeps its current value.
                        var val = dp.ProcessValue(pi);
                        if (val != DependencyProperty.UnsetValue)
                            pi.SetValue(element, val, null);
                    }
                    else
                    {
                        System.Diagnostics.Trace.WriteLine("[" + item.Name + "]: Property doesn't exist (" + dp.Name + "=\"" + dp.ValueText + "\")!");
                    }
                }
            }

            // Apply style to new controls...
            if (applyDefaultStyle)
                ApplyDefaultControlStyle(element);
        }

        /// <summary>
        /// Builds the saved XML in stages. It checks names, strips design-time state from the live
        /// container and serializes it, then restores the live container in the finally block. Next
        /// it parses the flattened XAML into a detached copy, adds components and image resources,
        /// converts the copy with PrepareFormForSave and post-processes the final XAML. Returns
        /// null when names clash, after the clashing controls are reported and highlighted.
        /// </summary>
        protected XmlDocument PrepareSave(NDFormPagesContainer pagesContainer, bool publish, bool storeComponents = true)
        {
            List<ControlInfo> badElements = new List<ControlInfo>();
            // badElements gets every control whose name is shared with another. The message lists
            // each one as name, type and page, so two TextBoxes named txtName produce two lines.
            if (!NamesAreUnique(pagesContainer, ref badElements))
            {
                StringBuilder message = new StringBuilder(256);
                message.AppendLine(Properties.Resources.ErrSaveNonUniqueNames);
                message.AppendLine();
                foreach (ControlInfo ci in badElements)
                {
                    message.AppendLine();
                    message.AppendFormat(String.Format("    {0} [{1}] - Page {2}", ci.Element.Name, ci.Element.GetType().Name, ci.PageIndex));
                }
                _studioSandbox.ShowMessage(message.ToString(), Properties.Resources.ErrTrouble, MessageBoxButton.OK,
                                           MessageBoxImage.Hand);

                // The selection is cleared and the highlight reset with null before the duplicates
                // are highlighted, so only the clashing controls stay marked.
                _services.DeselectAll(null);
                HilightControl(null);
                foreach(ControlInfo ci in badElements)
                    HilightControl(ci);

                return null; //don't save!
            }

            //Set proper positions
            pagesContainer.ClearValue(FrameworkElement.HeightProperty);
            // Height and Width are cleared before serialization so they stay out of the saved
            // XAML. They are not set back afterwards.
            pagesContainer.ClearValue(FrameworkElement.WidthProperty);

            // The current page is remembered and CurrentPageProperty is cleared so the serialized
            // form carries no page selection. The finally block sets FormPage back to the
            // remembered page.
            NDFormPage curPage = pagesContainer.FormPage;
            pagesContainer.ClearValue(NDFormPagesContainer.CurrentPageProperty);

            //Rename empty
            _services.RenamePages(pagesContainer, _outlineListener);

            //Traverse all forms, for current hierarchy : for containers assign behaviors
            Dictionary<IDesignControlsContainer, List<object[]>> adorners = new Dictionary<IDesignControlsContainer, List<object[]>>();
            int index;
            // The same elements sequence is walked again in the finally block to put the removed
            // decorators back.
            IEnumerable<FrameworkElement> elements = pagesContainer.EnumerateElements();
            foreach (FrameworkElement element in elements)
            {
                // Clearing the context menu keeps the designer's menu out of the serialized XAML.
                // The finally block sets ContextMenu to null rather than restoring it.
                element.ClearValue(FrameworkElement.ContextMenuProperty);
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
                                // Each AdornerDecorator that has a Panel parent is recorded per
                                // container as {parent panel, index at removal time, decorator},
                                // then removed. Decorators without a Panel parent stay in place
                                // and are serialized with the form.
                                index = parentPanel.Children.IndexOf(ad);

                                List<object[]> decorList;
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

            // The image resource collection is read before Resources is cleared. Its entries are
            // later added to the detached copy and finally put back into pagesContainer.Resources.
            var resources = pagesContainer.ImageResources;
            pagesContainer.Resources.Clear();

            // Elements hidden in the designer get their form visibility back for serialization.
            // The finally block collapses all of them again, whatever visibility they had before.
            var _hiddenList = _services.HiddenElements;
            foreach (var he in _hiddenList)
                he.Element.Visibility = he.Visibility;

            // content stays empty if Write throws. The exception still propagates, but only after
            // the finally block has restored the live tree.
            string content = "";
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
                    element.ContextMenu = null;
                    if (element is IDesignControlsContainer)
                    {
                        List<object[]> decorList;
                        var container = element as IDesignControlsContainer;
                        if (container != null && adorners.TryGetValue(container, out decorList))
                        {
                            // Decorators are reinserted in the order they were removed, each at
                            // the index recorded when it was taken out.
                            foreach (var decorInfo in decorList)
                                ((Panel)decorInfo[0]).Children.Insert((int)decorInfo[1], (FrameworkElement)decorInfo[2]);
                        }
                    }
                }
                adorners.Clear();

                foreach (var he in _hiddenList)
                    he.Element.Visibility = Visibility.Collapsed;

                pagesContainer.FormPage = curPage;
            }

            /* Postprocess xaml code */
            XmlDocument doc = new XmlDocument();
            // The serialized live form is parsed so the TextDecoration elements can be flattened
            // before the copy is built.
            doc.LoadXml(content);

            //Flatten some text properties with embedded elements in its values. This is very
            //important for databinding operations. All bindings inside of these text properties
            //are lost otherwise.
            XmlElement cnvElem = doc.DocumentElement;
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
            nsmgr.AddNamespace("wpf", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");

            // Each TextDecoration Location value is merged into a TextDecorations attribute two
            // levels up, and the wrapping property element is removed. The worked example is at
            // XamlFlattenAttributesEx.
            XamlFlattenAttributesEx(cnvElem, "//wpf:TextDecoration/@Location", "TextDecorations", true, nsmgr);

            //Read the postprocessed xml back into a working copy of the form
            content = doc.OuterXml;

            // Parsing the flattened XAML creates a detached copy. Component clones, resource
            // changes and control swapping therefore never touch the live designer tree.
            NDFormPagesContainer formCopy = XamlReader.Parse(content) as NDFormPagesContainer;

            // Clones of the component panel's items are added to the design panel of the copy's
            // first page. The panel keeps its own elements, and InitComponent(null, null) is
            // called on each clone.
            if (storeComponents)
            {
                //Store components to the first page
                var formPC = GetPageDesignPanel((formCopy.Children[0]) as NDFormPage);

                foreach (ComponentItem item in componentPanel.Items)
                {
                    if (item != null && item.Element != null && formPC != null)
                    {
                        FrameworkElement clone = XamlSerializer.Clone(item.Element) as FrameworkElement;
                        ((IDesignerComponent)clone)?.InitComponent(null, null);
                        formPC.Children.Add(clone);
                    }
                }
            }

            // Add Image resources to form...
            foreach (KeyValuePair<string, BitmapImage> kvp in resources)
            {
                // Each image is stored twice on the copy: under "B64" + key as an NDBitmapSource
                // built from its base64 data that keeps the original UriSource, and under the key
                // itself as the bitmap. Key "logo" therefore yields "B64logo" and "logo".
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
                // The plain bitmap entry is removed from the copy after PrepareFormForSave, so
                // only the base64 entry reaches the final XAML. The live container gets the bitmap
                // back because its Resources were cleared before serialization.
                formCopy.Resources.Remove(kvp.Key);   // remove the bitmap

                pagesContainer.Resources[kvp.Key] = kvp.Value;
            }

            //Store xaml code in string
            content = XamlSerializer.Write(form);

            // The final document is the serialized StackPanel from PrepareFormForSave.
            // PostprocessXmlForm converts it to runtime markup in place.
            XmlDocument saveDoc = new XmlDocument();
            saveDoc.LoadXml(content);

            //Adjust content
            PostprocessXmlForm(saveDoc);

            return saveDoc;
        }

        /// <summary>
        /// Strips design-time values from the detached copy, unwraps each page's decorator and
        /// fixes each page panel's height to the page height. Every control is converted through
        /// PrepareFormControlForSave. Metadata is stored in both modes, but the XML schema and
        /// default styles are stored only when saving, not publishing. The form is returned inside
        /// a new StackPanel, which becomes the serialized root.
        /// </summary>
        protected StackPanel PrepareFormForSave(NDFormPagesContainer form, bool publish)
        {
            //Adjust content (eliminate all design extenders)
            form.ClearValue(UIElement.ClipToBoundsProperty);
            form.ClearValue(FrameworkElement.FocusableProperty);
            form.ClearValue(UIElement.VisibilityProperty);

            foreach (NDFormPage page in form.Children)
            {
                if (page == null)
                    continue;

                page.ClearValue(UIElement.EffectProperty);
                page.ClearValue(UIElement.VisibilityProperty);

                //Remove Decorator
                AdornerDecorator dec = (page.Children[0]) as AdornerDecorator;
                // Only the page's first child is checked for a decorator. Its child is re-added to
                // the page in last position, after any other page children.
                if (dec != null)
                {
                    UIElement child = dec.Child;
                    //Replace Decorator with its Child
                    page.Children.Remove(dec);    //Remove Decorator
                    dec.Child = null;      //Be sure remove child from decorator, otherwise XmlSerialization throw error

                    page.Children.Add(child);  //Return child element
                }
                
                // The foreach casts each page child to Panel, so every page child must be a Panel
                // here. Each panel's Height is set to the page height.
                foreach (Panel panel in page.Children)
                    if (panel != null)
                    {
                        //Remove default properties
                        panel.ClearValue(FrameworkElement.FocusableProperty);
                        panel.SetValue(FrameworkElement.HeightProperty, page.Height);
                        FrameworkElement fel;
                        // Children are walked from the last index down. A child may be swapped for
                        // its serialized object at the same index, and each original child is
                        // still visited once.
                        for (int i = panel.Children.Count - 1; i >= 0; i--)
                        {
                            fel = panel.Children[i] as FrameworkElement;
                            PrepareFormControlForSave(form, fel);
                        }
                    }
            }

            // The schema and its target system uid and name go into the resources only for a save
            // with a schema root. A published form carries neither these nor the default styles.
            if (!publish && _xmlSchema.RootElement != null)
            {
                form.Resources[XMLSCHEMA_RESKEY] = _xmlSchema.GetXml().OuterXml;
                form.Resources[XMLSCHEMA_TARGETSYSTEMUID_RESKEY] = _xmlSchema.TargetSystem.Uid;
                form.Resources[XMLSCHEMA_TARGETSYSTEMNAME_RESKEY] = _xmlSchema.TargetSystem.Name;
            }
            
            if (_metadata != null && _metadata.Count > 0)
                form.SetMetadata(_metadata.GetXml().OuterXml);

            if (!publish)
                StoreStylesToResources(form.Resources, _defaultStyles);

            return new StackPanel() { Children = { form } };
        }

        /// <summary>
        /// Builds the design-time configuring object for a runtime control without inserting it
        /// anywhere. When the sandbox knows a configuring type for this document type and element
        /// type, the new instance gets the element's editable properties, then InitDesign against
        /// ndPagesContainer, then ConfigureFromLoad. Otherwise copy stays null and the method
        /// returns false, including when the instance is not an IDesignCustomControl.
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
		/// Converts one control of the detached copy depth-first: children are processed before the
		/// control itself. Design containers are initialized with the pages container and DivPanel,
		/// and a design custom control is swapped in its parent for the serialized object it
		/// creates. Design-only values are then cleared on whichever element remains. The element
		/// type's content property name is recorded in _contentPropertyCache for
		/// XamlMoveContentToProperty.
		/// </summary>
		private void PrepareFormControlForSave(NDFormPagesContainer parentPagesContainer, FrameworkElement element)
        {
            if (element == null)
                return;

            #region Handle child elements in container

            var designContainer = element as IDesignControlsContainer;
            if (designContainer != null)
            {
                designContainer.InitDesign(parentPagesContainer, typeof(DivPanel));

                // The children are copied to an array first because the recursion may replace
                // children in this container, which would break a live enumeration.
                FrameworkElement[] elementList = designContainer.EnumerateElements().ToArray();
                foreach (FrameworkElement child in elementList)
                    PrepareFormControlForSave(parentPagesContainer, child);     //use recursion
            }
            else if (element is Panel panel)
            {
                // divs (and other panels) nest directly in a Div form
                foreach (FrameworkElement child in panel.Children.OfType<FrameworkElement>().ToArray())
                    PrepareFormControlForSave(parentPagesContainer, child);
            }

            #endregion

            #region Handle user controls

            // A design custom control is replaced at its own index in its parent panel. Without a
            // Panel parent the copy is still configured but not inserted, and the rest of the
            // method works on the copy either way.
            var designer = element as IDesignCustomControl;
            if (designer != null)
            {
                //First initialize ...
                FrameworkElement copy = designer.CreateSerializedObject();

                if(copy != null)
                {
                    // Copy editable properties
                    CopyEditableProperties(element, copy, true);

                    // Editable properties are copied before InitDesign and ConfigureForSave, so
                    // ConfigureForSave works on a copy that already carries the designer's values.
                    // With sourceIsTarget set to true, the editable-property list is read from the
                    // design control's type.
                    designer.InitDesign(parentPagesContainer);
                    //... then save
                    designer.ConfigureForSave(copy);

                    Panel parent = element.Parent as Panel;
                    if (parent != null)
                    {
                        int index = parent.Children.IndexOf(element);
                        parent.Children.RemoveAt(index);
                        if (copy != null)
                            parent.Children.Insert(index, copy);
                    }
                    // From here on, the copy is the element that is cleared and serialized.
                    element = copy;
                }
            }

            #endregion

            //Finally ...
            if (element != null)
            {
                // Clip, focus, cursor, minimum size and design-mode values are cleared so they do
                // not reach the saved XAML.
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
                    // The design-time role is replaced by a plain RegularExpressionRole whose Data
                    // holds the encoded designer state. RegExpRoleWrap reverses this on load.
                    if (regExpRole != null)
                    {
                        ndTextBox.ValidationRole = RegExpRoleStrip(regExpRole);
                    }
                }

                Visibility formVisibility;
                // The visibility recorded for a hidden element replaces its designer value.
                if (_services.IsElementHidden(element, out formVisibility))
                {
                    element.Visibility = formVisibility;
                }
                
                // Hidden is stored as Collapsed. PrepareFormForEdit and PreprocessXmlForm turn
                // Collapsed back into Hidden when the form is loaded for editing.
                if (element.Visibility == Visibility.Hidden)
                    element.Visibility = Visibility.Collapsed;

                Type eType = element.GetType();
                // The cache is keyed by the type's short name, because XamlMoveContentToProperty
                // looks it up by XML local name. Types without a ContentPropertyAttribute get no
                // entry and are inspected again each time they are met.
                if (!_contentPropertyCache.ContainsKey(eType.Name))
                {
                    ContentPropertyAttribute cpAttr = TypeDescriptor.GetAttributes(eType)[typeof(ContentPropertyAttribute)] as ContentPropertyAttribute;
                    if (cpAttr != null)
                        _contentPropertyCache[eType.Name] = cpAttr.Name;
                }
            }
        }

        /// <summary>
        /// Pattern and ValidationError are copied and the designer state is encoded into Data. A
        /// null role gives null.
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
        /// Duplicates are searched over QueryAllControls(null), while pagesContainer only serves as
        /// the null check that returns true. Every control sharing a name is appended, sorted by
        /// name and then page index. btnOk on two pages plus lbl twice on one page gives four
        /// entries, the btnOk pair first.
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

        /// <summary>
        /// Copies size, size limits, name, visibility, alignment and Canvas position, each through
        /// CopyPropertyValue so values equal to the target's default are cleared instead of set.
        /// Components (IDesignerComponent) never keep a Canvas position. Null arguments throw, and
        /// passing the same element twice does nothing.
        /// </summary>
        internal void CopyBasicProperties(FrameworkElement sourceElement, FrameworkElement targetElement)
        {
            if (sourceElement == null)
                throw new ArgumentNullException("sourceElement");
            if (targetElement == null)
                throw new ArgumentNullException("targetElement");

            if (sourceElement == targetElement)
                return; // same control -> SKIP

            CopyPropertyValue(sourceElement, targetElement, FrameworkElement.HeightProperty);
            CopyPropertyValue(sourceElement, targetElement, FrameworkElement.WidthProperty);
            CopyPropertyValue(sourceElement, targetElement, FrameworkElement.MinHeightProperty);
            CopyPropertyValue(sourceElement, targetElement, FrameworkElement.MinWidthProperty);
            CopyPropertyValue(sourceElement, targetElement, FrameworkElement.MaxHeightProperty);
            CopyPropertyValue(sourceElement, targetElement, FrameworkElement.MaxWidthProperty);
            CopyPropertyValue(sourceElement, targetElement, FrameworkElement.NameProperty);
            CopyPropertyValue(sourceElement, targetElement, UIElement.VisibilityProperty);
            CopyPropertyValue(sourceElement, targetElement, FrameworkElement.HorizontalAlignmentProperty);
            CopyPropertyValue(sourceElement, targetElement, FrameworkElement.VerticalAlignmentProperty);
            if (targetElement is IDesignerComponent)
            {
                targetElement.ClearValue(Canvas.LeftProperty);
                targetElement.ClearValue(Canvas.TopProperty);
            }
            else
            {
                CopyPropertyValue(sourceElement, targetElement, Canvas.TopProperty);
                CopyPropertyValue(sourceElement, targetElement, Canvas.LeftProperty);
            }
        }

        /// <summary>
        /// Compares the source's effective value with the property's default for the target. A
        /// source Width of NaN, which is the FrameworkElement default, therefore clears Width on
        /// the target instead of setting it, and the target keeps no local value.
        /// </summary>
        internal void CopyPropertyValue(FrameworkElement source, FrameworkElement target, DependencyProperty dp)
        {
            var sourceValue = source.GetValue(dp);
            var defValue = dp.GetDefaultValue(target);

            if (object.Equals(sourceValue, defValue))
                target.ClearValue(dp);
            else
                target.SetValue(dp, sourceValue);
        }

        /// <summary>
        /// Copies the basic properties, then each editable property the sandbox lists for the
        /// source's type (sourceIsTarget) or the target's type. When the sandbox lists no
        /// properties, only a warning is traced. The target always takes the source's Name at the
        /// end, and components lose their Canvas position.
        /// </summary>
        internal void CopyEditableProperties(FrameworkElement sourceElement, FrameworkElement targetElement, bool sourceIsTarget)
        {
            if (sourceElement == null)
                throw new ArgumentNullException("sourceElement");
            if (targetElement == null)
                throw new ArgumentNullException("targetElement");
            CopyBasicProperties(sourceElement, targetElement);

            var elemType = sourceIsTarget ? sourceElement.GetType() : targetElement.GetType();
            var props = _studioSandbox.GetControlEditableProperties(null, elemType);
            if (props == null || props.Count() == 0)
            {
                Trace.TraceWarning("Deserializing an object of type '{0}' - no editable properties defined!", elemType.AssemblyQualifiedName);
                return;
            }

            var srcPropDescrItems = TypeDescriptor.GetProperties(sourceElement);
            var trgPropDescrItems = TypeDescriptor.GetProperties(targetElement);
            foreach (var eprop in props)
            {
                var srcPropDescr = srcPropDescrItems.Find(eprop.Name, false);
                var trgPropDescr = trgPropDescrItems.Find(eprop.Name, false);

                // handle attachable properties!
                if (trgPropDescr != null || srcPropDescr != null)
                {
                    // An attached property may have a descriptor on only one side, so either
                    // descriptor identifies it. It is copied as a dependency property without the
                    // type checks below.
                    var depPropDescr = DependencyPropertyDescriptor.FromProperty(trgPropDescr ?? srcPropDescr);
                    if (depPropDescr != null && depPropDescr.IsAttached)
                    {
                        CopyPropertyValue(sourceElement, targetElement, depPropDescr.DependencyProperty);
                        continue;
                    }
                }

                // A non-attached property is copied only when both elements have it with the same
                // type and the target's is writable. Any other property is skipped silently.
                if (srcPropDescr != null && trgPropDescr != null && !trgPropDescr.IsReadOnly && srcPropDescr.PropertyType == trgPropDescr.PropertyType)
                {
                    var depPropDescr = DependencyPropertyDescriptor.FromProperty(srcPropDescr);
                    if (depPropDescr != null)
                    {
                        // elemType is reset to the target type, so the owner check runs against
                        // the target even when the list came from the source type. When the owner
                        // type doesn't match, a dependency property with the same name is looked
                        // up on the target type, and the method throws if none exists.
                        elemType = targetElement.GetType(); // with the right target type!
                        if (!depPropDescr.IsAttached && !depPropDescr.DependencyProperty.OwnerType.IsAssignableFrom(elemType))
                        {
                            // property with the same name as in the source element
                            var targetTypeDepPropDescr = elemType.GetDependencyPropertyByName(srcPropDescr.Name);
                            if (targetTypeDepPropDescr == null)
                                throw new Exception("Cannot set property '" + depPropDescr.DependencyProperty.OwnerType.Name + ":" + srcPropDescr.Name
                                    + "' to object '" + elemType.FullName + "'!");

                            CopyPropertyValue(sourceElement, targetElement, targetTypeDepPropDescr);
                        }
                        else
                        {
                            CopyPropertyValue(sourceElement, targetElement, depPropDescr.DependencyProperty);
                        }
                    }
                    else
                    {
                        // A property without a dependency property descriptor is copied through
                        // its property descriptors.
                        trgPropDescr.SetValue(targetElement, srcPropDescr.GetValue(sourceElement));
                    }
                }
            }

            targetElement.Name = sourceElement.Name;
            if (targetElement is IDesignerComponent)
            {
                targetElement.ClearValue(Canvas.LeftProperty);
                targetElement.ClearValue(Canvas.TopProperty);
            }
        }

        /// <summary>
        /// A design custom control takes precedence and is initialized against the edited
        /// ndPagesContainer. Otherwise a design container is initialized with DivPanel, and any
        /// other element is left alone.
        /// </summary>
        internal void InitDesignControl(FrameworkElement control)
        {
            IDesignCustomControl c = control as IDesignCustomControl;
            if (c != null)
            {
                c.InitDesign(ndPagesContainer);
                return;
            }

            IDesignControlsContainer container = control as IDesignControlsContainer;
            if (container != null)
            {
                container.InitDesign(ndPagesContainer, typeof(DivPanel));
            }
        }

        /// <summary>
        /// Restores the designer's role from a loaded runtime role by decoding the state that
        /// RegExpRoleStrip encoded into Data. A null role gives null.
        /// </summary>
        private DesignRegularExpressionRole RegExpRoleWrap(RegularExpressionRole role)
        {
            if (role != null)
            {
                DesignRegularExpressionRole vr = new DesignRegularExpressionRole() { Pattern = role.Pattern, ValidationError = role.ValidationError };
                vr.Decode(role.Data);
                return vr;
            }

            return null;
        }

        /// <summary>
        /// Turns loaded runtime markup into designer markup. ToolTipService.ToolTip becomes
        /// ToolTip, the runtime controls and render CLR namespaces become the designer namespaces,
        /// the sdk presentation namespace becomes the plain presentation namespace, and
        /// NDBitmapSource moves from the ND_Render prefix to ND_Controls. The replacements run on
        /// the whole text before the document is reloaded from it.
        /// </summary>
        private void SwapSilverlightNamespaces(XmlDocument xdocForm)
        {
            XmlElement xRoot = xdocForm.DocumentElement;

            XamlReplaceAttributes(xRoot, "ToolTipService.ToolTip", "ToolTip");

            // SWAP
            StringBuilder sb = new StringBuilder(xdocForm.OuterXml);
            sb.Replace("clr-namespace:Calrerix.Forms.Silverlight.Controls;assembly=Calrerix.Forms.Silverlight.Controls", Namespaces.WPFControls);
            sb.Replace("clr-namespace:Calrerix.Forms.Silverlight.Render;assembly=Calrerix.Forms.Silverlight.Render", Namespaces.WPFRender);
            sb.Replace("http://schemas.microsoft.com/winfx/2006/xaml/presentation/sdk", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");


            sb.Replace(@"<ND_Render:NDBitmapSource", @"<ND_Controls:NDBitmapSource");
            xdocForm.LoadXml(sb.ToString());
        }

        /// <summary>
        /// Reverses PostprocessXmlForm's conversions on loaded markup. xml:space="preserve" is
        /// added to NDCodeHolder elements that lack it and is set unconditionally on Button,
        /// RadioButton and CheckBox. NDDataGrid header attributes get the designer's names.
        /// </summary>
        protected void PreprocessXmlForm(XmlDocument xDoc)
        {
            SwapSilverlightNamespaces(xDoc);

            XmlNamespaceManager xnm = new XmlNamespaceManager(xDoc.NameTable);
            // Here "x" is bound to the presentation namespace, so //x:Button selects ordinary WPF
            // buttons.
            xnm.AddNamespace("wpf", Namespaces.WPFRenderNDCode);
            xnm.AddNamespace("x", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
            XamlSetAttributes(xDoc.DocumentElement, "//wpf:NDCodeHolder", "xml:space", "preserve", true, null, xnm);
            XamlSetAttributes(xDoc.DocumentElement, "//x:Button", "xml:space", "preserve", false, null, xnm);
            XamlSetAttributes(xDoc.DocumentElement, "//x:RadioButton", "xml:space", "preserve", false, null, xnm);
            XamlSetAttributes(xDoc.DocumentElement, "//x:CheckBox", "xml:space", "preserve", false, null, xnm);

            // ColumnHeadersBackground is dropped. Any existing ColumnHeaderForeground is removed
            // before ColumnHeadersForeground is renamed to it, so only the renamed value remains.
            XamlRemoveAttributes(xDoc.DocumentElement, "//wpf:NDDataGrid", "ColumnHeadersBackground", xnm);
            foreach (XmlElement xDG in xDoc.DocumentElement.SelectNodes("//wpf:NDDataGrid", xnm))
            {
                xDG.RemoveAttribute("ColumnHeaderForeground");
                xDG.RenameAttribute("ColumnHeadersForeground", "ColumnHeaderForeground");
            }

            //HACK
            xDoc.DocumentElement.ReplaceAttributesValue("Visibility", "Collapsed", "Hidden"); // Hidden will never be converted to Collapsed
        }

        /// <summary>
        /// Converts serialized designer XAML into runtime markup in this order. Style.Resources
        /// elements go, text content becomes content-property attributes, Hidden becomes Collapsed
        /// and ToolTip becomes ToolTipService.ToolTip. Then xml:space and disallowed attributes are
        /// removed, TextBlocks get default fonts, DataGrid moves to the sdk prefix and designer
        /// namespaces become runtime CLR namespaces. Custom assemblies are listed in an attribute
        /// on the root.
        /// </summary>
        private void PostprocessXmlForm(XmlDocument xdocForm)
        {
            XmlElement xRoot = xdocForm.DocumentElement;
            // Both prefixes are captured before any edits. A namespace is rewritten further down
            // only when the root declared a prefix for it.
            var usedPrefix = xRoot.GetPrefixOfNamespace(Namespaces.WPFControls);
            var aliasPrefix = xRoot.GetPrefixOfNamespace(Namespaces.WPFRenderNDCode);

            // Elements are matched by local name, so every Style.Resources element is removed
            // whatever its prefix.
            XamlRemoveElements(xRoot, "Style.Resources");
            XamlMoveContentToProperty(xRoot);
            xRoot.ReplaceAttributesValue("Visibility", "Hidden", "Collapsed");

            XmlNamespaceManager xnm = new XmlNamespaceManager(xdocForm.NameTable);
            xnm.AddNamespace("ctrls", Namespaces.WPFControls);
            xnm.AddNamespace("wpf", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
            xnm.AddNamespace("radgrp", "clr-namespace:Calrerix.Forms.CustomControls.RadioGroup;assembly=Calrerix.Forms.CustomControls.RadioGroup");

            XamlReplaceAttributes(xRoot, "ToolTip", "ToolTipService.ToolTip");
            XamlRemoveAttributes(xRoot, "xml:space");


            // remove Text attribute for ComboBox
            XamlRemoveAttributes(xRoot, "//wpf:ComboBox", "Text", xnm);
            // remove unallowed attributes
            var tbItem = _studioSandbox.GetToolboxItem(typeof(TextBlock));
            // TextBlock Background is removed only when the toolbox marks that property as not
            // allowed for the document's code framework. Without a toolbox item or such a
            // property, nothing is removed.
            var prop = tbItem?.EditableProperties.Where(ep => ep.Name == "Background").FirstOrDefault();
            if (prop != null && !prop.IsFrameworkAllowed(DocumentType.CodeFramework))
                XamlRemoveAttributes(xRoot, "//wpf:TextBlock", "Background", xnm);

            // FontFamily and FontSize are added only to TextBlocks that lack them and are not
            // directly inside a DataTemplate. A TextBlock with FontSize 14 keeps 14 and gains only
            // FontFamily.
            XamlSetAttributes(xRoot, "//wpf:TextBlock", "FontFamily", "Segoe UI", true, "DataTemplate", xnm);
            XamlSetAttributes(xRoot, "//wpf:TextBlock", "FontSize", "12", true, "DataTemplate", xnm);
            // TextDecoration elements in this second serialization are flattened the same way as
            // in PrepareSave.
            XamlFlattenAttributesEx(xRoot, @"//wpf:TextDecoration/@Location", "TextDecorations", true, xnm);

            // explicitly define sdk namespace in order to xmlns before x:Class
            // This removes the warning message box when loading the form in the WPF Form Renderer framework
            // ("WARNING: The namespace prefix 'sdk' is reloaded to alias a different namespace name ..."):
            xRoot.SetAttribute("xmlns:sdk", "http://schemas.microsoft.com/winfx/2006/xaml/presentation/sdk");
            // The DataGrid row header style's TargetType is rewritten to the sdk-prefixed type,
            // matching the sdk prefix declared just above.
            XamlSetAttributes(xRoot, "//ctrls:NDDataGrid.RowHeaderStyle/wpf:Style[@TargetType='DataGridRowHeader']", "TargetType", "sdk:DataGridRowHeader", false, null, xnm);

            var sb = new StringBuilder(xdocForm.OuterXml);
            // This is a text replace, so every unprefixed element name beginning with DataGrid
            // gets the sdk prefix, DataGridTextColumn as well as DataGrid.
            sb.Replace("<DataGrid", "<sdk:DataGrid");
            sb.Replace("</DataGrid", "</sdk:DataGrid");
            // Render its own xmlns definitions (must be here and not in PreprocessXmlForm because explicitly set/defined namespaces must be at the first position!):
            if (!string.IsNullOrWhiteSpace(usedPrefix))
                sb.Replace(Namespaces.WPFControls, "clr-namespace:Calrerix.Forms.Silverlight.Controls;assembly=Calrerix.Forms.Silverlight.Controls");
            if (!string.IsNullOrWhiteSpace(aliasPrefix))
                sb.Replace(Namespaces.WPFRenderNDCode, "clr-namespace:Calrerix.Forms.Silverlight.Render;assembly=Calrerix.Forms.Silverlight.Render");
            sb.Replace(@"<s:String />", @"<s:String></s:String>"); // to avoid "!"error during deserialization in the render
            xdocForm.LoadXml(sb.ToString());

            // The attribute value is a '|'-separated list of DLL names from the root's namespace
            // declarations followed by _referencedAssemblies, such as "MyControls.dll|Other.dll".
            // Nothing is written when both sources are empty.
            var customNamespaces = GetFormCustomNamespaces(xdocForm);
            // Add referenced assemblies (from user custom controls or by postprocessing)
            customNamespaces.AddRange(_referencedAssemblies);
            if (customNamespaces.Count > 0)
                xdocForm.DocumentElement.SetAttribute(CUSTOM_ASSEMBLIES_ATTR_NAME, string.Join("|", customNamespaces));
        }

        /// <summary>
        /// Examines only the root element's xmlns and xmlns:prefix attributes; the length-5 or ':'
        /// test excludes names such as xmlnsX. The runtime controls and render DLLs and any
        /// System.* or mscorlib assembly are skipped, compared case-insensitively. The dictionary
        /// keys drop duplicate DLL names.
        /// </summary>
        private List<string> GetFormCustomNamespaces(XmlDocument xdocForm)
        {
            Dictionary<string, bool> customNamespaces = new Dictionary<string, bool>();

            foreach (XmlAttribute attr in xdocForm.DocumentElement.Attributes)
            {
                if (attr.Name.StartsWith("xmlns"))
                {
                    if (attr.Name.Length == 5 || attr.Name[5] == ':')
                    {
                        var asmName = GetAssemblyNameFromNamespace(attr.Value);
                        if (!string.IsNullOrEmpty(asmName))
                        {
                            if (string.Compare(asmName, "Calrerix.Forms.Silverlight.Controls.dll", true) != 0 &&
                                string.Compare(asmName, "Calrerix.Forms.Silverlight.Render.dll", true) != 0 &&
                                !asmName.ToLower().StartsWith("system.") && !asmName.ToLower().StartsWith("mscorlib"))
                            {
                                customNamespaces[asmName] = true;
                            }
                        }
                    }
                }
            }

            return customNamespaces.Keys.ToList();
        }

        /// <summary>
        /// Takes the text after the last ";assembly=" (10 characters) and appends .dll, so
        /// "clr-namespace:A.B;assembly=A.Controls" gives "A.Controls.dll". A namespace without an
        /// assembly part, or an empty one, gives null.
        /// </summary>
        private string GetAssemblyNameFromNamespace(string ns)
        {
            if (!string.IsNullOrEmpty(ns))
            {
                int pos = ns.LastIndexOf(";assembly=");
                if (pos >= 0)
                {
                    return ns.Substring(pos + 10) + ".dll";
                }
            }

            return null;
        }

        /// <summary>
        /// Removes every descendant element whose local name matches, depth-first. A removed
        /// element's subtree is not searched further.
        /// </summary>
        private void XamlRemoveElements(XmlElement xRoot, string elementName)
        {
            if (xRoot != null)
            {
                if (xRoot.LocalName == elementName && xRoot.ParentNode != null)
                {
                    xRoot.ParentNode.RemoveChild(xRoot);
                }
                else
                {
                    // The child list is copied to an array because removals change ChildNodes
                    // during the loop.
                    foreach (XmlNode xn in xRoot.ChildNodes.Cast<XmlNode>().ToArray())
                        XamlRemoveElements(xn as XmlElement, elementName);
                }
            }
        }

        /// <summary>
        /// Removes the attribute, by qualified name, from xRoot and every descendant element, so
        /// "xml:space" disappears wherever it appears.
        /// </summary>
        private void XamlRemoveAttributes(XmlElement xRoot, string attrName)
        {
            if (xRoot != null)
            {
                xRoot.RemoveAttribute(attrName);
                foreach (XmlNode xm in xRoot.ChildNodes)
                {
                    if (xm.NodeType == XmlNodeType.Element)
                        XamlRemoveAttributes(xm as XmlElement, attrName);
                }
            }
        }

        /// <summary>
        /// A namespace manager is needed whenever the path uses prefixes such as wpf:. Each match
        /// is cast to XmlElement, so the path must select elements.
        /// </summary>
        private void XamlRemoveAttributes(XmlElement xRoot, string xpath, string attrName, XmlNamespaceManager xnm = null)
        {
            var nodes = xnm != null ? xRoot.SelectNodes(xpath, xnm) : xRoot.SelectNodes(xpath);
            foreach (XmlElement el in nodes)
                el.RemoveAttribute(attrName);
        }

        /// <summary>
        /// Sets attrName to attrValue on each element matched by xpath, and missingOnly keeps
        /// existing values. With skipParentElementName, elements whose parent has that local name
        /// are skipped, and so are elements without a parent.
        /// </summary>
        private void XamlSetAttributes(XmlElement xRoot, string xpath, string attrName, string attrValue, bool missingOnly, string skipParentElementName, XmlNamespaceManager xnm = null)
        {
            var nodes = xnm != null ? xRoot.SelectNodes(xpath, xnm) : xRoot.SelectNodes(xpath);
            foreach (XmlElement el in nodes)
            {
                if (missingOnly && el.HasAttribute(attrName))
                    continue;

                if (string.IsNullOrEmpty(skipParentElementName) || (el.ParentNode != null && el.ParentNode.LocalName != skipParentElementName))
                    el.SetAttribute(attrName, attrValue);
            }
        }

        /// <summary>
        /// Renames every attribute whose local name equals oldAttrName, on xelem and all descendant
        /// elements. During post-processing ToolTip="Hi" becomes ToolTipService.ToolTip="Hi", and
        /// preprocessing does the reverse.
        /// </summary>
        private void XamlReplaceAttributes(XmlElement xelem, string oldAttrName, string newAttrName)
        {
            if (xelem != null)
            {
                for (int i = 0; i < xelem.Attributes.Count; i++)
                {
                    if (xelem.Attributes[i].LocalName == oldAttrName)
                        xelem.RenameAttribute(oldAttrName, newAttrName);
                }

                foreach (XmlNode xn in xelem.ChildNodes)
                {
                    if (xn is XmlElement)
                        XamlReplaceAttributes((XmlElement)xn, oldAttrName, newAttrName);
                }
            }
        }

        /// <summary>
        /// Appends each selected attribute's value, space-separated, to targetAttrName on the owner
        /// element's grandparent. Two TextDecoration elements with Location Underline and
        /// Strikethrough inside TextBlock.TextDecorations give the TextBlock
        /// TextDecorations="Underline Strikethrough". Attributes whose owner has no grandparent are
        /// skipped. With deleteParent, the intermediate element is then removed, and later
        /// attributes under the same removed element find no grandparent.
        /// </summary>
        public void XamlFlattenAttributesEx(XmlElement xroot, string srcAttrXPath, string targetAttrName, bool deleteParent, XmlNamespaceManager xnm)
        {
            if (xroot != null && !string.IsNullOrEmpty(srcAttrXPath))
            {
                XmlElement xTarget = null, xParent = null;
                // The attributes are materialized first because the second loop removes nodes from
                // the document.
                XmlAttribute[] attrs = xroot.SelectNodes(srcAttrXPath, xnm).OfType<XmlAttribute>().ToArray();

                foreach (XmlAttribute attr in attrs)
                {
                    if (attr.OwnerElement.ParentNode != null && attr.OwnerElement.ParentNode.ParentNode != null)
                    {
                        xParent = attr.OwnerElement.ParentNode as XmlElement;
                        xTarget = attr.OwnerElement.ParentNode.ParentNode as XmlElement;
                        string strAttrVal = xTarget.GetAttrValue(targetAttrName);
                        if (string.IsNullOrEmpty(strAttrVal))
                            xTarget.SetAttribute(targetAttrName, attr.Value);
                        else
                            xTarget.SetAttribute(targetAttrName, strAttrVal + " " + attr.Value);
                    }
                }

                if (deleteParent)
                {
                    foreach (XmlAttribute attr in attrs)
                    {
                        xParent = attr.OwnerElement.ParentNode as XmlElement;
                        xTarget = xParent != null ? xParent.ParentNode as XmlElement : null;
                        if (xTarget != null)
                            xTarget.RemoveChild(xParent);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the decoded text after the last '&gt;' of the inner XML, which is the text
        /// following the last child element. Inner XML "&lt;Run /&gt;Total &amp;amp; tax" gives
        /// "Total &amp; tax", and text with no markup at all comes from InnerText.
        /// </summary>
        private string XamlGetInnerText(XmlElement xElement)
        {
            var lastIdx = xElement.InnerXml.LastIndexOf('>');
            if (lastIdx > -1)
                return WebUtility.HtmlDecode(xElement.InnerXml.Substring(lastIdx + 1));

            return xElement.InnerText;
        }

        /// <summary>
        /// Recursively moves text content into an attribute named by the element type's content
        /// property from _contentPropertyCache, unless that property is Content.
        /// &lt;Foo&gt;Hi&lt;/Foo&gt;, where Foo's content property is Text, becomes &lt;Foo
        /// Text="Hi" /&gt;. Whitespace-only text is not copied, but it is still dropped. Childless
        /// elements that are not empty become self-closing.
        /// </summary>
        private void XamlMoveContentToProperty(XmlElement xElement)
        {
            if (xElement != null)
            {
                string contentPropName;

                if (xElement.GetTextNode() != null && _contentPropertyCache.TryGetValue(xElement.LocalName, out contentPropName) && contentPropName != "Content")
                {
                    string innerText = XamlGetInnerText(xElement);
                    if (!string.IsNullOrWhiteSpace(innerText))
                        xElement.SetAttribute(contentPropName, innerText);
                    // When the text is the only child, the element is emptied. Otherwise the inner
                    // XML is cut after the last '>', dropping the trailing text that was just
                    // moved.
                    if (xElement.ChildNodes.Count == 1)
                        xElement.IsEmpty = true;
                    else
                    {
                        string innerXml = xElement.InnerXml;
                        int idx = innerXml.LastIndexOf('>');
                        if (idx > -1)
                        {
                            innerXml = innerXml.Substring(0, idx + 1);
                            xElement.InnerXml = innerXml;
                        }
                    }
                }

                if (!xElement.HasChildNodes && !xElement.IsEmpty)
                    xElement.IsEmpty = true;

                foreach (XmlNode xn in xElement.ChildNodes)
                {
                    if (xn.NodeType == XmlNodeType.Element)
                        XamlMoveContentToProperty(xn as XmlElement);
                }
            }
        }

        /// <summary>
        /// Replaces a loaded runtime control in place with a new instance of its configuring type.
        /// The pages container is looked up while the original is still in the tree. The new object
        /// gets the original's name (or a fresh one), its editable properties, then InitDesign and
        /// ConfigureFromLoad with the original. Returns null when configuringType is null or does
        /// not produce an IDesignCustomControl.
        /// </summary>
        internal FrameworkElement CreateDesignerObject(Type configuringType, FrameworkElement configuredObject)
        {
            if (configuringType != null)
            {
                IDesignCustomControl c = Activator.CreateInstance(configuringType) as IDesignCustomControl;
                if (c != null)
                {
                    NDFormPagesContainer pagesContainer = null;

                    FrameworkElement fe = c as FrameworkElement;
                    if (fe != null)
                    {
                        // replace control with self configuring
                        pagesContainer = VisualTreeWalker.FindParent<NDFormPagesContainer>(configuredObject);
                        Panel p = configuredObject.Parent as Panel;
                        if (p != null)
                        {
                            var idx = p.Children.IndexOf(configuredObject);
                            p.Children.RemoveAt(idx);
                            p.Children.Insert(idx, fe);
                        }

                        // generate name for design control if not specified exactly
                        var re = configuredObject.Name;
                        // An unnamed control gets a new name from NamesCache for the new control's
                        // type. The name is then assigned with _isUndoRedoPropSet raised.
                        if (string.IsNullOrWhiteSpace(re))
                            re = _services.NamesCache.New(fe.GetType(), 1);

                        SetControlNameSafe(fe, re);
                        CopyEditableProperties(configuredObject, fe, false);
                    }

                    c.InitDesign(pagesContainer);
                    c.ConfigureFromLoad(configuredObject);

                    return fe;
                }
            }

            return null;
        }

        /// <summary>
        /// Fills the combo with PageFormats only while it is empty. The handler is always removed
        /// before the optional subscribe, so repeated calls never attach it twice.
        /// </summary>
        private void UpdateComboPageSize(ComboBox comboBox, bool enable)
        {
            if (comboBox != null)
            {
                if (comboBox.Items.Count == 0)
                {
                    foreach (var pageFormat in NDFormPagesContainer.PageFormats)
                        comboBox.Items.Add(pageFormat);
                }

                comboBox.SelectionChanged -= PageFormat_SelectionChanged;
                if (enable)
                    comboBox.SelectionChanged += PageFormat_SelectionChanged;
                comboBox.IsEnabled = enable;
            }
        }

        private void UpdateComboSelectedPage(ComboBox comboBox, bool enable)
        {
            if (comboBox != null)
            {
                comboBox.SelectionChanged -= SelectedPage_SelectionChanged;

                // Locally added items are cleared only while no ItemsSource is set, because WPF
                // rejects changes to Items while a source is bound.
                if (comboBox.Items.Count > 0 && comboBox.ItemsSource == null)
                    comboBox.Items.Clear();

                if (enable)
                {
                    // PageCount 3 gives items 1, 2 and 3. SelectedIndex then takes
                    // CurrentPageIndex directly, so index 0 selects item 1.
                    int[] pageIndexes = Enumerable.Range(1, PageCount).ToArray(); // count from 1
                    comboBox.ItemsSource = pageIndexes;
                    comboBox.SelectedIndex = CurrentPageIndex; // MUST be after ItemsSource and before SelectionChanged subscription!
                    comboBox.SelectionChanged += SelectedPage_SelectionChanged; // MUST be set here due to the chain of SelectedPage->PageFormats issue
                }
                else
                {
                    comboBox.ItemsSource = null;
                }

                comboBox.IsEnabled = enable;

                _comboSelPage = comboBox; // for update in SelectionChanged event
            }
        }

        /// <summary>
        /// Nested calls balance through the stack: each Begin pushes and each End pops, and an End
        /// on an empty stack is ignored.
        /// </summary>
        public void BeginPropsUpdate()
        {
            _ignoreControlEvents.Push(true);
        }

        public void EndPropsUpdate()
        {
            if (_ignoreControlEvents.Count > 0)
                _ignoreControlEvents.Pop();
        }

        /// <summary>
        /// Reinitialization is not supported, so both this method and EndReinitialization always
        /// throw.
        /// </summary>
        public void BeginReinitialization()
        {
            throw new NotSupportedException();
        }

        public void EndReinitialization()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Only the Name assignment runs with _isUndoRedoPropSet raised. Its previous value is
        /// restored afterwards, so a caller that had already raised it keeps it raised.
        /// </summary>
        internal void SetControlNameSafe(FrameworkElement control, string name)
        {
            // this prevents control undo operation to complete
            bool prvIsUndoRedoSet = _isUndoRedoPropSet;
            _isUndoRedoPropSet = true;
            control.Name = name;
            _isUndoRedoPropSet = prvIsUndoRedoSet;
        }

		/// <summary>Retrieves the Panel that will serve as a host for child controls.
		/// This method cannot be used to query IDesignFormContainer elem.</summary>
		internal Panel GetPageDesignPanel(NDFormPage page) {
			// The design panel is the page's first child, unwrapped from an AdornerDecorator when
			// one is present. A null page, an empty page or a first child that is not a Panel
			// gives null.
			if (page != null && page.Children.Count > 0) {
				AdornerDecorator adorner = page.Children[0] as AdornerDecorator;
				if (adorner != null)
					return adorner.Child as Panel;
				else
					return page.Children[0] as Panel;
			}
			return null;
		}

        /// <summary>
        /// Prepares a loaded form for editing: all pages hidden except the first one that has a
        /// design panel (returned), regular expression rules wrapped for the designer. With
        /// isCurrent the form becomes the edited one and its first page is prepared.
        /// </summary>
        protected virtual NDFormPage PrepareFormForEdit(NDFormPagesContainer form, bool isCurrent)
        {
            NDFormPage resultPage = null;
            NDTextBox ndTxtBox = null;
            RegularExpressionRole regExpRole;

            form.ClipToBounds = false;
            form.Focusable = false;

            foreach (NDFormPage page in form.Children)
            {
                if (page != null)
                {
                    page.Visibility = Visibility.Collapsed;

                    // The foreach casts each page child to Panel. The first page that has a
                    // non-null panel is made visible and returned, and every other page stays
                    // collapsed.
                    foreach (Panel controlsPanel in page.Children)
                    {
                        if (controlsPanel != null)
                        {
                            if (resultPage == null)
                            {
                                resultPage = page;
                                page.Visibility = Visibility.Visible;
                            }

                            foreach (FrameworkElement element in controlsPanel.EnumerateElements(false, false))
                            {
                                ndTxtBox = element as NDTextBox;
                                if (ndTxtBox != null)
                                {
                                    // replace RegExpr validation to avoid json encode/decode and original regExpr message
                                    regExpRole = ndTxtBox.ValidationRole as RegularExpressionRole;
                                    if (regExpRole != null)
                                        ndTxtBox.ValidationRole = RegExpRoleWrap(regExpRole);
                                }

                                // Collapsed controls become Hidden in the designer.
                                // PrepareFormControlForSave turns Hidden back into Collapsed when
                                // saving.
                                if (element.Visibility == Visibility.Collapsed)
                                    element.Visibility = Visibility.Hidden;
                            }
                        }
                    }
                }
            }

            // Only for the current form does ndPagesContainer switch to it and its first page get
            // prepared for editing.
            if (isCurrent && resultPage != null)
            {
                ndPagesContainer = form;
                PreparePageForEdit(resultPage, false);
            }

            return resultPage;
        }

        /// <summary>
        /// Replaces the runtime controls of a loaded form by their design-time (configuring)
        /// objects and initializes the containers for design.
        /// </summary>
        public void DeserializeCustomObjects(NDFormPagesContainer formContainer)
        {
            DeserializeCustomObjects(formContainer, formContainer);
        }

        /// <summary>
        /// Works depth-first and bottom-up. A panel's children are processed from the last index
        /// down before CreateDesignerObject may replace the element itself at the same index. If
        /// the resulting object is a design container, it is initialized with DivPanel and its
        /// nested elements are processed in the same way.
        /// </summary>
        private void DeserializeCustomObjects(object obj, IDesignFormContainer formContainer)
        {
            FrameworkElement fe = obj as FrameworkElement;
            if (fe != null)
            {
                Panel panel = obj as Panel;
                if (panel != null)
                    for (int i = panel.Children.Count - 1; i >= 0; i--)
                        DeserializeCustomObjects(panel.Children[i], formContainer);

                Type configType = _studioSandbox.GetConfiguringObjectType(DocumentType.Uid, fe.GetType());
                if (configType != null)
                    obj = CreateDesignerObject(configType, fe);

                IDesignControlsContainer c = obj as IDesignControlsContainer;
                if (c != null)
                {
                    c.InitDesign(formContainer, typeof(DivPanel));
                    // The snapshot array is required because the recursion can swap nested
                    // children for their designer objects.
                    var nestedChildren = c.EnumerateElements(false, false).ToArray(); // cannot change while iterating
                    for (int i = nestedChildren.Length - 1; i >= 0; i--)
                        DeserializeCustomObjects(nestedChildren[i], formContainer);
                }
            }
        }

        internal IStudioSandbox StudioSandbox { get { return _studioSandbox; } }
    }
}
