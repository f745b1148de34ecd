/*
 * Small System.Xml helpers shared by the studio: attribute reads that give null (or a default)
 * for a missing attribute instead of throwing, lookups of the first element in a node list by an
 * attribute or child value, and a few extension methods that edit or build XML trees.
 */
using System;
using System.Globalization;
using System.Xml;

namespace Calrerix.Studio.Core
{
    public static class XmlHelper
    {
        #region Reading

        /// <summary>
        /// Loads an XML document from a file.
        /// </summary>
        /// <param name="path">Path of the XML file.</param>
        public static XmlDocument Load(string path)
        {
            var doc = new XmlDocument();
            doc.Load(path);
            return doc;
        }

        /// <summary>
        /// Gets the value of an attribute, looked up by its qualified name (e.g. "xml:space").
        /// </summary>
        /// <returns>The value, or null when the node has no such attribute.</returns>
        public static string GetAttrValue(this XmlNode node, string attrName)
        {
            // Nodes without attributes (text, comments) have a null collection.
            XmlAttribute attr = node.Attributes?[attrName];
            return attr?.Value;
        }

        /// <summary>
        /// Tells whether a node has an attribute of the given qualified name.
        /// </summary>
        public static bool HasAttribute(XmlNode node, string attrName)
        {
            return node.Attributes?[attrName] != null;
        }

        /// <summary>
        /// Reads an attribute as a decimal written with the invariant culture ("1.5").
        /// </summary>
        /// <returns>The value, or defaultValue when the attribute is missing or empty.</returns>
        public static decimal? GetAttrValueDecimal(XmlNode node, string attrName, decimal? defaultValue)
        {
            string value = GetAttrValue(node, attrName);
            if (string.IsNullOrEmpty(value))
                return defaultValue;

            return decimal.Parse(value, NumberStyles.Number, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets the text of the node an XPath selects, without surrounding whitespace.
        /// </summary>
        /// <returns>The text, or null when the XPath selects nothing.</returns>
        public static string GetXPathValue(XmlNode node, string xpath, XmlNamespaceManager nsManager)
        {
            XmlNode selected = node.SelectSingleNode(xpath, nsManager);
            return selected?.InnerText.Trim();
        }

        #endregion

        #region Searching

        /// <summary>
        /// Finds the first element of a list whose attribute has the given value.
        /// </summary>
        /// <returns>The element, or null when none matches.</returns>
        public static XmlElement FindByAttrValue(XmlNodeList nodes, string attrName, string value, bool ignoreCase)
        {
            foreach (XmlNode node in nodes)
            {
                var element = node as XmlElement;
                if (element != null && string.Compare(GetAttrValue(element, attrName), value, ignoreCase) == 0)
                    return element;
            }

            return null;
        }

        /// <summary>
        /// Finds the first element of a list whose child, selected by an XPath, has the given value.
        /// </summary>
        /// <returns>The element, or null when none matches.</returns>
        public static XmlElement FindByChildValue(XmlNodeList nodes, string childXPath, string value,
            XmlNamespaceManager nsManager, bool ignoreCase)
        {
            foreach (XmlNode node in nodes)
            {
                var element = node as XmlElement;
                if (element != null && string.Compare(GetXPathValue(element, childXPath, nsManager), value, ignoreCase) == 0)
                    return element;
            }

            return null;
        }

        /// <summary>
        /// Gets the first text child of a node.
        /// </summary>
        /// <returns>The text node, or null when the node holds no text of its own.</returns>
        public static XmlNode GetTextNode(this XmlNode node)
        {
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Text)
                    return child;
            }

            return null;
        }

        #endregion

        #region Editing

        /// <summary>
        /// Renames an attribute of an element, keeping its value. Nothing happens when the element
        /// has no such attribute.
        /// </summary>
        public static void RenameAttribute(this XmlElement element, string oldName, string newName)
        {
            XmlAttribute attr = element.Attributes[oldName];
            if (attr == null)
                return;

            element.Attributes.Remove(attr);
            element.SetAttribute(newName, attr.Value);
        }

        /// <summary>
        /// Replaces the value of an attribute wherever it equals oldValue, in the element and in
        /// all its descendant elements.
        /// </summary>
        public static void ReplaceAttributesValue(this XmlElement element, string attrName, string oldValue, string newValue)
        {
            if (element.HasAttribute(attrName) && element.GetAttribute(attrName) == oldValue)
                element.SetAttribute(attrName, newValue);

            foreach (XmlNode child in element.ChildNodes)
            {
                var childElement = child as XmlElement;
                if (childElement != null)
                    childElement.ReplaceAttributesValue(attrName, oldValue, newValue);
            }
        }

        /// <summary>
        /// Creates the document element of an empty document.
        /// </summary>
        /// <returns>The new document element.</returns>
        public static XmlElement AddElement(this XmlDocument doc, string elementName)
        {
            XmlElement element = doc.CreateElement(elementName);
            doc.AppendChild(element);
            return element;
        }

        /// <summary>
        /// Appends a child element, in the parent's namespace, that holds a text value.
        /// </summary>
        /// <returns>The new element.</returns>
        public static XmlElement AddElementValue(this XmlElement parent, string elementName, string value)
        {
            XmlElement element = parent.OwnerDocument.CreateElement(elementName, parent.NamespaceURI);
            element.InnerText = value;
            parent.AppendChild(element);
            return element;
        }

        /// <summary>
        /// Appends a child element, in the parent's namespace, that carries one attribute.
        /// </summary>
        /// <returns>The new element.</returns>
        public static XmlElement AddElementAndAttr(this XmlElement parent, string elementName, string attrName, string attrValue)
        {
            XmlElement element = parent.OwnerDocument.CreateElement(elementName, parent.NamespaceURI);
            element.SetAttribute(attrName, attrValue);
            parent.AppendChild(element);
            return element;
        }

        #endregion
    }
}
