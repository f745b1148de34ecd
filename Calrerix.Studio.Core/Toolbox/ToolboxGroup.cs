/*
 * A group of toolbox controls, read from a Group or RegisterOnlyGroup element: its Name attribute,
 * an optional Description element, the properties editable on every control of the group and one
 * ToolboxItem per Control element, in document order.
 */
using System.Collections.Generic;
using System.Xml;

namespace Calrerix.Studio.Core.Toolbox
{
    /// <summary>
    /// Represents a named group of toolbox controls.
    /// </summary>
    public class ToolboxGroup
    {
        /// <summary>
        /// Gets the name of the group.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the description of the group (null when none).
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Gets the controls of the group.
        /// </summary>
        public ToolboxItem[] Items { get; private set; }

        /// <summary>
        /// Gets the properties editable on every control of the group.
        /// </summary>
        public EditableProperty[] EditableProperties { get; private set; }

        /// <summary>
        /// Loads the group from its definition element.
        /// </summary>
        /// <param name="xGroup">The Group element</param>
        /// <param name="xNM">Namespace manager binding the definition prefix</param>
        public void LoadTemplate(XmlNode xGroup, XmlNamespaceManager xNM)
        {
            Name = XPath.GetAttr(xGroup, XPath.Name);

            XmlNode xDesc = XPath.GetNodeOrDefault(xGroup, XPath.Desc, xNM);
            Description = (xDesc != null) ? xDesc.InnerText.Trim() : null;

            EditableProperties = EditableProperty.LoadAll(xGroup, xNM);

            XmlNodeList l = xGroup.SelectNodes(XPath.Control, xNM);
            List<ToolboxItem> items = new List<ToolboxItem>(l.Count);
            foreach (XmlNode x in l)
                items.Add(new ToolboxItem(x, xNM));
            Items = items.ToArray();
        }
    }
}
