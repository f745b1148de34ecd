/*
 * Carries a dropped schema node and the control type to create for it, which starts at the given
 * default. Both kind checks are false when the node is null.
 */
using System;

namespace Calrerix.Studio.Core.Designers
{
	using Calrerix.Studio.Core.XmlSchema;

	public class DropSchemaNodeOptions
	{
		public SchemaNode Node  { get; private set; }
		public Type ControlType { get; set; }

		public bool IsElement   { get { return Node != null && Node.NodeType == ESchemaNodeType.Element;   } }
		public bool IsAttribute { get { return Node != null && Node.NodeType == ESchemaNodeType.Attribute; } }

		public DropSchemaNodeOptions(SchemaNode node, Type defaultControlType)
		{
			Node = node; ControlType = defaultControlType;
		}
	}
}
