// Stand-in for AvalonEdit: only the members this project calls.
using System.Collections.Generic;
using System.Windows.Media;
using System.Xml;

namespace ICSharpCode.AvalonEdit.Highlighting.Xshd
{
    /// <summary>
    /// Reads a syntax definition in the XSHD 2008 format.
    /// </summary>
    public static class HighlightingLoader
    {
        private const string Namespace = "http://icsharpcode.net/sharpdevelop/syntaxdefinition/2008";

        /// <summary>
        /// Reads the definition's name, its named colors (foreground, if any) and the names of its rule sets
        /// ("" for the main one). Throws <see cref="XmlException"/> if the root is not an XSHD SyntaxDefinition.
        /// </summary>
        public static IHighlightingDefinition Load(XmlReader reader, IHighlightingDefinitionReferenceResolver resolver)
        {
            var document = new XmlDocument();
            document.Load(reader);
            XmlElement root = document.DocumentElement;
            if (root.LocalName != "SyntaxDefinition" || root.NamespaceURI != Namespace)
                throw new XmlException("Not a syntax definition: <" + root.Name + "> in '" + root.NamespaceURI + "'.");

            var definition = new XshdDefinition(root.GetAttribute("name"));
            foreach (XmlElement color in root.GetElementsByTagName("Color", Namespace))
            {
                string foreground = color.GetAttribute("foreground");
                definition.NamedColors[color.GetAttribute("name")] =
                    foreground.Length > 0 ? (Color?)ColorConverter.ConvertFromString(foreground) : null;
            }
            foreach (XmlElement ruleSet in root.GetElementsByTagName("RuleSet", Namespace))
                definition.RuleSets.Add(ruleSet.GetAttribute("name"));
            return definition;
        }

        private sealed class XshdDefinition : IHighlightingDefinition
        {
            public XshdDefinition(string name)
            {
                Name = name;
            }

            public string Name { get; }

            public Dictionary<string, Color?> NamedColors { get; } = new Dictionary<string, Color?>();

            public List<string> RuleSets { get; } = new List<string>();
        }
    }
}
