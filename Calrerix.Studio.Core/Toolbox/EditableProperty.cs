/*
 * One property that the property grid may show for a control, read from a Property element of an
 * EditableProperties list (definition-wide, per group or per control). The element names the
 * property, may mark it as localizable and may limit it to some code frameworks. The extension
 * methods find or drop properties of a list by name.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Calrerix.Controls.Design;

namespace Calrerix.Studio.Core.Toolbox
{
    /// <summary>
    /// Represents a property that can be edited on a toolbox control.
    /// </summary>
    public class EditableProperty
    {
        /// <summary>
        /// Frameworks the property is allowed for; null when the definition sets no limit.
        /// </summary>
        private List<ECodeFramework> _allowedFrameworks;

        private EditableProperty()
        {
        }

        /// <summary>
        /// Gets the name of the property.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets whether the property value is to be localized.
        /// </summary>
        public bool IsLocalizable { get; private set; }

        /// <summary>
        /// Tells whether the property may be edited for a code framework. A property without an
        /// AllowedFrameworks attribute is allowed for every framework.
        /// </summary>
        /// <param name="framework">The framework of the edited document.</param>
        public bool IsFrameworkAllowed(ECodeFramework framework)
        {
            return _allowedFrameworks == null || _allowedFrameworks.Contains(framework);
        }

        /// <summary>
        /// Loads a property from its definition element.
        /// </summary>
        /// <param name="xProperty">The Property element.</param>
        /// <returns>The property, or null when the element gives no name (such an entry is skipped).</returns>
        public static EditableProperty Load(XmlNode xProperty)
        {
            string name = XPath.GetAttr(xProperty, XPath.Name, null);
            if (String.IsNullOrWhiteSpace(name))
                return null;

            EditableProperty prop = new EditableProperty();
            prop.Name = name.Trim();
            prop.IsLocalizable = bool.Parse(XPath.GetAttr(xProperty, XPath.IsLocalizable, bool.FalseString));

            // The frameworks are written by enum name, separated by commas, semicolons or spaces
            // (e.g. "Wpf4x, Silverlight4"); an unknown name is a format error.
            string frameworks = XPath.GetAttr(xProperty, XPath.AllowedFrameworks, null);
            if (frameworks != null)
            {
                prop._allowedFrameworks = new List<ECodeFramework>();
                foreach (string fw in frameworks.Split(new char[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    ECodeFramework value;
                    if (!Enum.TryParse(fw, true, out value))
                        throw new Exceptions.ToolboxDefFormatException(
                            string.Format("{0}@{1}", xProperty.Name, XPath.AllowedFrameworks));
                    prop._allowedFrameworks.Add(value);
                }
            }

            return prop;
        }

        /// <summary>
        /// Loads the properties of the EditableProperties list of a definition element; entries
        /// without a name are skipped.
        /// </summary>
        /// <param name="xParent">The Group or Control element.</param>
        /// <param name="xNM">Namespace manager binding the definition prefix.</param>
        internal static EditableProperty[] LoadAll(XmlNode xParent, XmlNamespaceManager xNM)
        {
            XmlNodeList l = xParent.SelectNodes(XPath.EditableProps, xNM);
            List<EditableProperty> props = new List<EditableProperty>(l.Count);
            foreach (XmlNode x in l)
            {
                EditableProperty p = Load(x);
                if (p != null)
                    props.Add(p);
            }

            return props.ToArray();
        }
    }

    /// <summary>
    /// Name lookups on lists of editable properties.
    /// </summary>
    public static class EditablePropertyExtensions
    {
        /// <summary>
        /// Tells whether the list holds a property of the given name.
        /// </summary>
        public static bool ContainsName(this List<EditableProperty> properties, string name)
        {
            return properties.Exists(p => p.Name == name);
        }

        /// <summary>
        /// Removes every property of the given name from the list.
        /// </summary>
        public static void RemoveName(this List<EditableProperty> properties, string name)
        {
            properties.RemoveAll(p => p.Name == name);
        }
    }
}
