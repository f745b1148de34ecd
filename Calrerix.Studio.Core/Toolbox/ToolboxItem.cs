/*
 * One control of a toolbox group, read from a Control element: its Name attribute, the
 * assembly-qualified control type (Type element), an optional configured-object type, caption
 * property and icon, the default property values, the control's own editable properties and the
 * data sources that tell how a schema node maps onto the control's value. Types are resolved
 * through TypeHelper, so plugin assemblies must be loaded before the definition is read.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Media;
using System.Xml;

using Calrerix.Studio.Core.XmlSchema;

namespace Calrerix.Studio.Core.Toolbox
{
    /// <summary>
    /// Represents a control offered by the toolbox.
    /// </summary>
    public class ToolboxItem
    {
        /// <summary>
        /// Pack URI (or path) of the icon; the image itself is loaded when first asked for.
        /// </summary>
        private string _iconUri;

        /// <summary>
        /// Creates a new instance of the class
        /// </summary>
        /// <param name="xControl">The Control element</param>
        /// <param name="xNM">Namespace manager binding the definition prefix</param>
        internal ToolboxItem(XmlNode xControl, XmlNamespaceManager xNM)
        {
            Name = XPath.GetAttr(xControl, XPath.Name);
            IsLocalizable = bool.Parse(XPath.GetAttr(xControl, XPath.IsLocalizable, bool.FalseString));

            ControlType = LoadType(XPath.GetNode(xControl, XPath.Type, xNM));

            XmlNode xNode = XPath.GetNodeOrDefault(xControl, XPath.ConfObject, xNM);
            if (xNode != null)
                ConfiguredObjectType = LoadType(xNode);

            xNode = XPath.GetNodeOrDefault(xControl, XPath.CaptionProp, xNM);
            if (xNode != null)
                ControlTypeCaptionProperty = xNode.InnerText.Trim();

            xNode = XPath.GetNodeOrDefault(xControl, XPath.Icon, xNM);
            if (xNode != null)
                _iconUri = xNode.InnerText.Trim();

            // default values
            XmlNodeList l = xControl.SelectNodes(XPath.PropertiesProps, xNM);
            List<ToolboxProperty> defaults = new List<ToolboxProperty>(l.Count);
            foreach (XmlNode x in l)
                defaults.Add(new ToolboxProperty(x, xNM));
            DefaultProperties = defaults.ToArray();

            // own editable properties
            EditableProperties = EditableProperty.LoadAll(xControl, xNM);

            // value mappings; a control without data sources has none (null)
            l = xControl.SelectNodes(XPath.DataSource, xNM);
            if (l.Count > 0)
            {
                ValueMappings = new SourceMappingBase[l.Count];
                for (int i = 0; i < l.Count; i++)
                    ValueMappings[i] = LoadMapping(l[i]);
            }
        }

        /// <summary>
        /// Gets the name shown in the toolbox.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the type of the control.
        /// </summary>
        public Type ControlType { get; private set; }

        /// <summary>
        /// Gets the type of the runtime object this control configures (null when none).
        /// </summary>
        public Type ConfiguredObjectType { get; private set; }

        /// <summary>
        /// Gets the name of the property that holds the control's caption (null when none).
        /// </summary>
        public string ControlTypeCaptionProperty { get; private set; }

        /// <summary>
        /// Gets the default property values of a new control.
        /// </summary>
        public ToolboxProperty[] DefaultProperties { get; private set; }

        /// <summary>
        /// Gets the properties editable on this control in addition to those of its group.
        /// </summary>
        public EditableProperty[] EditableProperties { get; private set; }

        /// <summary>
        /// Gets whether the control has localizable content.
        /// </summary>
        public bool IsLocalizable { get; private set; }

        /// <summary>
        /// Gets how schema nodes map onto the control value (null when the control has no data sources).
        /// </summary>
        public SourceMappingBase[] ValueMappings { get; private set; }

        /// <summary>
        /// Gets the toolbox icon (null when the definition gives none).
        /// </summary>
        public ImageSource Icon
        {
            get { return String.IsNullOrEmpty(_iconUri) ? null : ImageCache.Load(_iconUri, _iconUri); }
        }

        /// <summary>
        /// Resolves the type named by the text of an element.
        /// </summary>
        private static Type LoadType(XmlNode xType)
        {
            string typeName = xType.InnerText.Trim();
            Type type = TypeHelper.GetType(typeName, null);
            if (type == null)
                throw new Exceptions.ToolboxDefFormatException(typeName);

            return type;
        }

        /// <summary>
        /// Reads a DataSource element: the value type by enum name, the control property that
        /// holds the value and an optional custom XPath.
        /// </summary>
        private SourceMappingBase LoadMapping(XmlNode xSource)
        {
            ESchemaValueType valueType = (ESchemaValueType)Enum.Parse(typeof(ESchemaValueType),
                XPath.GetAttr(xSource, XPath.ValueType));

            string propName = XPath.GetAttr(xSource, XPath.ValueProp);
            PropertyInfo valueProp = ControlType.GetProperty(propName);
            if (valueProp == null)
                throw new Exceptions.ToolboxDefFormatException(
                    string.Format("{0}@{1}={2}", xSource.Name, XPath.ValueProp, propName));

            return new SourceMappingBase(valueType, valueProp, XPath.GetAttr(xSource, XPath.ValueXPath, null));
        }
    }
}
