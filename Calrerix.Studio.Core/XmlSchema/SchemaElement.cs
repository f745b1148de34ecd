/*
 * A schema node that can hold children: the attributes and elements of an XML element, or, for
 * the XmlSchemaMap deriving from it, the root element of the document. The children live in a
 * SchemaNodeCollection, which mirrors them into this node's XML node. The element may be nillable,
 * which is kept in a "nil" attribute of its XML node. As a tree branch it lets ExtendedTreeView
 * move, copy and drop children; Clone copies a whole subtree into a detached element of the same
 * schema map, ready to be inserted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using Calrerix.Studio.Core.Designers;

namespace Calrerix.Studio.Core.XmlSchema
{
	/// <summary>
	/// An element of a xml-schema map: a node with child attributes and elements.
	/// </summary>
	public class SchemaElement : SchemaNode, ISelectableTreeBranch
	{
		#region Constants

		/// <summary>
		/// Local name of the xsi attribute marking a nil element in an XML sample; the same name
		/// marks a nillable element in the mapping document.
		/// </summary>
		public const string NIL_ATTR = "nil";

		#endregion

		#region Fields

		/// <summary>
		/// Child nodes; created on first use, since the base constructor may already add this
		/// element to its parent's collection.
		/// </summary>
		private SchemaNodeCollection _nodes;

		/// <summary>
		/// Whether the element may be nil.
		/// </summary>
		private bool _isNillable;

		#endregion

		#region Constructors

		/// <summary>
		/// Create a node of any type (the schema map uses it for its Document node).
		/// </summary>
		internal SchemaElement(string nodeName, string nodeNamespace, ESchemaNodeType nodeType, SchemaElement parentElement, XmlDocument xdocSchema)
			: base(nodeName, nodeNamespace, nodeType, parentElement, xdocSchema)
		{
		}

		/// <summary>
		/// Create an element and insert its XmlNode under the parent (or into the given document
		/// when there's no parent).
		/// </summary>
		internal SchemaElement(string nodeName, string nodeNamespace, SchemaElement parentElement, XmlDocument xdocSchema)
			: base(nodeName, nodeNamespace, ESchemaNodeType.Element, parentElement, xdocSchema)
		{
		}

		/// <summary>
		/// Create an element from an existing node of a mapping-schema-document.
		/// </summary>
		/// <param name="xnode">The xml node of the element.</param>
		/// <param name="controls">A collection of controls for constructing control-element mappings.</param>
		internal SchemaElement(XmlNode xnode, ControlInfoCollection controls)
			: base(xnode, controls)
		{
			bool isNil;
			if (bool.TryParse(GetAttrValue(NIL_ATTR), out isNil))
				_isNillable = isNil;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the child nodes, attributes first.
		/// </summary>
		public SchemaNodeCollection Nodes
		{
			get
			{
				if (_nodes == null)
					_nodes = new SchemaNodeCollection(this);
				return _nodes;
			}
		}

		/// <summary>
		/// Gets or sets whether the element may be nil.
		/// </summary>
		public bool IsNillable
		{
			get { return _isNillable; }
			set
			{
				if (_isNillable != value)
				{
					_isNillable = value;
					// only a nillable element carries the attribute
					SetAttrValue(NIL_ATTR, value ? (object)true : null);
					_ownerSchema?.OnSchemaMapChanged(null, null, this);
					OnPropertyChanged("IsNillable");
				}
			}
		}

		/// <summary>
		/// Gets the first child node (null if none).
		/// </summary>
		public SchemaNode FirstChildNode
		{
			get { return Nodes.Count > 0 ? Nodes[0] : null; }
		}

		/// <summary>
		/// Gets the first child element (null if none).
		/// </summary>
		public SchemaElement FirstChildElement
		{
			get { return Nodes.Elements.FirstOrDefault(); }
		}

		/// <summary>
		/// Gets the last child element (null if none).
		/// </summary>
		public SchemaElement LastChildElement
		{
			get { return Nodes.Elements.LastOrDefault(); }
		}

		/// <summary>
		/// Gets the last child attribute (null if none).
		/// </summary>
		public SchemaAttribute LastAttribute
		{
			get { return Nodes.LastOrDefault(n => n.NodeType == ESchemaNodeType.Attribute) as SchemaAttribute; }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Returns the child attribute with a given name and namespace or null if not found.
		/// </summary>
		public SchemaAttribute GetAttribute(string name, string namespaceName)
		{
			return Nodes.GetAttribute(name, namespaceName);
		}

		/// <summary>
		/// Gets whether a child attribute with the given name and namespace exists.
		/// </summary>
		public bool HasAttribute(string name, string namespaceName)
		{
			return Nodes.HasAttribute(name, namespaceName);
		}

		/// <summary>
		/// Checks that the source of this element and of every node below it is bound to a control
		/// and one of its properties. Throws SchemaMappingException for the first node whose
		/// source is not.
		/// </summary>
		public void VerifySource()
		{
			VerifyNodeSource(this);

			foreach (var node in Nodes)
			{
				if (node is SchemaElement)
					((SchemaElement)node).VerifySource();
				else
					VerifyNodeSource(node);
			}
		}

		private static void VerifyNodeSource(SchemaNode node)
		{
			var mapping = node.Source;
			if (mapping != null && (mapping.Element == null || mapping.Property == null))
				throw new SchemaMappingException(mapping.Source, GetSchemaNodeXPath(node.XNode), null);
		}

		#endregion

		#region ISelectableTreeBranch

		public IEnumerable<ISelectableTreeNode> GetChildNodes()
		{
			return Nodes;
		}

		public void AddChildren(IEnumerable<ISelectableTreeNode> nodes)
		{
			foreach (SchemaNode node in nodes)
				Nodes.Add(node);
		}

		public void InsertChildren(int index, IEnumerable<ISelectableTreeNode> items)
		{
			foreach (SchemaNode node in items)
				Nodes.Insert(index++, node);
		}

		public void InsertChildrenAbove(ISelectableTreeNode node, IEnumerable<ISelectableTreeNode> chidlNodes)
		{
			InsertChildren(Nodes.IndexOf((SchemaNode)node), chidlNodes);
		}

		public void InsertChildrenUnder(ISelectableTreeNode node, IEnumerable<ISelectableTreeNode> childNodes)
		{
			InsertChildren(Nodes.IndexOf((SchemaNode)node) + 1, childNodes);
		}

		public void RemoveChild(ISelectableTreeNode item)
		{
			Nodes.Remove((SchemaNode)item);
		}

		/// <summary>
		/// Copies this element with its whole subtree (names, namespaces, default values, sources)
		/// into a new element of the same schema map that has no parent yet.
		/// </summary>
		public override ISelectableTreeNode Clone()
		{
			var clone = new SchemaElement(NodeName, Namespace, null, OwnerXDocument) { OwnerSchema = OwnerSchema };
			clone.DefaultValue = DefaultValue;
			if (Source != null)
				clone.Source = Source.Clone();
			clone.IsNillable = IsNillable;

			// the children are copied as the schema map copies its nodes
			foreach (var child in Nodes)
				OwnerSchema.CloneAddElement(child, clone);
			return clone;
		}

		#endregion
	}
}
