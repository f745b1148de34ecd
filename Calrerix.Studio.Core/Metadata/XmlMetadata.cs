/*
 * Name/value metadata of a form (edited in the designer, stored in the form resources and
 * exchanged through the clipboard) kept as strings and written as XML:
 *   <Metadata><Item Name="author" Value="..."/>...</Metadata>
 * LoadXml replaces the whole content; a later item overrides an earlier one of the same name.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Calrerix.Studio.Core.Metadata
{
    /// <summary>
    /// Name/value store serialized to XML.
    /// </summary>
    public class XmlMetadata
    {
        private const string ROOT_ELEM = "Metadata";
        private const string ITEM_ELEM = "Item";
        private const string NAME_ATTR = "Name";
        private const string VALUE_ATTR = "Value";

        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        /// <summary>
        /// Gets the number of values.
        /// </summary>
        public int Count
        {
            get { return _values.Count; }
        }

        /// <summary>
        /// Replaces the content by the values of a metadata XML text.
        /// </summary>
        /// <param name="xml">Text written by GetXml.</param>
        public void LoadXml(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xml);

            if (doc.DocumentElement.Name != ROOT_ELEM)
                throw new FormatException(string.Format("Metadata XML must have the root element <{0}>!", ROOT_ELEM));

            var values = new Dictionary<string, string>();
            foreach (XmlElement item in doc.DocumentElement.SelectNodes(ITEM_ELEM))
            {
                string name = item.GetAttribute(NAME_ATTR);
                if (name.Length == 0)
                    throw new FormatException("Metadata item without a name!");
                values[name] = item.GetAttribute(VALUE_ATTR);
            }

            _values.Clear();
            foreach (var pair in values)
                _values.Add(pair.Key, pair.Value);
        }

        /// <summary>
        /// Writes the values into a new XML document.
        /// </summary>
        public XmlDocument GetXml()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.AddElement(ROOT_ELEM);
            foreach (var pair in _values)
            {
                XmlElement item = root.AddElementAndAttr(ITEM_ELEM, NAME_ATTR, pair.Key);
                item.SetAttribute(VALUE_ATTR, pair.Value);
            }

            return doc;
        }

        /// <summary>
        /// Gets a value by its name.
        /// </summary>
        /// <returns>The value, or null when there's no value of that name.</returns>
        public string GetValue(string name)
        {
            string value;
            return _values.TryGetValue(name, out value) ? value : null;
        }

        /// <summary>
        /// Sets (adds or replaces) a value.
        /// </summary>
        public void SetValue(string name, string value)
        {
            _values[name] = value;
        }

        /// <summary>
        /// Gets all the name/value pairs.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> GetAll()
        {
            return _values;
        }

        /// <summary>
        /// Removes all the values.
        /// </summary>
        public void ClearAll()
        {
            _values.Clear();
        }
    }
}
