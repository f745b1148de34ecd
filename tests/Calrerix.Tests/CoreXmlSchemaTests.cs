/*
 * Checks that SourceMappingBase.ToXml writes a mapping that has no property as an empty property
 * attribute, alongside its customXPath attribute.
 */
using System.Xml;
using Calrerix.Studio.Core.XmlSchema;
using Xunit;

namespace Calrerix.Tests
{
    /// <summary>XML schema maps (004 XmlSchema): the saved form of a node source.</summary>
    public class CoreXmlSchemaTests
    {
        [Fact]
        public void ToXml_WithoutProperty_WritesAnEmptyProperty()
        {
            var xSource = new XmlDocument().CreateElement("Source");

            new SourceMappingBase(ESchemaValueType.CustomXPath, null, "a/b").ToXml(xSource);

            Assert.Equal("", xSource.GetAttribute("property"));
            Assert.Equal("a/b", xSource.GetAttribute("customXPath"));
        }
    }
}
