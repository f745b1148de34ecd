/*
 * A default property value of a toolbox control, read from a DefaultProperties/Property element.
 * The value is either the Value attribute, converted to the property type by its TypeConverter,
 * or a XAML object written inside a Property.Value child element. ProcessValue gives
 * DependencyProperty.UnsetValue when the element holds no value the property can take.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Xml;

namespace Calrerix.Studio.Core.Toolbox
{
    /// <summary>
    /// Represents a default value of a control property.
    /// </summary>
    public class ToolboxProperty
    {
        /// <summary>
        /// XAML text of the object given by the Property.Value element; null when none.
        /// </summary>
        private string _xamlValue;

        /// <summary>
        /// Creates a new instance of the class
        /// </summary>
        /// <param name="xProperty">The Property element</param>
        /// <param name="xNM">Namespace manager binding the definition prefix</param>
        internal ToolboxProperty(XmlNode xProperty, XmlNamespaceManager xNM)
        {
            Name = XPath.GetAttr(xProperty, XPath.Name);
            ValueText = XPath.GetAttr(xProperty, XPath.Value, null);

            XmlNode xValue = XPath.GetNodeOrDefault(xProperty, XPath.PropValue, xNM);
            if (xValue != null)
            {
                foreach (XmlNode xChild in xValue.ChildNodes)
                {
                    // the first element is the object; its own namespace declarations are written
                    // out with it
                    if (xChild.NodeType == XmlNodeType.Element)
                    {
                        _xamlValue = xChild.OuterXml;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the name of the property.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the text of the Value attribute (null when the value is given as XAML or not at all).
        /// </summary>
        public string ValueText { get; private set; }

        /// <summary>
        /// Gets the value to be set to the property.
        /// </summary>
        /// <param name="propInfo">The property the value is for.</param>
        /// <returns>The value, or DependencyProperty.UnsetValue when there's nothing to set.</returns>
        public object ProcessValue(PropertyInfo propInfo)
        {
            if (_xamlValue != null)
                return ParseXaml(_xamlValue);

            if (ValueText == null)
                return DependencyProperty.UnsetValue;

            Type type = propInfo.PropertyType;
            if (type == typeof(string) || type == typeof(object))
                return ValueText;

            TypeConverter converter = TypeDescriptor.GetConverter(type);
            if (!converter.CanConvertFrom(typeof(string)))
                return DependencyProperty.UnsetValue;

            return converter.ConvertFromString(null, CultureInfo.InvariantCulture, ValueText);
        }

        /// <summary>
        /// Creates the object a XAML text describes.
        /// </summary>
        private static object ParseXaml(string xaml)
        {
            return System.Windows.Markup.XamlReader.Parse(xaml);
        }
    }
}
