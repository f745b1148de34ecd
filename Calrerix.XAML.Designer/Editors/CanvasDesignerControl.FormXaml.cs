/*
 * Converts form XAML between its stored Silverlight namespaces and the WPF namespaces used by the
 * designer, and prepares the loaded element tree for editing. Before loading, PreprocessXmlForm
 * moves the document to WPF namespaces. Before saving, PostprocessXmlForm reverses that and also
 * records the custom assemblies the form uses. After loading, DeserializeCustomObjects walks the
 * tree. For each control that has a configuring type, CreateDesignerObject puts a design-time
 * control in its place, and CopyBasicProperties and CopyEditableProperties carry its values
 * across. Shared state includes _studioSandbox, ndPagesContainer, _referencedAssemblies, the
 * _ignoreControlEvents stack and the _isUndoRedoPropSet flag.
 */
using System;
using System.Xml;
using System.Text;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Markup;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Controls.Primitives;
using System.Diagnostics;
using System.Reflection;
using System.Globalization;
using System.ServiceModel.Channels;
using System.ComponentModel;

using Calrerix.Studio.Core;
using Calrerix.Studio.Core.Project;
using Calrerix.Studio.Core.Toolbox;
using Calrerix.Studio.Core.Designers;
using Calrerix.Forms.Silverlight.Controls;
using Calrerix.XAML.Designer.Validations;

using Calrerix.Controls.Design;



namespace Calrerix.XAML.Designer.Editors
{
    #region CanvasDesignerControl

    public partial class CanvasDesignerControl : Adospace.AvalonDock.DocumentContent, ITabDocument, IParentTabDocument, IFormDesigner, IDesignFormContainer, IOutlineSource
    {
        /// <summary>
        /// Copies size limits, Name, Visibility, alignment and canvas position from one element to
        /// another. CopyEditableProperties runs this first. Null arguments throw, and passing the
        /// same instance twice does nothing.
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
            // A designer component never keeps Canvas.Left/Top taken from the element it replaces,
            // so both are cleared. Any other target gets both copied through CopyPropertyValue.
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
        /// When the source value equals the property's default for the target, the target's local
        /// value is cleared rather than set, so no redundant explicit value is stored. Example: a
        /// source Width of NaN, the FrameworkElement.Width default, compares equal through
        /// object.Equals on boxed doubles, so Width is cleared on the target.
        /// </summary>
        internal void CopyPropertyValue(FrameworkElement source, FrameworkElement target, DependencyProperty dp)
        {
            var sourceValue = source.GetValue(dp);
            // The default comes from the metadata for the target's type, so metadata overridden on
            // that type decides whether a value counts as default.
            var defValue = dp.GetDefaultValue(target);

            if (object.Equals(sourceValue, defValue))
                target.ClearValue(dp);
            else
                target.SetValue(dp, sourceValue);
        }

        // Hot reload of editable properties (ex. Text)
        internal void CopyEditableProperties(FrameworkElement sourceElement, FrameworkElement targetElement, bool sourceIsTarget)
        {
            // Runs the basic copy, then asks the sandbox for the editable properties of one
            // element type and copies each property that can be matched on both sides. Matching is
            // by name through TypeDescriptor.
            if (sourceElement == null)
                throw new ArgumentNullException("sourceElement");
            if (targetElement == null)
                throw new ArgumentNullException("targetElement");
            CopyBasicProperties(sourceElement, targetElement);

            // With sourceIsTarget false, as CreateDesignerObject passes it, the property list of
            // the target type drives the copy. With true, the list of the source type does.
            var elemType = sourceIsTarget ? sourceElement.GetType() : targetElement.GetType();
            var props = _studioSandbox.GetControlEditableProperties(null, elemType);
            // With no editable properties the method returns here, so only the basic properties
            // have been copied. The Name assignment and the canvas clearing at the end are
            // skipped.
            if (props == null || props.Count() == 0)
            {
                Trace.TraceWarning("Deserializing an object of type '{0}' - no editable properties defined!", elemType.AssemblyQualifiedName);
                return;
            }

            // Both descriptor collections are read once before the loop. Find uses ignoreCase
            // false, so names must match exactly, including case.
            var srcPropDescrItems = TypeDescriptor.GetProperties(sourceElement);
            var trgPropDescrItems = TypeDescriptor.GetProperties(targetElement);
            foreach (var eprop in props)
            {
                var srcPropDescr = srcPropDescrItems.Find(eprop.Name, false);
                var trgPropDescr = trgPropDescrItems.Find(eprop.Name, false);

                // handle attachable properties!
                if (trgPropDescr != null || srcPropDescr != null)
                {
                    // An attached property found on either side is copied at once as a dependency
                    // property, with no owner-type check, because any dependency object can hold
                    // attached values. The target's descriptor is preferred when both sides have
                    // one.
                    var depPropDescr = DependencyPropertyDescriptor.FromProperty(trgPropDescr ?? srcPropDescr);
                    if (depPropDescr != null && depPropDescr.IsAttached)
                    {
                        CopyPropertyValue(sourceElement, targetElement, depPropDescr.DependencyProperty);
                        continue;
                    }
                }

                // A non-attached property is copied only if both sides expose it, the target's is
                // writable and both report the same property type. Otherwise it is silently
                // skipped.
                if (srcPropDescr != null && trgPropDescr != null && !trgPropDescr.IsReadOnly && srcPropDescr.PropertyType == trgPropDescr.PropertyType)
                {
                    var depPropDescr = DependencyPropertyDescriptor.FromProperty(srcPropDescr);
                    if (depPropDescr != null)
                    {
                        // elemType is reset to the target's type whichever type chose the property
                        // list, because the owner check below must test the object that receives
                        // the value.
                        elemType = targetElement.GetType(); // with the right target type!
                        // If the source's dependency property is owned by a type the target does
                        // not derive from, the target type's own dependency property of the same
                        // name is used instead. If it has none, an exception naming the owner and
                        // target types is thrown.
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
                        // Plain CLR properties go through their descriptors with no default-value
                        // comparison, so the source value is always assigned.
                        trgPropDescr.SetValue(targetElement, srcPropDescr.GetValue(sourceElement));
                    }
                }
            }

            // Name is assigned again after the loop, so the target ends with the source name
            // whatever the property loop wrote.
            targetElement.Name = sourceElement.Name;
            // The loop may have copied Canvas.Left/Top as attached properties, so they are cleared
            // again for designer components.
            if (targetElement is IDesignerComponent)
            {
                targetElement.ClearValue(Canvas.LeftProperty);
                targetElement.ClearValue(Canvas.TopProperty);
            }
        }

        /// <summary>
        /// A control that implements IDesignCustomControl is initialised with the current pages
        /// container and the method returns, so the container branch is never tried for it. An
        /// IDesignControlsContainer is initialised with Canvas as its panel type. Any other control
        /// is left untouched.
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
                container.InitDesign(ndPagesContainer, typeof(Canvas));
            }
        }

        /// <summary>
        /// Collapses every page of the form and makes visible the first page that has a non-null
        /// child panel, returning it, or null if there is none. In each panel, NDTextBox
        /// regular-expression roles are swapped for design wrappers, and Collapsed elements become
        /// Hidden. Hidden keeps their layout space on the design surface.
        /// </summary>
        protected virtual NDFormPage PrepareFormForEdit(NDFormPagesContainer form, bool isCurrent)
        {
            NDFormPage resultPage = null;
            NDTextBox ndTxtBox = null;
            RegularExpressionRole regExpRole;

            form.ClipToBounds = false;
            form.Focusable = false;

            // The foreach casts each child to NDFormPage, and each page child to Panel. A child of
            // another type throws InvalidCastException, while null entries are skipped by the
            // checks inside.
            foreach (NDFormPage page in form.Children)
            {
                if (page != null)
                {
                    page.Visibility = Visibility.Collapsed;

                    foreach (Panel controlsPanel in page.Children)
                    {
                        if (controlsPanel != null)
                        {
                            // Only the first page with a non-null panel is chosen. Pages without
                            // panels stay collapsed even when no later page qualifies.
                            if (resultPage == null)
                            {
                                resultPage = page;
                                page.Visibility = Visibility.Visible;
                            }

                            foreach (FrameworkElement element in controlsPanel.Children)
                            {
                                ndTxtBox = element as NDTextBox;
                                if (ndTxtBox != null)
                                {
                                    // replace RegExpr validation to avoid json encode/decode and original regExpr message
                                    regExpRole = ndTxtBox.ValidationRole as RegularExpressionRole;
                                    if (regExpRole != null)
                                        ndTxtBox.ValidationRole = RegExpRoleWrap(regExpRole);
                                }

                                // This matches PreprocessXmlForm, which turns Collapsed into
                                // Hidden in the XAML. PostprocessXmlForm turns Hidden back into
                                // Collapsed when saving.
                                if (element.Visibility == Visibility.Collapsed)
                                    element.Visibility = Visibility.Hidden;
                            }
                        }
                    }
                }
            }

            // The visibility changes happen for every form passed in. Only the current one becomes
            // ndPagesContainer and has its page prepared.
            if (isCurrent)
            {
                ndPagesContainer = form;
                PreparePageForEdit(form.FormPage, false); // force
            }

            return resultPage;
        }

        /// <summary>
        /// Builds a design-side role with the same Pattern and ValidationError, then lets Decode
        /// fill the rest from role.Data. A null role gives null.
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
        /// Moves Silverlight-flavoured XAML to WPF. First it renames ToolTipService.ToolTip
        /// attributes to ToolTip across the tree. Then it edits the serialised text, mapping the
        /// two Silverlight assembly namespaces to the WPF ones and folding the sdk namespace into
        /// the standard presentation namespace. These are plain string replacements, so a match
        /// anywhere in the text is changed, including inside attribute values.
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


            // Only opening tags written with exactly the ND_Render prefix move to ND_Controls.
            // Closing tags are not touched here.
            sb.Replace(@"<ND_Render:NDBitmapSource", @"<ND_Controls:NDBitmapSource");
            // LoadXml replaces the whole content of the same XmlDocument instance. Callers keep
            // their reference to the document, but xRoot now belongs to the discarded tree.
            xdocForm.LoadXml(sb.ToString());
        }

        protected void PreprocessXmlForm(XmlDocument xDoc)
        {
            // The namespace swap must run first because the XPath queries below use namespace URIs
            // that only exist after it.
            SwapSilverlightNamespaces(xDoc);

            XmlNamespaceManager xnm = new XmlNamespaceManager(xDoc.NameTable);
            xnm.AddNamespace("wpf", Namespaces.WPFRenderNDCode);
            // The "x" prefix is bound here to the presentation namespace, not the XAML language
            // namespace, so "//x:Button" selects ordinary WPF buttons.
            xnm.AddNamespace("x", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
            // xml:space="preserve" is added to NDCodeHolder only when missing, and forced on
            // Button, RadioButton and CheckBox, so whitespace in their content survives parsing.
            // PostprocessXmlForm removes every xml:space again.
            XamlSetAttributes(xDoc.DocumentElement, "//wpf:NDCodeHolder", "xml:space", "preserve", true, null, xnm);
            XamlSetAttributes(xDoc.DocumentElement, "//x:Button", "xml:space", "preserve", false, null, xnm);
            XamlSetAttributes(xDoc.DocumentElement, "//x:RadioButton", "xml:space", "preserve", false, null, xnm);
            XamlSetAttributes(xDoc.DocumentElement, "//x:CheckBox", "xml:space", "preserve", false, null, xnm);

            // ColumnHeadersBackground is dropped from data grids. Any existing
            // ColumnHeaderForeground is removed before ColumnHeadersForeground is renamed to that
            // name, so the renamed value is the only one left.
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
        /// Reverses PreprocessXmlForm before saving. It restores Collapsed and tooltip attributes,
        /// drops attributes the target framework does not allow, fills TextBlock font defaults and
        /// flattens text decorations. It then maps namespaces back to the Silverlight assemblies by
        /// text replacement and records the custom assemblies on the root.
        /// </summary>
        private void PostprocessXmlForm(XmlDocument xdocForm)
        {
            XmlElement xRoot = xdocForm.DocumentElement;
            // The prefixes are read from the root before any edit. An empty result means the
            // namespace is not declared on the root, and the matching text replacement further
            // down is skipped.
            var usedPrefix = xRoot.GetPrefixOfNamespace(Namespaces.WPFControls);
            var aliasPrefix = xRoot.GetPrefixOfNamespace(Namespaces.WPFRenderNDCode);

            // XamlRemoveElements compares LocalName, so every Style.Resources property element in
            // the tree is dropped together with its content.
            XamlRemoveElements(xRoot, "Style.Resources");
            XamlMoveContentToProperty(xRoot);
            XamlReplaceAttributesValue(xRoot, "Visibility", "Hidden", "Collapsed");

            XmlNamespaceManager xnm = new XmlNamespaceManager(xdocForm.NameTable);
            xnm.AddNamespace("ctrls", Namespaces.WPFControls);
            xnm.AddNamespace("wpf", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
            xnm.AddNamespace("radgrp", "clr-namespace:Calrerix.Forms.CustomControls.RadioGroup;assembly=Calrerix.Forms.CustomControls.RadioGroup");

            XamlReplaceAttributes(xRoot, "ToolTip", "ToolTipService.ToolTip");
            // This removes every xml:space attribute in the tree, including the ones
            // PreprocessXmlForm added.
            XamlRemoveAttributes(xRoot, "xml:space");


            // remove Text attribute for ComboBox
            XamlRemoveAttributes(xRoot, "//wpf:ComboBox", "Text", xnm);
            // remove unallowed attributes
            var tbItem = _studioSandbox.GetToolboxItem(typeof(TextBlock));
            // TextBlock Background is removed only when the toolbox defines a Background editable
            // property and that property is not allowed for the document's framework. If the
            // toolbox item or the property is missing, the attribute stays.
            var prop = tbItem?.EditableProperties.Where(ep => ep.Name == "Background").FirstOrDefault();
            if (prop != null && !prop.IsFrameworkAllowed(DocumentType.CodeFramework))
                XamlRemoveAttributes(xRoot, "//wpf:TextBlock", "Background", xnm);

            // FontFamily and FontSize are added only to TextBlocks that lack them and whose direct
            // parent is not named DataTemplate.
            XamlSetAttributes(xRoot, "//wpf:TextBlock", "FontFamily", "Segoe UI", true, "DataTemplate", xnm);
            XamlSetAttributes(xRoot, "//wpf:TextBlock", "FontSize", "12", true, "DataTemplate", xnm);
            // Each TextDecoration Location value is appended, space-separated, to a
            // TextDecorations attribute on the element two levels up. The property element holding
            // the decorations is then removed. Example: two decorations with Underline and
            // Strikethrough give TextDecorations="Underline Strikethrough".
            XamlFlattenAttributesEx(xRoot, @"//wpf:TextDecoration/@Location", "TextDecorations", true, xnm);

            // explicitly define sdk namespace in order to xmlns before x:Class
            // This removes the warning message box when loading the form in the WPF Form Renderer framework
            // ("WARNING: The namespace prefix 'sdk' is reloaded to alias a different namespace name ..."):
            xRoot.SetAttribute("xmlns:sdk", "http://schemas.microsoft.com/winfx/2006/xaml/presentation/sdk");
            // The row-header style's TargetType is given the sdk prefix declared on the line
            // above.
            XamlSetAttributes(xRoot, "//ctrls:NDDataGrid.RowHeaderStyle/wpf:Style[@TargetType='DataGridRowHeader']", "TargetType", "sdk:DataGridRowHeader", false, null, xnm);
            // For VB documents, these three attributes are removed from the date picker,
            // attachments and radio group controls.
            if (DocumentType.CodeFramework == ECodeFramework.Vb)
            {
                // For VB only: remove unallowed attributes for framework (defined only for CSharp)
                XamlRemoveAttributes(xRoot, "//ctrls:NDDatePicker", "IsNullAllowed", xnm);
                XamlRemoveAttributes(xRoot, "//ctrls:Attachments", "FileTypeNotAllowedMessage", xnm);
                XamlRemoveAttributes(xRoot, "//radgrp:NDRadioGroup", "ItemsUnitType", xnm);
            }

            // Tag renaming is plain text, so any tag starting with "<DataGrid" is changed. For
            // example "<DataGridTextColumn" becomes "<sdk:DataGridTextColumn".
            var sb = new StringBuilder(xdocForm.OuterXml);
            sb.Replace("<DataGrid", "<sdk:DataGrid");
            sb.Replace("</DataGrid", "</sdk:DataGrid");
            // Render its own xmlns definitions (must be here and not in PreprocessXmlForm because explicitly set/defined namespaces must be at the first position!):
            if (!string.IsNullOrWhiteSpace(usedPrefix))
                sb.Replace(Namespaces.WPFControls, "clr-namespace:Calrerix.Forms.Silverlight.Controls;assembly=Calrerix.Forms.Silverlight.Controls");
            if (!string.IsNullOrWhiteSpace(aliasPrefix))
                sb.Replace(Namespaces.WPFRenderNDCode, "clr-namespace:Calrerix.Forms.Silverlight.Render;assembly=Calrerix.Forms.Silverlight.Render");
            sb.Replace(@"<s:String />", @"<s:String></s:String>"); // to avoid "!"error during deserialization in the render
            xdocForm.LoadXml(sb.ToString());

            // The assembly names found in the root's namespaces come first, then
            // _referencedAssemblies. They are written "|"-joined to the root, and only when the
            // list is not empty.
            var customNamespaces = GetFormCustomNamespaces(xdocForm);
            // Add referenced assemblies (from user custom controls or by postprocessing)
            customNamespaces.AddRange(_referencedAssemblies);
            if (customNamespaces.Count > 0)
                xdocForm.DocumentElement.SetAttribute(CUSTOM_ASSEMBLIES_ATTR_NAME, string.Join("|", customNamespaces));
        }

        /// <summary>
        /// Scans only the root's attributes. Name length 5 is the default "xmlns", and a colon at
        /// index 5 is "xmlns:prefix", so other names that merely start with "xmlns" are ignored.
        /// The form's own Silverlight assemblies are excluded case-insensitively, as are names
        /// starting with system. or mscorlib. The dictionary keys remove duplicates
        /// case-sensitively.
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
        /// The 10 skipped characters are the length of ";assembly=". Example:
        /// "clr-namespace:A.B;assembly=A.B" gives "A.B.dll". A URI with no assembly part, such as
        /// the presentation namespace, gives null.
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
        /// TryParse reads the value in the current culture and rewrites it in the invariant short
        /// date pattern, MM/dd/yyyy. Values that do not parse are left as they are.
        /// </summary>
        private void XamlSetAttributesFormatDate(XmlElement xRoot, string elementXPath, string attrName, XmlNamespaceManager xnm = null)
        {
            if (xRoot != null)
            {
                foreach (XmlElement xel in xRoot.SelectNodes(elementXPath, xnm))
                {
                    var attr = xel.GetAttributeNode(attrName);
                    if (attr != null)
                    {
                        DateTime dt;
                        if (DateTime.TryParse(attr.Value, out dt))
                            attr.Value = dt.ToString(CultureInfo.InvariantCulture.DateTimeFormat.ShortDatePattern, CultureInfo.InvariantCulture);
                    }
                }
            }
        }

        /// <summary>
        /// A matching element is removed without being searched further. Children are iterated over
        /// an array snapshot because removing nodes from the live ChildNodes list during
        /// enumeration would skip siblings.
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
                    foreach (XmlNode xn in xRoot.ChildNodes.Cast<XmlNode>().ToArray())
                        XamlRemoveElements(xn as XmlElement, elementName);
                }
            }
        }

        /// <summary>
        /// Removes the named attribute from the given element and every descendant element,
        /// recursively.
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
        /// The XPath overloads select from xRoot, but paths starting with "//" search the whole
        /// document. The foreach casts each match to XmlElement, so the path must select elements
        /// only.
        /// </summary>
        private void XamlRemoveAttributes(XmlElement xRoot, string xpath, string attrName, XmlNamespaceManager xnm = null)
        {
            var nodes = xnm != null ? xRoot.SelectNodes(xpath, xnm) : xRoot.SelectNodes(xpath);
            foreach (XmlElement el in nodes)
                el.RemoveAttribute(attrName);
        }

        private void XamlRemoveAttributes(XmlElement xRoot, string xpath, IEnumerable<string> attrNames, XmlNamespaceManager xnm = null)
        {
            if (attrNames == null)
                throw new ArgumentNullException("attrNames");

            var nodes = xnm != null ? xRoot.SelectNodes(xpath, xnm) : xRoot.SelectNodes(xpath);
            foreach (XmlElement el in nodes)
            {
                foreach (string attrName in attrNames)
                    el.RemoveAttribute(attrName);
            }
        }

        /// <summary>
        /// With missingOnly, elements that already have the attribute are skipped. When
        /// skipParentElementName is given, an element is set only if it has a parent whose
        /// LocalName differs, so a parentless element is not set.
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
        /// Matches on LocalName at each level, then recurses into child elements only, so text and
        /// comment nodes are ignored.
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
        /// Does a substring replace inside the named attribute's value on each selected element.
        /// Elements without the attribute are left alone.
        /// </summary>
        private void XamlReplaceInAttributes(XmlElement xRoot, string xpath, string attrName, string what, string with, XmlNamespaceManager xnm = null)
        {
            foreach (XmlElement el in xnm != null ? xRoot.SelectNodes(xpath, xnm) : xRoot.SelectNodes(xpath))
            {
                if (el.HasAttribute(attrName))
                {
                    string val = el.GetAttribute(attrName);
                    el.SetAttribute(attrName, val.Replace(what, with));
                }
            }
        }

        /// <summary>
        /// Collects all values in a first pass and removes parents only in a second pass. If
        /// parents were removed during the first pass, later attributes under the same parent would
        /// lose their grandparent and be skipped.
        /// </summary>
        public void XamlFlattenAttributesEx(XmlElement xroot, string srcAttrXPath, string targetAttrName, bool deleteParent, XmlNamespaceManager xnm)
        {
            if (xroot != null && !string.IsNullOrEmpty(srcAttrXPath))
            {
                XmlElement xTarget = null, xParent = null;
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
                        // A parent already removed for an earlier attribute has no ParentNode, so
                        // xTarget is null and it is not removed twice.
                        xParent = attr.OwnerElement.ParentNode as XmlElement;
                        xTarget = xParent != null ? xParent.ParentNode as XmlElement : null;
                        if (xTarget != null)
                            xTarget.RemoveChild(xParent);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the text after the last '&gt;' in InnerXml, HTML-decoded, so "&amp;amp;" becomes
        /// "&amp;". Example: "&lt;A.B&gt;x&lt;/A.B&gt;Hi" gives "Hi". Without any '&gt;' the whole
        /// InnerText is returned.
        /// </summary>
        private string XamlGetInnerText(XmlElement xElement)
        {
            var lastIdx = xElement.InnerXml.LastIndexOf('>');
            if (lastIdx > -1)
                return WebUtility.HtmlDecode(xElement.InnerXml.Substring(lastIdx + 1));

            return xElement.InnerText;
        }

        /// <summary>
        /// Recursively moves an element's trailing text into the attribute named by its cached
        /// content property, unless that property is Content. Example: an element cached with
        /// "Text" turns &lt;E&gt;Hi&lt;/E&gt; into &lt;E Text="Hi" /&gt;. When other children
        /// exist, InnerXml is cut after the last '&gt;', dropping the trailing text. Any element
        /// left without children is written in self-closing form.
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
        /// Only exact value matches are replaced, on the element and all its descendants.
        /// </summary>
        private void XamlReplaceAttributesValue(XmlElement xRoot, string attrName, string attrValOld, string attrValNew)
        {
            if (xRoot.GetAttribute(attrName) == attrValOld)
                xRoot.SetAttribute(attrName, attrValNew);

            foreach (XmlNode xn in xRoot.ChildNodes)
            {
                if (xn is XmlElement)
                    XamlReplaceAttributesValue(xn as XmlElement, attrName, attrValOld, attrValNew);
            }
        }

        /// <summary>
        /// Works depth-first: children are handled before their parent is possibly replaced. Panel
        /// children are walked from last to first, and CreateDesignerObject puts each replacement
        /// back at the same index. After a replacement, obj is the new design control, or null if
        /// none was created, and only a resulting container is initialised and has its nested
        /// elements processed.
        /// </summary>
        public void DeserializeCustomObjects(object obj, IDesignFormContainer formContainer)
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
                    c.InitDesign(formContainer, typeof(Canvas));
                    var nestedChildren = c.EnumerateElements(false).ToArray(); // cannot chnage while iterate
                    for (int i = nestedChildren.Length - 1; i >= 0; i--)
                        DeserializeCustomObjects(nestedChildren[i], formContainer);
                }
            }
        }

        /// <summary>
        /// Creates the configuring type through its parameterless constructor, and returns null
        /// when that is not an IDesignCustomControl. The pages container is looked up before the
        /// swap, because once the original control has been removed from its panel its parent chain
        /// no longer reaches the form. When the new control is not a FrameworkElement, InitDesign
        /// gets a null container, ConfigureFromLoad still runs and null is returned.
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
                        // An unnamed original gets a fresh name from the names cache for the new
                        // control's type.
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
        /// Fills the combo with the page formats only while it is empty. The handler is always
        /// detached first and reattached only when enabled, so repeated calls never subscribe it
        /// twice.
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

                // Items can be cleared only when they were added directly. While ItemsSource is
                // set, the Items collection cannot be changed.
                if (comboBox.Items.Count > 0 && comboBox.ItemsSource == null)
                    comboBox.Items.Clear();

                if (enable)
                {
                    // Page numbers shown start at 1 while SelectedIndex is zero-based. Example:
                    // PageCount 3 gives [1, 2, 3], and CurrentPageIndex 0 selects "1". A PageCount
                    // of 0 gives an empty list.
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



        #region IDesignerHost Members

        /// <summary>
        /// Begin/End calls nest: each Begin pushes an entry and each End pops one. An End with
        /// nothing pushed is ignored instead of throwing.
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
        /// Reinitialisation is not supported by this designer, and both calls throw
        /// NotSupportedException.
        /// </summary>
        public void BeginReinitialization()
        {
            throw new NotSupportedException();
        }

        public void EndReinitialization()
        {
            throw new NotSupportedException();
        }

        #endregion



        internal IStudioSandbox StudioSandbox { get { return _studioSandbox; } }

        /// <summary>
        /// Sets _isUndoRedoPropSet around the rename and then restores its earlier value, so a call
        /// made while the flag is already set leaves it set.
        /// </summary>
        internal void SetControlNameSafe(FrameworkElement control, string name)
        {
            // this prevents control undo operation to complete
            bool prvIsUndoRedoSet = _isUndoRedoPropSet;
            _isUndoRedoPropSet = true;
            control.Name = name;
            _isUndoRedoPropSet = prvIsUndoRedoSet;
        }
    }
    #endregion
}
