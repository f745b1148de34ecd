/*
 * Wraps one Element or Attribute XML node of a schema-map document, or the XmlDocument itself for
 * the Document type. It keeps the node's name, namespace, default value and source mapping in step
 * with that node's XML attributes. A node is built in one of two ways: by reading an existing XML
 * node, which parses its attributes and rebuilds the mapping against the given controls, or by
 * creating a new XML node under the parent's XML node. Property setters write the XML attribute
 * first, then notify the owner schema map, then raise PropertyChanged. Sibling navigation, path
 * lookup and control lookup all walk the parent's Nodes list, recursing through child elements.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Xml;

using Calrerix.Studio.Core.Designers;
using Calrerix.Studio.Core.Properties;

namespace Calrerix.Studio.Core.XmlSchema
{
	/// <summary>
	/// Base class for a part of a xml-schema. Can be any node that is a child of 
	/// a schema-map. In some cases can be the schema-map itself.
	/// </summary>
	public class SchemaNode : IDisposable, INotifyPropertyChanged, ISelectableTreeNode
	{
		#region Constants

		/// <summary>
		/// The name of schema elements (XmlNodes) associated with standard .Net SchemaElements.
		/// </summary>
		internal const string NODENAME_ELEM = "Element";

		/// <summary>
		/// The name of schema elements (XmlNodes) associated with standard .Net SchemaAttributes.
		/// </summary>
		internal const string NODENAME_ATTR = "Attribute";

		/// <summary>
		/// Name of the Name attribute of standard .Net SchemaElements and SchemaAttributes.
		/// </summary>
		private const string NAME_ATTR = "name";

		/// <summary>
		/// Name of the Namespace attribute of standard .Net SchemaElements
		/// and SchemaAttributes.
		/// </summary>
		private const string NAMESPACE_ATTR = "ns";

		/// <summary>
		/// Source attribute name
		/// </summary>
		private const string SRC_ATTR = "source";

		/// <summary>
		/// XPath attribute name
		/// </summary>
		private const string XPATH_ATTR = "sourceXPath";

		/// <summary>
		/// ValueType attribute name
		/// </summary>
		private const string TYPE_ATTR = "sourceType";

		/// <summary>
		/// IsRepeating attribute name
		/// </summary>
		private const string ISRPT_ATTR = "isRepeating";

		/// <summary>
		/// DefaultValue attribute name
		/// </summary>
		private const string DEFVAL_ATTR = "defaultValue";

		#endregion

		#region Fields

		/// <summary>
		/// Name of the element/attribute.
		/// </summary>
		protected string _nodeName;

		/// <summary>
		/// The namespace of the element/attribute.
		/// </summary>
		protected string _nodeNS;

		/// <summary>
		/// Type of the node.
		/// </summary>
		protected ESchemaNodeType _nodeType;

		/// <summary>
		/// XmlNode associated with this node.
		/// </summary>
		protected XmlNode _xnode;

		/// <summary>
		/// Parent element.
		/// </summary>
		protected SchemaElement _parentElement;

		/// <summary>
		/// Parent schemaMap.
		/// </summary>
		protected XmlSchemaMap _ownerSchema;

		/// <summary>
		/// Default value.
		/// </summary>
		protected string _defValue;

		/// <summary>
		/// Source mapping;
		/// </summary>
		protected SourceMapping _srcMapping;

		/// <summary>
		/// Is this node selected (in a collection-control).
		/// </summary>
		private bool _isSelected = false;

		#endregion

		#region Constructors

        /// <summary>
        /// Create a mapping node from an existing node of a mapping-schema-document.
        /// </summary>
        /// <param name="xnode">The xml node of the node.</param>
        /// <param name="controls">A collection of controls for constructing control-element mappings.</param>
        internal SchemaNode(XmlNode xnode, ControlInfoCollection controls)
		{
			// validate input
			if (xnode == null)
				throw new ArgumentNullException("xnode");

			// Only XML nodes whose local name is Element or Attribute are accepted. Anything else,
			// including a document node, yields null and is rejected here, so a Document-type node
			// cannot be loaded through this constructor.
			var type = GetNodeTypeFromXNode(xnode);
			if (type == null)
				throw new ArgumentException("XmlNode of unknown SchemaNode type!");
			// set type
			_nodeType = type.Value;

			// set xnode
			_xnode = xnode;

			// set attributes
			_nodeName = GetAttrValue(NAME_ATTR);
			// A missing namespace becomes an empty string, while a missing default value stays
			// null, so DefaultValue keeps "no value" distinct from "empty value".
			_nodeNS = GetAttrValue(NAMESPACE_ATTR, String.Empty);
			_defValue = GetAttrValue(DEFVAL_ATTR, null);

			// validate some
			if (String.IsNullOrEmpty(_nodeName))
				throw new ArgumentException("XmlNode of a SchemaNode has to have a name!");

			// set mapping
			ESchemaValueType srcType;
			// Each of these reads gives null when the attribute is absent.
			string srcSource = GetAttrValue(SRC_ATTR);
			string srcType_s = GetAttrValue(TYPE_ATTR);
			string srcXPath = GetAttrValue(XPATH_ATTR);

			// The mapping is rebuilt only when sourceType parses as an ESchemaValueType. A missing
			// or unparsable value leaves Source null and records no MappingError.
			if (Enum.TryParse(srcType_s, out srcType))
			{
				try
				{
					// The field is assigned directly rather than through the Source setter, so no
					// attributes are rewritten, no event fires and no handler is attached to the
					// mapping. A failure does not stop loading: the exception is kept in
					// MappingError together with the source and this node's name path.
					_srcMapping = new SourceMapping(srcType, srcSource, srcXPath, controls);
				}
				catch (Exception ex)
				{
					// insert a mapping error
					MappingError = new SchemaMappingException(srcSource, GetSchemaNodeXPath(xnode), ex);
				}
			}
		}

        /// <summary>
        /// Create node to map an element or attribute. It will create a new XmlNode and insert it into the given document.
        /// </summary>
        /// <param name="nodeName">Name of the element/attribute on the mapped model.</param>
        /// <param name="nodeNamespace">Namespace of the element/attribute on the mapped model.</param>
        /// <param name="nodeType">Type of the element/attribute on the mapped model.</param>
        /// <param name="parentElement">The element on the mapped model which should be the parent of new node (null if none).</param>
        /// <param name="xdocSchema">The xmlSchemaMap document in which to insert the new node.</param>
        internal SchemaNode(string nodeName, string nodeNamespace, ESchemaNodeType nodeType, SchemaElement parentElement, XmlDocument xdocSchema)
		{
            // validate input
            if (nodeName == null && nodeType != ESchemaNodeType.Document)
				throw new ArgumentNullException("nodeName");

			// set unchangeable things
			_nodeType = nodeType;
			// The namespace is only stored here. It is written to XML at the end by
			// WriteNamespace, once the XML node exists.
			_nodeNS = nodeNamespace;

			XmlNode xparent = null;
			// set XmlNode and xdocSchema if applicable
			if (nodeType == ESchemaNodeType.Document)
			{
				// with documentnode the given document should be used
				if (xdocSchema == null)
					throw new ArgumentNullException("xdocSchema");
				// For a Document node the XmlDocument itself serves as the XML node, and it gets
				// no name and no parent.
				this._xnode = xdocSchema;
			}
			else
			{

				// but for other types a parentElement is used to generate the ownerDocument
				if (parentElement != null)
				{
					// A given parent overrides any passed document, so the new XML element belongs
					// to the parent's document and takes the parent's owner schema.
					xdocSchema = parentElement.OwnerXDocument;
					xparent = parentElement.XNode;
					OwnerSchema = parentElement.OwnerSchema;
				}

				// if we still don't have a document
				// this will necesary mean that we are creating a node outside of a tree
				if (xdocSchema != null)
				{
					// create xmlNode
					this._xnode = xdocSchema.CreateElement(GetXNodeNameByType(nodeType));

					// insert into parent
					if (parentElement != null)
					{
						// ordering: elements first, attributes last

						if (nodeType == ESchemaNodeType.Element)
						{
							// Elements are appended after all existing children of the parent XML
							// node.
							xparent.AppendChild(_xnode);
						}
						else if (nodeType == ESchemaNodeType.Attribute)
						{
							// Attributes go before the first Element child, which keeps them ahead
							// of all elements. If the parent has no Element child, InsertBefore
							// with a null reference appends at the end.
							XmlNode firstElementNode = xparent.SelectSingleNode(NODENAME_ELEM);
							xparent.InsertBefore(_xnode, firstElementNode);
						}
					}

				}

				// set some things
				NodeName = nodeName;
				// Name and namespace must already be set at this point. Assigning the parent adds
				// this node to the parent's Nodes list, and that list keys attributes by
				// FormatName.
				ParentElement = parentElement;
			}

            // write namespace attribute
            WriteNamespace();

		}

        #endregion

        #region Public menbers

        /// <summary>
        /// Error thrown during the parsing of a found xml mapping.
        /// </summary>
        public SchemaMappingException MappingError
        {
            // Only the XML-reading constructor assigns this, so it stays null for nodes created in
            // code.
            get;
            private set;
        }

		/// <summary>
		/// Name of the node.
		/// </summary>
		public string NodeName
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return _nodeName; }
			set
			{
				if (_nodeName != value)
				{
					// The XML name attribute is rewritten before the field changes. The owner
					// schema is then told, with the current mapping's element as the first
					// argument. A collection that holds this attribute rekeys it when the NodeName
					// event fires.
					SetAttrValue(NAME_ATTR, value);
					_nodeName = value;

					_ownerSchema?.OnSchemaMapChanged(_srcMapping?.Element, null, this);
					OnPropertyChanged("NodeName");
				}
			}
		}

		/// <summary>
		/// Gets the type of the node.
		/// </summary>
		public ESchemaNodeType NodeType
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return _nodeType; }
			[System.Diagnostics.DebuggerStepThrough]
			protected set { _nodeType = value; }
		} 

		/// <summary>
		/// Gets or sets the parent element.
		/// </summary>
		public virtual SchemaElement ParentElement
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return _parentElement; }
			[System.Diagnostics.DebuggerStepThrough]
			internal set
			{
				// A Document node accepts only null. For other types a null value is ignored, so
				// the stored parent stays as it was.
				if (_nodeType == ESchemaNodeType.Document && value != null)
					throw new ArgumentException("Cannot set ParentNode of a Document element!");

				if (value != null)
				{
					_parentElement = value;
					// The Contains check ends the round trip: inserting into the collection sets
					// ParentElement again, and this check stops a second Add.
					if (!_parentElement.Nodes.Contains(this))
						_parentElement.Nodes.Add(this);
				}
			}
		}

		/// <summary>
		/// Gets or sets the owner of schema-map.
		/// </summary>
		public XmlSchemaMap OwnerSchema
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return _ownerSchema; }
			[System.Diagnostics.DebuggerStepThrough]
			internal set { _ownerSchema = value; }
		}
		/// <summary>
		/// Gets or sets the default value of this node.
		/// </summary>
		public string DefaultValue
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return _defValue; }
			set
			{
				// The field is always assigned, but the XML attribute and the event change only
				// when the value differs. A null value removes the defaultValue attribute through
				// SetAttrValue.
				bool isDifferent = _defValue != value;
				_defValue = value;
				if (isDifferent)
				{
					SetAttrValue(DEFVAL_ATTR, value);
					OnPropertyChanged("DefaultValue");
				}
			}
		}

		/// <summary>
		/// gets or sets a mapping to a an element
		/// </summary>
		public SourceMapping Source
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return _srcMapping; }
			set
			{
				// The old and new mapped elements are captured before the swap, so the owner
				// schema can be told about both.
				var srcElem = _srcMapping?.Element;
				var newElem = value?.Element;
				bool different = _srcMapping != value;
				// The handler is removed only when the instance changes, so reassigning the same
				// mapping keeps exactly one subscription.
				if (different && _srcMapping != null)
					_srcMapping.PropertyChanged -= SourceMapping_PropertyChanged;

				_srcMapping = value;
				// All three source attributes are rewritten on every assignment, even for the same
				// instance. Reassigning a mapping that was edited in place therefore refreshes the
				// XML.
				WriteSource();
				WriteSourceXPath();
				WriteSourceType();

				// For the same instance, srcElem equals newElem, so the owner schema is not
				// notified.
				if (different || srcElem != newElem)
					_ownerSchema?.OnSchemaMapChanged(srcElem, newElem, this);

				if (different)
				{
					OnPropertyChanged("Source");
					if (_srcMapping != null)
						_srcMapping.PropertyChanged += SourceMapping_PropertyChanged;
				}
			}
		}

		/// <summary>
		/// Gets whether this node has a source
		/// </summary>
		public bool HasSource
		{
			get { return Source != null; }
		}

		/// <summary>
		/// Gets or sets the namespace of the node
		/// </summary>
		public string Namespace
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return _nodeNS; }
			set
			{
				// Unlike the other setters, WriteNamespace runs even when the value is unchanged.
				bool different = _nodeNS != value;
				_nodeNS = value;

				WriteNamespace();

				if (different)
				{
					_ownerSchema?.OnSchemaMapChanged(null, null, this);
					OnPropertyChanged("Namespace");
				}
			}
		}

		/// <summary>
		/// Gets whether this node represents a repeating element.
		/// </summary>
		public bool IsRepeating
		{
			// This is derived from the mapping; SourceMapping_PropertyChanged raises a change for
			// it when the mapping's Row changes.
			get { return _srcMapping != null && _srcMapping.IsRepeating; }
		}

		/// <summary>
		/// Gets the associated xmlNode
		/// </summary>
		public XmlNode XNode
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return _xnode; }
			[System.Diagnostics.DebuggerStepThrough]
			internal set { _xnode = value; }
		}


		/// <summary>
		/// Gets the xmlDocument that owns the associated xmlNode.
		/// </summary>
		internal XmlDocument OwnerXDocument
		{
			get
			{
				// A Document node's XNode is the XmlDocument itself, whose OwnerDocument is null,
				// so it is returned directly.
				if (this._nodeType == ESchemaNodeType.Document)
					return this._xnode as XmlDocument;
				return this._xnode.OwnerDocument;
			}
		}

		/// <summary>
		/// Gets the previous node.
		/// </summary>
		public SchemaNode PreviousNode
		{
			get
			{
				if (_parentElement != null)
				{
					// The parent's Nodes list holds attributes before elements. Index 0, or -1
					// when the node is absent, gives null.
					int idx = _parentElement.Nodes.IndexOf(this);
					if (idx > 0)
						return _parentElement.Nodes[idx - 1];
				}
				return null;
			}
		}

		/// <summary>
		/// Gets the previous node that has the same type.
		/// </summary>
		public SchemaNode PreviousNodeType
		{
			get
			{
				var prev = PreviousNode;
				// The neighbour is returned only when it has the same type. For example, the first
				// element after the last attribute gets null.
				if (prev != null && prev.NodeType == _nodeType)
					return prev;
				return null;
			}
		}

		/// <summary>
		/// Gets the next node.
		/// </summary>
		public SchemaNode NextNode
		{
			get
			{
				if (_parentElement != null)
				{
					int idx = _parentElement.Nodes.IndexOf(this);
					// The last node in the parent's list, or one not in it, gets null.
					if (idx >= 0 && idx < _parentElement.Nodes.Count - 1)
						return _parentElement.Nodes[idx + 1];
				}
				return null;
			}
		}

		/// <summary>
		/// Gets the next node that has the same type.
		/// </summary>
		public SchemaNode NextNodeType
		{
			get
			{
				var next = NextNode;
				if (next != null && next.NodeType == _nodeType)
					return next;
				return null;
			}
		}

		
		public bool IsSelected
		{
			get { return _isSelected; }
			set 
			{ 
				// The event is raised on every assignment, even when the value is unchanged.
				_isSelected = value;
				OnPropertyChanged("IsSelected");
			}
		}
		#endregion

		#region Public methods

		/// <summary>
		/// Find a node in the tree. Searches recursively.
		/// </summary>
		/// <param name="pathToNode">The path. Must be relative and unique.</param>
		/// <returns>The node if found, else null.</returns>
		public SchemaNode FindNode(string pathToNode)
		{
			// A Document node is cast to XmlSchemaMap and delegates to its root element, so the
			// path starts with the root element's name. A Document with no root element compares
			// its own name instead.
			if (this.NodeType == ESchemaNodeType.Document && ((XmlSchemaMap)this).RootElement != null)
				return ((XmlSchemaMap)this).RootElement.FindNode(pathToNode);
			else
			{
				// The first item of the split must equal this node's name. With one item this node
				// is the match; otherwise the second item is tried on each child in list order,
				// and the first hit wins. For example, root/item matches a node named root that
				// has a child named item. Attributes are matched by bare name, without an @
				// prefix.
				var a = StrHelper.SplitLeft(pathToNode, '/');
				if (NodeName == a[0])
				{
					if (a.Length == 1)
						return this;
					else if (NodeType == ESchemaNodeType.Element)
					{
						foreach (var n in ((SchemaElement)this).Nodes)
						{
							var nf = n.FindNode(a[1]);
							if (nf != null)
								return nf;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Find all element nodes with a given name.
		/// </summary>
		/// <param name="elementName"></param>
		/// <returns></returns>
		public SchemaNode[] FindNodes(string elementName)
		{
			List<SchemaNode> nodes = new List<SchemaNode>();
			// Matching is on the Name of the mapping's Element, not on the node name. The search
			// is depth first and includes this node itself.
			FindNodes(elementName, ref nodes, this);
			return nodes.ToArray();
		}

		public List<SchemaMappingInfo> FindMappings(FrameworkElement control)
		{
			// Only the control's Name is used, so two controls with the same name give the same
			// result.
			return FindMappings(control.Name);
		}

		public List<SchemaMappingInfo> FindMappings(string controlName)
		{
			var l = new List<SchemaMappingInfo>();
			FindMappings(controlName, ref l);
			return l;
		}

		/// <summary>
		/// Gets the formatted name of the node. (i.e. {namespace}name&lt;type&gt;XPath)
		/// </summary>
		/// <returns></returns>
		public string FormatName()
		{
			return FormatName(NodeName, Namespace, _nodeType == ESchemaNodeType.Attribute);
		}

		#endregion

		#region Static methods

		/// <summary>
		/// Formats the name of a node.
		/// </summary>
		/// <param name="name">The name of node.</param>
		/// <param name="namespaceName">The xmlns of the node.</param>
		/// <param name="isAttr">Indicates whether the node is an xml attribute.</param>
		/// <returns>A formatted string.</returns>
		internal static string FormatName(string name, string namespaceName, bool isAttr)
		{
			// Example: name id with namespace urn:a as an attribute gives {urn:a}@id; without a
			// namespace it gives @id; an element gets no @. SchemaNodeCollection uses this string
			// as its attribute key.
			if (!string.IsNullOrEmpty(namespaceName))
				return string.Format("{{{0}}}{2}{1}", namespaceName, name, isAttr ? "@" : "");
			return (isAttr ? "@" : "") + name;
		}

		/// <summary>
		/// Gets the type of the node from its corresponding xmlNode
		/// </summary>
		/// <param name="xnode"></param>
		/// <returns></returns>
		public static ESchemaNodeType? GetNodeTypeFromXNode(XmlNode xnode)
		{
			// chceck valid node-name
			if (xnode != null)
			{
				// LocalName is compared, so any prefix on the XML node is ignored.
				switch (xnode.LocalName)
				{
					case NODENAME_ELEM:
						return ESchemaNodeType.Element;
					case NODENAME_ATTR:
						return ESchemaNodeType.Attribute;
				}
			}
			return null;
		}

		public override string ToString()
		{
			return string.Format("[SchemaNode, Type {1}]: {0}", NodeName, NodeType);
		}

		public virtual void SetNamespace(string xmlns, bool isForChildElements, bool isForAttributes)
		{
			// Both flags are unused here; only this node's namespace changes, through the
			// Namespace setter.
			this.Namespace = xmlns;
		}



		#endregion

		#region Internal methods

		internal static string GetSchemaNodeXPath(XmlNode xnode)
		{
			var sb = new StringBuilder();
			// The loop walks up through the XML parents until it reaches the document, prepending
			// each node's name attribute with a slash between names. For example, an element named
			// item under one named root gives root/item.
			while (xnode != null && xnode.NodeType != XmlNodeType.Document)
			{
				if (sb.Length > 0) sb.Insert(0, "/");
				sb.Insert(0, XmlHelper.GetAttrValue(xnode, NAME_ATTR));
				if (xnode.NodeType == XmlNodeType.Attribute) 
					sb.Insert(0, "@");
				xnode = xnode.ParentNode;
			}
			return sb.ToString();
		}

		internal void WriteSourceXPath()
		{
			// With no mapping or no XPath, both sourceXPath and isRepeating are removed.
			// isRepeating is only ever written alongside an XPath.
			if (_srcMapping == null || string.IsNullOrEmpty(_srcMapping.XPath))
			{
				_xnode.Attributes.RemoveNamedItem(XPATH_ATTR);
				_xnode.Attributes.RemoveNamedItem(ISRPT_ATTR);
			}
			else
			{
				SetAttrValue(XPATH_ATTR, _srcMapping.XPath);
				// isRepeating is true only when Row is positive infinity, and it is written as the
				// bool's text, True or False.
				SetAttrValue(ISRPT_ATTR, _srcMapping.Row == double.PositiveInfinity);
			}
		}

		internal void WriteSource()
		{
			if (_srcMapping == null || string.IsNullOrEmpty(_srcMapping.Source))
				_xnode.Attributes.RemoveNamedItem(SRC_ATTR);
			else
				SetAttrValue(SRC_ATTR, _srcMapping.Source);
		}

		internal void WriteSourceType()
		{
			// None counts as "no type" and removes the attribute. Other values are written by enum
			// name, which the reading constructor parses back with Enum.TryParse.
			if (_srcMapping == null || _srcMapping.ValueType == ESchemaValueType.None)
				_xnode.Attributes.RemoveNamedItem(TYPE_ATTR);
			else
				SetAttrValue(TYPE_ATTR, _srcMapping.ValueType);
		}

		internal void WriteNamespace()
		{
			// element
			if (_nodeType != ESchemaNodeType.Document)
			{
				// no namespace
				if (String.IsNullOrEmpty(_nodeNS))
					_xnode.Attributes.RemoveNamedItem(NAMESPACE_ATTR);
				else
					SetAttrValue(NAMESPACE_ATTR, _nodeNS);
			}
		}

		#endregion

		#region Protected methods

		/// <summary>
		/// Reads an attribute value of the xmlNode.
		/// </summary>
		/// <param name="attrName">Name of a property in the output document.</param>
		/// <returns></returns>
		protected string GetAttrValue(string attrName)
		{
			// A missing attribute gives null, while a present but empty attribute gives an empty
			// string.
			if (_xnode.Attributes.GetNamedItem(attrName) == null)
				return null;
			else
				return _xnode.Attributes[attrName].Value;
		}

		/// <summary>
		/// Reads an attribute value of the xmlNode.
		/// </summary>
		/// <param name="attrName">Name of a property in the output document.</param>
		/// <param name="defaultValue">What to return if no value is set.</param>
		/// <returns></returns>
		protected string GetAttrValue(string attrName, string defaultValue)
		{
			if (_xnode.Attributes.GetNamedItem(attrName) == null)
				return defaultValue;
			else
				return _xnode.Attributes[attrName].Value;
		}

		/// <summary>
		/// Writes an attribute value to the xmlNode.
		/// </summary>
		/// <param name="attrName">Name of a property in the output document.</param>
		/// <param name="attrValue">The attribute's value.</param>
		protected void SetAttrValue(string attrName, object attrValue)
		{
			// A missing attribute is created and attached first. A null value then removes it, so
			// null always leaves the node without that attribute. Other values are stored with
			// ToString, for example an enum name or True/False.
			XmlAttribute attr = _xnode.Attributes.GetNamedItem(attrName) as XmlAttribute;

			if (attr == null)
			{
				attr = _xnode.OwnerDocument.CreateAttribute(attrName);
				_xnode.Attributes.SetNamedItem(attr);
			}

			if (attrValue != null)
				attr.Value = attrValue.ToString();
			else
				_xnode.Attributes.Remove(attr);
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Maps a ESchemaNodeType value to a name of a xmlNode. 
		/// Throws an ArgumentException if unknown or an unsupported value is given.
		/// </summary>
		/// <param name="nodeType">Type of the node.</param>
		/// <returns>XML element node name.</returns>
		private static string GetXNodeNameByType(ESchemaNodeType nodeType)
		{
			if (nodeType == ESchemaNodeType.Element)
				return NODENAME_ELEM;

			if (nodeType == ESchemaNodeType.Attribute)
				return NODENAME_ATTR;

			// Document and any other value have no XML element name, so creating such a node in a
			// tree fails here.
			throw new ArgumentException(String.Format("Unknown or unsupported {0} ({1})!", "ESchemaNodeType", nodeType));
		}

		#endregion

		#region Private methods

		private void FindNodes(string elementName, ref List<SchemaNode> nodes, SchemaNode node)
		{
			// This node is added when its mapped Element's Name equals the given name; a node with
			// no mapping or no Element is skipped.
			if (node != null && node._srcMapping != null)
				if (node._srcMapping.Element?.Name == elementName)
					nodes.Add(node);

			if (node is SchemaElement)
				foreach (var n in ((SchemaElement)node).Nodes)
					FindNodes(elementName, ref nodes, n);
		}

		private void FindMappings(string controlName, ref List<SchemaMappingInfo> mappings)
		{
			if (Source != null && Source.Element != null && Source.Element.Name == controlName)
				mappings.Add(new SchemaMappingInfo(this, Source));

			// Attributes have no children, so the recursion stops there.
			if (NodeType != ESchemaNodeType.Attribute)
				foreach (var n in ((SchemaElement)this).Nodes)
					n.FindMappings(controlName, ref mappings);
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			// The XML node is detached from its parent and the references are dropped. A Document
			// node is left untouched, and a second call does nothing because _xnode is then null.
			if (_nodeType != ESchemaNodeType.Document && _xnode != null)
			{
				if (_xnode.ParentNode != null)
					_xnode.ParentNode.RemoveChild(_xnode);

				_xnode = null;
				_srcMapping = null;
				_parentElement = null;
			}
		}

		#endregion

		#region INotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion

		#region ISelectableTreeNode

		public ISelectableTreeBranch ParentNode
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return ParentElement; }
		}

		public virtual ISelectableTreeNode Clone()
		{
			return null;
		}

		#endregion

		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		private void SourceMapping_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only Row changes are forwarded, re-raised as IsRepeating. They do not rewrite the
			// isRepeating XML attribute.
			if (e.PropertyName == "Row")
				OnPropertyChanged("IsRepeating");
		}
	}
}
