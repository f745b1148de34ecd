/*
 * A schema node standing for an XML attribute. It has no children; its parent element keeps it
 * ahead of the child elements and indexes it by its formatted name ({ns}@name).
 */
using System.Xml;

using Calrerix.Studio.Core.Designers;

namespace Calrerix.Studio.Core.XmlSchema
{
	/// <summary>
	/// An attribute of a xml-schema map.
	/// </summary>
	public class SchemaAttribute : SchemaNode
	{
		#region Constructors

		/// <summary>
		/// Create an attribute and insert its XmlNode under the parent element.
		/// </summary>
		/// <param name="nodeName">Name of the attribute on the mapped model.</param>
		/// <param name="nodeNamespace">Namespace of the attribute on the mapped model.</param>
		/// <param name="parentElement">The element owning the attribute.</param>
		internal SchemaAttribute(string nodeName, string nodeNamespace, SchemaElement parentElement)
			: base(nodeName, nodeNamespace, ESchemaNodeType.Attribute, parentElement, null)
		{
		}

		/// <summary>
		/// Create an attribute whose XmlNode belongs to the document but has no parent yet.
		/// </summary>
		private SchemaAttribute(string nodeName, string nodeNamespace, XmlDocument xdocSchema)
			: base(nodeName, nodeNamespace, ESchemaNodeType.Attribute, null, xdocSchema)
		{
		}

		/// <summary>
		/// Create an attribute from an existing node of a mapping-schema-document.
		/// </summary>
		/// <param name="xnode">The xml node of the attribute.</param>
		/// <param name="controls">A collection of controls for constructing control-element mappings.</param>
		internal SchemaAttribute(XmlNode xnode, ControlInfoCollection controls)
			: base(xnode, controls)
		{
		}

		#endregion

		#region ISelectableTreeNode

		/// <summary>
		/// Copies this attribute (name, namespace, default value, source) into a new attribute of
		/// the same schema map that has no parent yet.
		/// </summary>
		public override ISelectableTreeNode Clone()
		{
			var clone = new SchemaAttribute(NodeName, Namespace, OwnerXDocument) { OwnerSchema = OwnerSchema };
			clone.DefaultValue = DefaultValue;
			if (Source != null)
				clone.Source = Source.Clone();
			return clone;
		}

		#endregion
	}
}
