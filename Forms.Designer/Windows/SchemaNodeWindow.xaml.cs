/*
 * Implements a modal dialog for creating or editing a schema element or attribute and binding it
 * to a source control of the owning designer document. The private constructor finds the nearest
 * ancestor with a repeating source, sets the title and icon, fills the source list from the
 * owner's controls and, for a new node, resets the fields; the edit constructor then stores the
 * node, fills the namespace list and loads the node's values. Picking a source control fills the
 * property list, and picking a property reads grid rows and columns and enables the matching
 * source-type radio buttons. OK validates the input, then writes it back to the edited node and
 * may offer to map the parent element. A repeating ancestor source locks most source controls to
 * that source with all rows.
 */
using System;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Linq;

using Calrerix.Studio.Core;
using Calrerix.Studio.Core.XmlSchema;
using Calrerix.Studio.Toolbox;
using Calrerix.Studio.Core.Project;
using System.Reflection;

namespace Calrerix.Studio.Windows
{
    /// <summary>
    /// Interaction logic for SchemaNodeWindow.xaml
    /// </summary>
    public partial class SchemaNodeWindow : Window
    {
        /// <summary>
        /// Wrappers for the owner document's controls that expose source mappings, sorted for
        /// display; stays null when there is no owner document.
        /// </summary>
        private List<ElementWrapper> _controls = null;
        /// <summary>
        /// The node being edited; null for a new node, in which case UpdateNodeData writes nothing
        /// and the entered values stay readable through the public properties.
        /// </summary>
        private SchemaNode           _node = null;
        private ESchemaNodeType      _nodeType;
        private SchemaElement        _parentElement;
        /// <summary>
        /// Source of the nearest ancestor, starting with the parent itself, whose source repeats;
        /// when set, InitNodeData preselects it and locks the source controls.
        /// </summary>
        private SourceMapping        _parentRepeatingSource;
        /// <summary>
        /// Supplies the controls to map and receives highlight requests; null means no sources are
        /// listed and no highlighting happens.
        /// </summary>
        private Core.Designers.ITabDocument _ownerTabDoc = null;

        public SchemaNodeWindow()
        {
            this.InitializeComponent();

            // Select name for immediate renaming.
            this.txtName.SelectAll();
            this.txtName.Focus();
        }

        // Used by other constructors.
        private SchemaNodeWindow(SchemaElement parentElement, ESchemaNodeType nodeType, bool isNew, Core.Designers.ITabDocument ownerTabDoc) : this()
        {
            _ownerTabDoc = ownerTabDoc;

            _parentElement = parentElement;
            _nodeType = nodeType;
            _parentRepeatingSource = null;
            // Walks up through ParentElement and stops at the first repeating source, so a closer
            // repeating ancestor wins over a farther one.
            if (_parentElement != null)
            {
                // find nearest parent element with repeating source
                for (SchemaElement element = _parentElement; element != null; element = element.ParentElement)
                {
                    if (element.Source != null && element.Source.IsRepeating)
                    {
                        _parentRepeatingSource = element.Source;
                        break;
                    }
                }
            }

            // For example, a new attribute gets the title "New Schema Attribute", and an edited
            // element gets just "Element".
            this.Title = (isNew ? "New Schema " : "") + nodeType.ToString();

            string imgName = null;
            // The nillable option is enabled only for elements, and the namespace-for-children
            // options are disabled only for attributes; other node types get no icon.
            if (nodeType == ESchemaNodeType.Element)
            {
                imgName = isNew ? "NewElem" : "SchemaElem";
                this.chkNillable.IsEnabled = true;
            }
            else if (nodeType == ESchemaNodeType.Attribute)
            {
                imgName = isNew ? "NewAttr" : "SchemaAttr";
                this.chkNS4Elems.IsEnabled = false;
                this.chkNS4Attrs.IsEnabled = false;
            }

            if (imgName != null)
                this.Icon = ImageCache.Load(@"..\Controls\Images\" + imgName + ".png", imgName);

            // _ownerTabDoc will be null in unit-tests.
            if (_ownerTabDoc != null)
            {
                // prepare controls (render only)
                PrepareElementSources(_ownerTabDoc.QueryAllControls(null));
            }

            // Only new nodes are initialized here, because _node is still null at this point; the
            // edit constructor loads its node after storing it.
            if (isNew)
                InitNodeData();
        }

        // Constructor for schema modification.
        public SchemaNodeWindow(SchemaNode node, Core.Designers.ITabDocument ownerTabDoc)
            : this(node.ParentElement, node.NodeType, false, ownerTabDoc)
        {            
            if (node == null)
                throw new ArgumentNullException("node");

            // The chained constructor ran with isNew false and loaded nothing, so the node is
            // stored first to make InitNodeData take its edit branch.
            _node = node;
            _nodeType = _node.NodeType;
            // The namespace choices are filled only when editing; a new node gets just the
            // namespace inherited from its ancestors.
            PrepareNamespaceList();
            InitNodeData();
        }

        // Constructor for new schema.
        public SchemaNodeWindow(SchemaElement parentElement, ESchemaNodeType nodeType, Core.Designers.ITabDocument ownerTabDoc)
            : this(parentElement, nodeType, true, ownerTabDoc)
        {
        }

        // Used by designer.
        public string NodeName
        {
            get { return this.txtName.Text; }
        }

        // Used by designer.
        public string NodeNamespace
        {
            get { return this.cmbNS.Text; }
        }

        // Used by designer.
        public string DefaultValue
        {
            get { return this.txtDefault.Text; }
        }

        // Used by designer.
        public bool IsForChildElements
        {
            // IsChecked is nullable, so an indeterminate box counts as unchecked.
            get { return (this.chkNS4Elems.IsChecked == true); }
        }

        // Used by designer.
        public bool IsForAttributes
        {
            get { return (this.chkNS4Attrs.IsChecked == true); }
        }

        // Used by designer.
        public SourceMapping SourceMapping
        {
            get
            {
                // Builds a new SourceMapping on each read from the current selections, so changing
                // the returned object never touches the edited node; returns null when no source
                // control is selected.
                ElementWrapper ew = this.SelectedElementWrapper;
                if (ew == null)
                    return null;

                SourceMapping source = new SourceMapping();
                source.Element = ew.Element;

                source.Property = this.SelectedSourceProperty;
                source.ValueType = SourceValueType;
                // Only grid sources keep a row and column; other value types store NaN as the row
                // and no column.
                if (source.ValueType == ESchemaValueType.Grid)
                {
                    // PositiveInfinity marks all rows; otherwise the selected row index is stored,
                    // for example 2 for the third row, or -1 when no row is picked.
                    source.Row = (this.chkAllRows.IsChecked.Value ? Double.PositiveInfinity : this.cmbRow.SelectedIndex);
                    source.Column = this.cmbColumn.SelectedValue as string;
                }
                else
                {
                    source.Row = Double.NaN;
                    source.Column = null;
                }

                return source;
            }
        }

        /// <summary>
        /// Checks the radio buttons in the order property, content, grid, and returns None when
        /// none of them is checked.
        /// </summary>
        private ESchemaValueType SourceValueType
        {
            get
            {
                if (this.rbTypeProp.IsChecked.Value)
                    return ESchemaValueType.Property;
                if (this.rbTypeContent.IsChecked.Value)
                    return ESchemaValueType.Content;
                if (this.rbTypeGrid.IsChecked.Value)
                    return ESchemaValueType.Grid;

                return ESchemaValueType.None;
            }
        }

        /// <summary>
        /// Looks only at the direct parent, unlike _parentRepeatingSource, which also searches
        /// farther ancestors.
        /// </summary>
        private bool IsParentRepeating
        {
            get { return (_parentElement != null && _parentElement.Source != null && _parentElement.Source.IsRepeating); }
        }

        private ElementWrapper SelectedElementWrapper
        {
            get { return this.cmbSource.SelectedItem as ElementWrapper; }
        }

        private PropertyInfo SelectedSourceProperty
        {
            get { return this.cmbProperty.SelectedValue as PropertyInfo; }
        }

        /// <summary>
        /// Wraps each listed control whose type has a non-null mapping array from the toolbox,
        /// keeping its page index for highlighting, and drops the rest.
        /// </summary>
        private void PrepareElementSources(IEnumerable<Core.Designers.ControlInfo> controls)
        {
            _controls = new List<ElementWrapper>();
            SourceMappingBase[] srcMappings;
            foreach (Core.Designers.ControlInfo ci in controls)
            {
                srcMappings = ToolboxManager.GetSourceMapping(ci.Element.GetType());
                if (srcMappings != null)
                {
                    _controls.Add(new ElementWrapper(ci.Element, srcMappings, ci.PageIndex));
                }
            }

            // order controls by name and type
            _controls = new List<ElementWrapper>(from ew in _controls orderby ew.NameTypeAndPage select ew);

            this.cmbSource.ItemsSource = _controls;
        }

        // Prepare source properties for selected element.
        private void PrepareSourceProperties()
        {
            // Selecting index 0 raises the property selection event, which in turn fills rows and
            // columns and sets the radio buttons.
            ElementWrapper ew = this.SelectedElementWrapper;
            if (ew == null)
            {
                this.cmbProperty.ItemsSource = null;
                this.cmbProperty.IsEnabled = false;
                return;
            }

            this.cmbProperty.ItemsSource = ew.SourceMappings;
            // An empty mapping array leaves the property list disabled with nothing selected.
            if (ew.SourceMappings.Length > 0)
            {
                this.cmbProperty.IsEnabled = true;
                this.cmbProperty.SelectedIndex = 0;
            }
            else
            {
                this.cmbProperty.IsEnabled = false;
            }
        }

        private void EnableSourceControls()
        {
            // Sets the source-type radio buttons from the ValueType of the selected mapping, so
            // only the types that mapping supports can be chosen.
            SourceMappingBase orcSel = this.cmbProperty.SelectedItem as SourceMappingBase;
            if (orcSel == null)
            {
                // With no mapping selected, every radio button is cleared and the whole
                // source-type group is disabled.
                this.cmbProperty.SelectedIndex = -1;
                this.rbTypeProp.IsChecked = false;
                this.rbTypeContent.IsChecked = false;
                this.rbTypeGrid.IsChecked = false;
                this.cmbProperty.Visibility = Visibility.Visible;
                EnableSourceType(false);
            }
            else
            {
                EnableSourceType(true);

                if (orcSel.ValueType == ESchemaValueType.Property)
                {
                    this.rbTypeProp.IsChecked = true;
                    this.rbTypeProp.IsEnabled = true;
                    this.rbTypeContent.IsEnabled = false;
                    this.rbTypeGrid.IsEnabled = false;
                    this.cmbProperty.Visibility = Visibility.Visible;
                    EnableGridType(false);
                }
                else if (orcSel.ValueType == ESchemaValueType.Grid)
                {
                    // For a grid mapping the property radio stays enabled so the user can switch
                    // to the plain property value; content stays disabled.
                    this.rbTypeProp.IsEnabled = true;
                    this.rbTypeContent.IsEnabled = false;
                    this.rbTypeGrid.IsChecked = true;
                    this.rbTypeGrid.IsEnabled = true;
                    this.cmbProperty.Visibility = Visibility.Visible;
                    EnableGridType(true);
                }
                else if (orcSel.ValueType == ESchemaValueType.Content)
                {
                    // The content branch leaves the property list's visibility as it was.
                    this.rbTypeContent.IsChecked = true;
                    this.rbTypeContent.IsEnabled = true;
                    this.rbTypeProp.IsEnabled = false;
                    this.rbTypeGrid.IsEnabled = false;
                    EnableGridType(false);
                }
            }
        }

        /// <summary>
        /// Depth-first walk that records every node's namespace as a key, so duplicates collapse to
        /// one entry.
        /// </summary>
        private void GatherNamespaces(SchemaNode node, ref Dictionary<string, bool> nsList)
        {
            if (node != null)
            {
                nsList[node.Namespace] = true;

                if (node is SchemaElement)
                {
                    foreach (SchemaNode n in ((SchemaElement)node).Nodes)
                        GatherNamespaces(n, ref nsList);
                }
            }
        }

        private void PrepareNamespaceList()
        {
            this.cmbNS.Items.Clear();

            if (_parentElement != null)
            {
                Dictionary<string, bool> nsList = new Dictionary<string, bool>();
                // Starts from the schema's root, not the parent, so namespaces used anywhere in
                // the schema are offered.
                GatherNamespaces(_parentElement.OwnerSchema.RootElement, ref nsList);

                List<string> nameSpaces = new List<string>(nsList.Keys);
                nameSpaces.Sort();

                this.cmbNS.ItemsSource = nameSpaces;
            }
        }

        /// <summary>
        /// Fills the row and column lists from the XML held by the selected property, either an
        /// XDocument or a string that parses as one. Columns come from the root's columns/column
        /// children; each needs a name, with displayName used for the label when present, and
        /// indexes start at 1. Rows are the root's row children, listed as 0, 1, 2 and so on. For
        /// example, two named columns and three rows give the columns Id(0), first(1), second(2)
        /// and the rows 0, 1, 2.
        /// </summary>
        private void PrepareRowsAndColumns()
        {
            int colIndex = 1;
            int rowCount = 0;

            this.cmbRow.Items.Clear();
            this.cmbColumn.Items.Clear();

            ElementWrapper ew = this.SelectedElementWrapper;
            PropertyInfo pi = this.SelectedSourceProperty;
            if (ew != null && ew.Element != null && pi != null)
            {
                XDocument doc = null;

                Type elemType = pi.PropertyType;
                if (elemType == typeof(XDocument))
                {
                    doc = pi.GetValue(ew.Element, null) as XDocument;
                }
                else if (elemType == typeof(string))
                {
                    try
                    {
                        // A string that fails to parse, or a null value, is ignored, leaving both
                        // lists empty.
                        doc = XDocument.Parse((string)pi.GetValue(ew.Element, null));
                    }
                    catch
                    {
                    }
                }

                if (doc != null)
                {
                    elemType = ew.Element.GetType();
                    if (doc != null && doc.Root != null)
                    {
                        // read columns
                        XElement colsElem = doc.Root.Element("columns");
                        if (colsElem != null)
                        {
                            ColumnWrapper col;
                            foreach (XElement elem in colsElem.Elements("column"))
                            {
                                XAttribute attrDispName = elem.Attribute("displayName");
                                XAttribute attrName = elem.Attribute("name");
                                if (attrName != null)
                                {
                                    if (attrDispName == null)
                                        attrDispName = attrName;

                                    col = new ColumnWrapper(colIndex++, attrDispName.Value, attrName.Value);
                                    this.cmbColumn.Items.Add(col);
                                }
                            }
                            // The Id entry at index 0 is added only when at least one real column
                            // was found.
                            if (this.cmbColumn.Items.Count > 0)
                            {
                                this.cmbColumn.Items.Insert(0,
                                    new ColumnWrapper(0, "Id", "Id"));
                            }
                        }

                        // read rows
                        foreach (XElement elem in doc.Root.Elements("row"))
                        {
                            this.cmbRow.Items.Add(rowCount++);
                        }
                        
                        // enable columns if available, otherwise all rows
                        bool colsAvailable = (this.cmbColumn.Items.Count > 0);
                        this.cmbColumn.IsEnabled = colsAvailable;
                        if (!colsAvailable)
                        {
                            this.cmbRow.IsEnabled = false;
                            this.chkAllRows.IsChecked = true;
                        }
                    }
                }
            }
        }

        private void EnableSourceType(bool enable)
        {
            grpSrcType.IsEnabled = enable;
        }

        private void EnableGridType(bool enable)
        {
            // Grays the row and column labels to match the disabled state.
            System.Windows.Media.Brush c = enable ? SystemColors.WindowTextBrush : SystemColors.GrayTextBrush;
            this.lblRow.Foreground = c;
            this.lblColumn.Foreground = c;

            // The column list stays disabled even for grid sources when no columns were read.
            this.cmbColumn.IsEnabled = enable && this.cmbColumn.Items.Count > 0;
            EnableGridRow(enable);
        }

        private void EnableGridRow(bool enable)
        {
            // A row can be picked only while grid type is enabled and the all-rows option is off.
            this.cmbRow.IsEnabled = enable && (this.chkAllRows.IsChecked == false);

            // if schema is attribute and parent element is repeating and source element
            // within parent's source is repeating then force all rows...
            if ( enable &&
                 _parentRepeatingSource  != null &&
                 _nodeType               == ESchemaNodeType.Attribute &&
                 _parentRepeatingSource.Element == this.cmbSource.SelectedValue )
            {
                this.chkAllRows.IsEnabled = true;
                OnCheckAllRows(true);
            }
            else
            {
                // can't check all rows if parent is source repeating.
                this.chkAllRows.IsEnabled = enable && (_nodeType == ESchemaNodeType.Element) && _parentRepeatingSource == null;
            }
        }

        /// <summary>
        /// Null keeps the checkbox as the user's click left it and only syncs the row list to it;
        /// true or false first sets the checkbox.
        /// </summary>
        private void OnCheckAllRows(bool? check)
        {
            if (check != null)
                this.chkAllRows.IsChecked = check.Value;

            this.cmbRow.IsEnabled = !this.chkAllRows.IsChecked.Value;
        }

        /// <summary>
        /// Asks the owner document to highlight the selected source control, or to clear the
        /// highlight when hilight is false or nothing is selected.
        /// </summary>
        private void HilightSelectedSourceControl(bool hilight)
        {
            if (_ownerTabDoc != null)
            {
                ElementWrapper ew = this.SelectedElementWrapper;
                if (hilight && ew != null)
                {
                    _ownerTabDoc.HilightControl(new Core.Designers.ControlInfo(ew.Element, ew.PageIndex));
                }
                else
                {
                    _ownerTabDoc.HilightControl(null);
                }
            }
        }

        /// <summary>
        /// Clears every field, then either loads the edited node or, for a new node, inherits a
        /// namespace and preselects a repeating ancestor source. The source is set before the
        /// property because the source change refills the property list and selects its first
        /// entry; the property change then fills the rows, so the row check below runs against the
        /// current list.
        /// </summary>
        private void InitNodeData()
        {
            // clear existing data
            this.txtName.Clear();
            this.cmbNS.Text = String.Empty;
            this.cmbSource.SelectedValue = null;
            this.rbTypeProp.IsChecked = false;
            this.rbTypeContent.IsChecked = false;
            this.rbTypeGrid.IsChecked = false;
            this.cmbRow.SelectedIndex = -1;
            this.cmbColumn.SelectedIndex = -1;
            this.txtDefault.Clear();

            if (_node != null)
            {
                this.txtName.Text = _node.NodeName;
                this.cmbNS.Text = _node.Namespace;
                this.txtDefault.Text = _node.DefaultValue;
                if (_nodeType == ESchemaNodeType.Element)
                {
                    this.chkNillable.IsChecked = ((SchemaElement)_node).IsNillable;
                }
                if (_node.Source != null)
                {
                    this.cmbSource.SelectedValue = _node.Source.Element;
                    this.cmbProperty.SelectedValue = _node.Source.Property;
                    if (_node.Source.ValueType == ESchemaValueType.Grid)
                    {
                        this.OnCheckAllRows(_node.Source.IsRepeating);
                        // If not repeating, then try to save row if possible (if row exists).
                        // We need it because after all rows option unchecked selected row is lost.
                        if (_node.Source.IsRepeating == false && _node.Source.Row < this.cmbRow.Items.Count)
                        {
                            this.cmbRow.SelectedItem = (int)_node.Source.Row;
                        }
                        this.cmbColumn.SelectedValue = _node.Source.Column;
                    }
                    if (_node.Source.ValueType == ESchemaValueType.Property)
                    {
                        this.rbTypeProp.IsChecked = true;
                        EnableGridType(false);
                    }
                    else if (_node.Source.ValueType == ESchemaValueType.Content)
                    {
                        this.rbTypeContent.IsChecked = true;
                    }
                    else // all rows and grid
                    {
                        this.rbTypeGrid.IsChecked = true;
                    }
                }
                else if (_parentRepeatingSource != null)
                {
                    this.cmbSource.SelectedValue = _parentRepeatingSource.Element;
                    this.cmbProperty.SelectedValue = _parentRepeatingSource.Property;
                }
            }
            else if (_parentElement != null)
            {
                if (_nodeType == ESchemaNodeType.Element)
                {
                    // find namespace if any...
                    this.cmbNS.Text = this.FindElementNamespace(_parentElement);
                }

                // prepare source if possible (new node)
                if (_parentRepeatingSource != null)
                {
                    this.cmbSource.SelectedValue = _parentRepeatingSource.Element;
                    this.cmbProperty.SelectedValue = _parentRepeatingSource.Property;
                }
            }

            // Under a repeating ancestor the source is fixed to that ancestor's source with all
            // rows, so the controls that could change it are disabled.
            if (_parentRepeatingSource != null)
            {
                this.cmbSource.IsEnabled = false;
                this.cmbProperty.IsEnabled = false;
                this.rbTypeProp.IsEnabled = false;
                this.rbTypeGrid.IsEnabled = false;
                this.btnReset.IsEnabled = false;
                this.chkAllRows.IsChecked = true;
                this.chkAllRows.IsEnabled = false;
                this.cmbRow.IsEnabled = false;
            }
        }

        /// <summary>
        /// Returns the first non-empty namespace from the element up through its ancestors; for
        /// example, a parent with no namespace under a grandparent with one yields the
        /// grandparent's namespace, and none at all gives an empty string.
        /// </summary>
        private string FindElementNamespace(SchemaElement element)
        {
            while (element != null)
            {
                if (String.IsNullOrEmpty(element.Namespace) == false)
                    return element.Namespace;

                element = element.ParentElement;
            }

            return String.Empty;
        }

        private void UpdateNodeData()
        {
            // Writes the dialog values into the edited node; a new node is left for the caller to
            // build from the public properties.
            if (_node != null)
            {
                _node.NodeName = this.txtName.Text;
                _node.Namespace = this.cmbNS.Text;
                _node.Source = this.SourceMapping;
                _node.DefaultValue = this.txtDefault.Text;
                if (_nodeType == ESchemaNodeType.Element)
                {
                    ((SchemaElement)_node).IsNillable = this.chkNillable.IsChecked.Value;
                }
            }

            // Asking question here because SourceMapping updates all parent elements with repeating property.
            if (_nodeType == ESchemaNodeType.Attribute && _parentElement != null && !IsParentRepeating) // only repeating attributes need mapping
            {
                // Each read of SourceMapping builds a new object, so clearing Column here affects
                // only the mapping given to the parent.
                if (this.chkAllRows.IsChecked == true && this.SourceMapping != null &&
                    MessageBox.Show(this, Properties.Resources.MsgSetParentSrc, Properties.Resources.CaptionParentSrc, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // set only row as all rows
                    SourceMapping source = this.SourceMapping;
                    source.Column = null;
                    _parentElement.Source = source;
                }
            }
        }

        /// <summary>
        /// Gathers all input errors before showing them together: a missing or invalid name, a
        /// duplicate attribute, missing grid row or column choices, and an attribute whose
        /// repeating source differs from its repeating parent's source. When the input is valid and
        /// a namespace option is checked, the user must also confirm that choice.
        /// </summary>
        private bool ValidateData()
        {
            MultiValidator validator = new MultiValidator();

            // check name
            if (this.txtName.Text.Length == 0)
            {
                validator.AddError(Properties.Resources.ErrNoNodeName);
            }
            else
            {
                try
                {
                    // validate name and namespace
                    System.Xml.XmlConvert.VerifyNCName(this.txtName.Text);

                    if (_nodeType == ESchemaNodeType.Attribute)
                    {
                        // check for duplicate attribute
                        SchemaAttribute attr = _parentElement.GetAttribute(this.NodeName, this.NodeNamespace);
                        // When editing, finding the edited attribute itself is not a duplicate.
                        if (attr != null && attr != _node) // newly added?
                        {
                            if (String.IsNullOrEmpty(this.NodeNamespace))
                                validator.AddError(Properties.Resources.ErrSchemaAttrExists, this.NodeName, _parentElement.NodeName);
                            else
                                validator.AddError(Properties.Resources.ErrSchemaAttrExistsNS, this.NodeName, this.NodeNamespace, _parentElement.NodeName);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // VerifyNCName throws on an invalid name, and its message is added indented
                    // below the general error.
                    validator.AddError(Properties.Resources.ErrInvalidSchemaName);
                    validator.AddSubError("  " + ex.Message);
                }
            }

            // check source if available
            if (this.rbTypeGrid.IsChecked == true && this.cmbSource.SelectedItem != null)
            {
                if (this.cmbRow.SelectedValue == null && this.chkAllRows.IsChecked == false)
                {
                    validator.AddError(Properties.Resources.ErrSchemaNoRow);
                }
                // Attributes need a column whenever columns exist; elements need one only when a
                // single row is chosen.
                if (_nodeType == ESchemaNodeType.Attribute && this.cmbColumn.Items.Count > 0 && this.cmbColumn.SelectedValue == null)
                {
                    validator.AddError(Properties.Resources.ErrSchemaAttrNoCol);
                }
                if (_nodeType == ESchemaNodeType.Element  && this.chkAllRows.IsChecked == false && this.cmbColumn.SelectedValue == null)
                {
                    validator.AddError(Properties.Resources.ErrSchemaElemNoCol);
                }
            }

            SourceMapping orcMapping = this.SourceMapping;

            // attribute source element must match parent elem source if parent repeats
            if (_nodeType == ESchemaNodeType.Attribute && IsParentRepeating && orcMapping.IsRepeating &&
                orcMapping.Element != _parentElement.Source.Element)
            {
                validator.AddError(Properties.Resources.ErrSchemaBadRepeatSource);
            }

            if (validator.HasErrors)
            {
                validator.ShowErrors(this);
                return false;
            }

            if (this.IsForChildElements || this.IsForAttributes)
            {
                string msg;
                if (this.IsForChildElements && this.IsForAttributes)
                    msg = Properties.Resources.MsgNS4ChildElemsAndAttrs;
                else if (this.IsForChildElements)
                    msg = Properties.Resources.MsgNS4ChildElems;
                else
                    msg = Properties.Resources.MsgNS4Attrs;

                // The confirmation defaults to No, and declining keeps the dialog open without
                // saving.
                if (MessageBox.Show(this, msg, Properties.Resources.CaptionQuestion, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    return false;
            }

            return true;
        }

        #region Event handlers

        /// <summary>
        /// The node is updated only after validation passes; setting DialogResult to null keeps the
        /// dialog open for corrections.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (ValidateData())
            {
                UpdateNodeData();
                this.DialogResult = true;
            }
            else
            {
                this.DialogResult = null;
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        // Source types.
        private void rbTypeProp_Click(object sender, RoutedEventArgs e)
        {
            // Choosing a plain property disables the grid row and column choices; choosing grid
            // enables them.
            EnableGridType(false);
            e.Handled = true;
        }

        private void rbTypeGrid_Click(object sender, RoutedEventArgs e)
        {
            EnableGridType(true);
            e.Handled = true;
        }

        private void rbTypeContent_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }

        private void chkAllRows_Click(object sender, RoutedEventArgs e)
        {
            // The click has already toggled the checkbox, so null only syncs the row list to it.
            OnCheckAllRows(null);
            e.Handled = true;
        }

        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the source raises its selection event, which empties and disables the
            // property list.
            this.cmbSource.SelectedIndex = -1;
            e.Handled = true;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Removes any highlight left in the owner document when the dialog closes.
            HilightSelectedSourceControl(false);
        }
        #endregion

        #region ComboBox event handlers

        private void cmbSource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A new source refills the properties and highlights the chosen control in the
            // document.
            PrepareSourceProperties();
            HilightSelectedSourceControl(true);
            e.Handled = true;
        }

        private void cmbProperty_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Runs only when exactly one property was newly selected, not when the selection is
            // cleared.
            if (e.AddedItems.Count == 1)
            {
                // when newly selected property is collection type we must select all rows
                PropertyInfo pi = this.SelectedSourceProperty;
                // A collection-typed property can only be mapped as a whole, so all rows is forced
                // on before rows and columns are read.
                if (pi != null && typeof(ICollection).IsAssignableFrom(pi.PropertyType))
                {
                    this.OnCheckAllRows(true);
                }

                PrepareRowsAndColumns();
                // Runs after the lists are filled so that the grid enabling can see whether
                // columns exist.
                EnableSourceControls();
            }

            e.Handled = true;
        }

        #endregion
    }
}
