/*
 * Holds the schema node being dropped and the control type to create for it; the node is set only
 * in the constructor, while ControlType starts at the given default and can be changed.
 */
using Calrerix.Studio.Core.XmlSchema;
using System;

namespace Calrerix.XAML.Designer.Windows
{
    public class DropSchemaNodeOptions
    {
        public SchemaNode Node { get; private set; }
        public Type ControlType { get; set; }

        /// <summary>
        /// With a null Node, both IsElement and IsAttribute return false.
        /// </summary>
        public bool IsElement
        {
            get { return Node != null && Node.NodeType == ESchemaNodeType.Element; }
        }
        public bool IsAttribute
        {
            get { return Node != null && Node.NodeType == ESchemaNodeType.Attribute; }
        }

        public DropSchemaNodeOptions(SchemaNode node, Type defaultControlType)
        {
            Node = node;
            ControlType = defaultControlType;
        }
    }
}
