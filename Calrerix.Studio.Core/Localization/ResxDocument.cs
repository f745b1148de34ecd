/*
 * Reads and writes a .NET resource file (.resx) holding the translations of one culture. Only
 * string entries (data elements without a type or mimetype) are values; other entries and the
 * headers are kept as they are. SetValues replaces all string entries, in list order:
 *   <data name="txtName.Text" xml:space="preserve"><value>Name</value></data>
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace Calrerix.Studio.Core.Localization
{
    /// <summary>
    /// A resx document with string values.
    /// </summary>
    public class ResxDocument
    {
        private const string ROOT_ELEM = "root";
        private const string HEADER_ELEM = "resheader";
        private const string DATA_ELEM = "data";
        private const string VALUE_ELEM = "value";
        private const string NAME_ATTR = "name";
        private const string TYPE_ATTR = "type";
        private const string MIMETYPE_ATTR = "mimetype";
        private const string XML_NS = "http://www.w3.org/XML/1998/namespace";

        /// <summary>
        /// Headers of a new document: name, value.
        /// </summary>
        private static readonly string[,] Headers =
        {
            { "resmimetype", "text/microsoft-resx" },
            { "version", "2.0" },
            { "reader", "System.Resources.ResXResourceReader, System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" },
            { "writer", "System.Resources.ResXResourceWriter, System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" }
        };

        private XmlDocument _doc;

        /// <summary>
        /// Creates an empty document.
        /// </summary>
        public ResxDocument()
        {
            _doc = new XmlDocument();
            XmlElement root = _doc.AddElement(ROOT_ELEM);
            for (int i = 0; i < Headers.GetLength(0); i++)
            {
                XmlElement header = root.AddElementAndAttr(HEADER_ELEM, NAME_ATTR, Headers[i, 0]);
                header.AddElementValue(VALUE_ELEM, Headers[i, 1]);
            }
        }

        /// <summary>
        /// Loads the document from a file.
        /// </summary>
        public void Load(string filePath)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(filePath);

            if (doc.DocumentElement.Name != ROOT_ELEM)
                throw new FormatException(string.Format("\"{0}\" is not a resource (.resx) file!", filePath));

            _doc = doc;
        }

        /// <summary>
        /// Saves the document into a file (UTF-8, indented).
        /// </summary>
        public void Save(string filePath)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = new UTF8Encoding(true);
            settings.Indent = true;

            using (XmlWriter writer = XmlWriter.Create(filePath, settings))
            {
                _doc.Save(writer);
            }
        }

        /// <summary>
        /// Gets the XML text of the document.
        /// </summary>
        public string GetXml()
        {
            return _doc.OuterXml;
        }

        /// <summary>
        /// Gets all string values.
        /// </summary>
        public IEnumerable<LocalizedProperty> GetValues()
        {
            return GetValues(null);
        }

        /// <summary>
        /// Gets the string values whose names start with a prefix (e.g. "txtName." for the
        /// properties of one control).
        /// </summary>
        /// <param name="namePrefix">The prefix (null or empty: all values).</param>
        public IEnumerable<LocalizedProperty> GetValues(string namePrefix)
        {
            var values = new List<LocalizedProperty>();
            foreach (XmlElement data in GetStringData())
            {
                string name = data.GetAttribute(NAME_ATTR);
                if (!String.IsNullOrEmpty(namePrefix) && !name.StartsWith(namePrefix, StringComparison.Ordinal))
                    continue;

                XmlNode value = data.SelectSingleNode(VALUE_ELEM);
                values.Add(new LocalizedProperty(name, null, (value != null) ? value.InnerText : String.Empty));
            }

            return values;
        }

        /// <summary>
        /// Replaces all string values by the given ones.
        /// </summary>
        public void SetValues(List<LocalizedProperty> values)
        {
            XmlElement root = _doc.DocumentElement;
            foreach (XmlElement data in GetStringData())
                root.RemoveChild(data);

            foreach (LocalizedProperty prop in values)
            {
                XmlElement data = root.AddElementAndAttr(DATA_ELEM, NAME_ATTR, prop.Name);
                XmlAttribute space = _doc.CreateAttribute("xml", "space", XML_NS);
                space.Value = "preserve";
                data.Attributes.Append(space);
                data.AddElementValue(VALUE_ELEM, prop.Value ?? String.Empty);
            }
        }

        /// <summary>
        /// Gets the data elements holding strings.
        /// </summary>
        private List<XmlElement> GetStringData()
        {
            var list = new List<XmlElement>();
            foreach (XmlNode node in _doc.DocumentElement.ChildNodes)
            {
                XmlElement data = node as XmlElement;
                if (data != null && data.Name == DATA_ELEM && !data.HasAttribute(TYPE_ATTR) && !data.HasAttribute(MIMETYPE_ATTR))
                    list.Add(data);
            }

            return list;
        }
    }
}
