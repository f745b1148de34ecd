/*
 * Reads and writes the project description XML through System.Xml nodes. Any missing required node
 * or attribute, or an unparseable typed value, becomes a ProjectFormatException whose message
 * names the XPath or the element@attribute pair. Read helpers come in strict forms that throw and
 * lenient forms that fall back to a default. Write helpers create attributes and elements through
 * the parent's OwnerDocument so new nodes belong to the same document. The string constants supply
 * the names used on both paths, so reads and writes agree on spelling.
 */
using Calrerix.Studio.Core.Exceptions;
using System;
using System.Xml;

namespace Calrerix.Studio.Core.Project
{
    internal static class XUtil
    {
        /// <summary>
        /// Element and attribute names of the project format; Desc and Guid map to spellings that
        /// differ from the constant names.
        /// </summary>
        public const string Project = "Project";
        public const string Version = "Version";
        public const string Folder = "Folder";
        public const string File = "File";
        public const string LinkedFile = "LinkedFile";
        public const string CustomFile = "CustomFile";
        public const string Name = "Name";
        public const string DisplayName = "DisplayName";
        public const string Desc = "Description";
        public const string Guid = "GUID";
        public const string DocGuid = "DocGUID";
        public const string LinkName = "LinkName";
        public const string VersionLabel = "VersionLabel";
        public const string Type = "Type";

        /// <summary>
        /// Evaluates the XPath relative to xParent, with xNM resolving prefixes; only the first
        /// match is returned, and no match throws with the XPath as message.
        /// </summary>
        public static XmlNode GetNode(XmlNode xParent, string nodeXPath, XmlNamespaceManager xNM)
        {
            XmlNode xChild = xParent.SelectSingleNode(nodeXPath, xNM);
            if (xChild != null) return xChild;

            throw new ProjectFormatException(nodeXPath);
        }

        /// <summary>
        /// Strict read: an attribute present with an empty value returns the empty string; only
        /// absence throws, reporting e.g. Folder@Name.
        /// </summary>
        public static string GetAttr(XmlNode xNode, string attrName)
        {
            XmlAttribute xAttr = xNode.Attributes[attrName];
            if (xAttr != null) return xAttr.Value;

            throw new ProjectFormatException(string.Format("{0}@{1}", xNode.Name, attrName));
        }

        /// <summary>
        /// Lenient read: absence yields defaultValue, which may itself be null.
        /// </summary>
        public static string GetAttr(XmlNode xNode, string attrName, string defaultValue)
        {
            XmlAttribute xAttr = xNode.Attributes[attrName];
            if (xAttr != null) return xAttr.Value;

            return defaultValue;
        }

        /// <summary>
        /// A missing or empty attribute gives null rather than an error, but text that int.TryParse
        /// rejects, such as 1.5 or a value beyond Int32 range, throws.
        /// </summary>
        public static int? GetAttrAsInt(this XmlNode xNode, string attrName)
        {
            XmlAttribute xAttr = xNode.Attributes[attrName];
            if (xAttr != null && !string.IsNullOrEmpty(xAttr.Value))
            {
                int i;
                if (int.TryParse(xAttr.Value, out i)) return i;
                throw new ProjectFormatException(string.Format("{0}@{1}",
                    xNode.Name, attrName));
            }

            return null;
        }

        /// <summary>
        /// Accepts bool text such as True or false, case-insensitively, or an integer where any
        /// nonzero value, e.g. -1, means true; missing or empty gives false, and anything else
        /// throws.
        /// </summary>
        public static bool GetAttrBool(this XmlNode xNode, string attrName)
        {
            XmlAttribute a = xNode.Attributes[attrName];
            if (a != null && !string.IsNullOrEmpty(a.Value))
            {
                bool b;
                if (bool.TryParse(a.Value, out b)) return b;

                int i;
                if (int.TryParse(a.Value, out i)) return (i != 0);

                throw new ProjectFormatException(string.Format("{0}@{1}", xNode.Name, attrName));
            }

            return false; // Default value
        }

        /// <summary>
        /// Same parsing as GetAttrBool, but an unparseable value such as yes falls back to
        /// defaultValue instead of throwing.
        /// </summary>
        public static bool GetAttrBoolOrDefault(this XmlNode xNode, string attrName, bool defaultValue)
        {
            XmlAttribute a = xNode.Attributes[attrName];
            if (a != null && !string.IsNullOrEmpty(a.Value))
            {
                bool b;
                if (bool.TryParse(a.Value, out b)) return b;

                int i;
                if (int.TryParse(a.Value, out i)) return (i != 0);
            }

            return defaultValue;
        }

        public static XmlAttribute SetAttr(XmlNode xParent, string attrName,
            string attrVal)
        {
            if (xParent == null) throw new ArgumentNullException("xParent");
            if (string.IsNullOrEmpty(attrName)) throw new ArgumentNullException("attrName");

            // XmlAttributeCollection.Append replaces an existing attribute of the same name, so
            // calling this twice updates the value rather than duplicating the attribute.
            XmlAttribute xNew = xParent.OwnerDocument.CreateAttribute(attrName);
            xNew.Value = attrVal;
            return xParent.Attributes.Append(xNew);
        }

        public static XmlNode AddNode(XmlNode xParent, string nodeName, string xmlNamespace)
        {
            if (xParent == null) throw new ArgumentNullException("xParent");
            if (string.IsNullOrEmpty(nodeName)) throw new ArgumentNullException("nodeName");

            // The element gets the given namespace URI and is added after any existing children,
            // so call order sets document order.
            XmlNode xNew = xParent.OwnerDocument.CreateElement(nodeName, xmlNamespace);
            return xParent.AppendChild(xNew);
        }
    }
}
