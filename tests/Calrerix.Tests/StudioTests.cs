/*
 * Checks studio helpers that run without WPF: AssemblyVersion reading assembly attributes,
 * NodePath parsing, XPath lookups and their format exceptions, VersionEx ordering, and
 * LengthTypeConverter parsing and printing. Each test builds its own input. The only shared setup
 * is LoadProject, which the XPath tests use. It returns a document together with a namespace
 * manager that binds XPath.Prefix to the URI the document's pif elements use.
 */
using System;
using System.Reflection;
using System.Xml;
using Calrerix.Studio;
using Calrerix.Studio.Core.Exceptions;
using Calrerix.Studio.Projects;
using WPG.Converters;
using Xunit;

namespace Calrerix.Tests
{
    /// <summary>
    /// The studio's (Forms.Designer) classes that need no WPF: product details, schema node paths,
    /// mandatory project XML, update version order and property-editor lengths.
    /// </summary>
    public class StudioTests
    {
        [Fact]
        public void AssemblyVersionReadsTheStudioAttributes()
        {
            // The assembly is found through a type it defines, so the attributes read are the
            // studio's and not the test assembly's.
            var studio = typeof(AssemblyVersion).Assembly;
            var version = new AssemblyVersion(studio);

            Assert.Equal("e-Forms Designer", version.Product);
            // the compiler keeps no AssemblyVersionAttribute, so the assembly name's four parts are used
            Assert.Equal(studio.GetName().Version.ToString(), version.Version);
            // A null here shows that an attribute the assembly lacks comes back as null, not as an
            // empty string or an exception.
            Assert.Null(version.TradeMark);
            // The constructor checks its argument at once rather than failing later on first
            // property access.
            Assert.Throws<ArgumentNullException>(() => new AssemblyVersion(null));
        }

        #region NodePath

        // A node path as NodePath.Create writes it (XmlSchemaControl.GetSelectedNodePath). Create itself
        // needs schema nodes, and 004's SourceMapping (reached by every node constructor) holds a
        // FrameworkElement field, which Mono cannot load.
        [Fact]
        public void NodePathParsesNamespacesIndexesAndAttributes()
        {
            // The namespace urn:shop/v1 itself contains a slash, yet the result has four parts, so
            // splitting on '/' must skip text inside braces. The leading slash yields no empty
            // first part.
            var parts = NodePath.Parse("/Order[0]/{urn:shop/v1}Items[0]/{urn:shop/v1}Item[1]/@id");

            Assert.Equal(4, parts.Count);
            Assert.Equal("Order", parts[0].Name);
            // A segment without braces has a null namespace, not an empty one.
            Assert.Null(parts[0].Namespace);
            Assert.Equal("Items", parts[1].Name);
            Assert.Equal("urn:shop/v1", parts[1].Namespace);
            Assert.Equal("Item", parts[2].Name);
            Assert.Equal(1, parts[2].Index);
            Assert.False(parts[2].IsAttribute);
            Assert.Equal("id", parts[3].Name);
            Assert.True(parts[3].IsAttribute);

            // a segment without index is the first of its name
            var root = Assert.Single(NodePath.Parse("{urn:shop/v1}Order"));
            Assert.Equal("Order", root.Name);
            Assert.Equal("urn:shop/v1", root.Namespace);
            Assert.Equal(0, root.Index);
        }

        /// <summary>
        /// Each path has one bad segment: a non-numeric index, a negative index, an index on an
        /// attribute, and a closing brace with no opening one.
        /// </summary>
        [Theory]
        [InlineData("Order[0]/Item[x]")]
        [InlineData("Order[0]/Item[-1]")]
        [InlineData("Order[0]/@id[0]")]
        [InlineData("Order[0]/Item}[0]")]
        public void NodePathRejectsBadSegments(string path)
        {
            Assert.Throws<ArgumentException>(() => NodePath.Parse(path));
        }

        [Fact]
        public void BlankNodePathGivesNoParts()
        {
            // Whitespace-only input returns null rather than an empty list, so callers must check
            // for null before counting parts.
            Assert.Null(NodePath.Parse("  "));
        }

        #endregion

        #region XPath

        private static XmlDocument LoadProject(out XmlNamespaceManager nm)
        {
            var doc = new XmlDocument();
            doc.LoadXml("<NDStudioProject xmlns:pif='urn:p'><pif:ProjectType GUID='1b4e28ba-2fa1-11d2-883f-0016d3cca427' /></NDStudioProject>");
            nm = new XmlNamespaceManager(doc.NameTable);
            // Queries are written with XPath.Prefix and resolved through this manager, so it must
            // map to urn:p for pif:ProjectType to match.
            nm.AddNamespace(XPath.Prefix, "urn:p");
            return doc;
        }

        [Fact]
        public void XPathReturnsMandatoryNodeAndAttribute()
        {
            var doc = LoadProject(out var nm);

            XmlNode type = XPath.GetNode(doc.DocumentElement, XPath.PreProjectType, nm);

            // GetAttr takes no namespace manager, and GUID is read as an unprefixed attribute of
            // the node returned by GetNode.
            Assert.Equal("1b4e28ba-2fa1-11d2-883f-0016d3cca427", XPath.GetAttr(type, XPath.Guid));
        }

        [Fact]
        public void XPathMissingNodeNamesThePath()
        {
            var doc = LoadProject(out var nm);

            // PrefProject names a node the sample document lacks, so GetNode throws instead of
            // returning null.
            var ex = Assert.Throws<ProjectFormatException>(() => XPath.GetNode(doc.DocumentElement, XPath.PrefProject, nm));
            // The message carries the queried path, including its prefix.
            Assert.Contains("pif:Project", ex.Message);
        }

        [Fact]
        public void XPathMissingAttributeNamesElementAndAttribute()
        {
            var doc = LoadProject(out _);

            // A missing attribute raises ProjectDefFormatException, not the ProjectFormatException
            // of a missing node. Its message joins the element name and attribute name with '@'.
            var ex = Assert.Throws<ProjectDefFormatException>(() => XPath.GetAttr(doc.DocumentElement, XPath.Guid));
            Assert.Contains("NDStudioProject@GUID", ex.Message);
        }

        #endregion

        #region VersionEx

        /// <summary>
        /// The rows show these rules. 1.10.0 beats 1.9.0 because parts compare as numbers. 1.2
        /// equals 1.2.0, so missing parts count as zero. A release beats a prerelease of the same
        /// number. Tags ignore case. Numeric identifiers compare as numbers (10 &gt; 2). A shorter
        /// identifier list sorts first. A numeric tag sorts below an alphanumeric one. Build
        /// metadata after '+' is ignored.
        /// </summary>
        [Theory]
        // found version (feed), running version and its prerelease tag (StudioConfig), expected sign
        [InlineData("1.10.0", "1.9.0", null, 1)]
        [InlineData("1.2", "1.2.0", "", 0)]
        [InlineData("1.2.0", "1.2.0", "beta", 1)]
        [InlineData("1.2.0-beta", "1.2.0", null, -1)]
        [InlineData("1.2.0-BETA", "1.2.0", "beta", 0)]
        [InlineData("1.2.0-rc", "1.2.0", "beta", 1)]
        [InlineData("1.2.0-beta.10", "1.2.0", "beta.2", 1)]
        [InlineData("1.2.0-beta.2", "1.2.0", "beta.2.1", -1)]
        [InlineData("1.2.0-1", "1.2.0", "alpha", -1)]
        [InlineData("1.2.0+build-5", "1.2.0", null, 0)]
        [InlineData("1.3.0-alpha", "1.2.0", null, 1)]
        public void VersionExOrdersFeedVersionAgainstRunningVersion(string found, string current, string prerelease, int expected)
        {
            // The running version's prerelease tag is passed separately from its number. Only the
            // sign of CompareTo is checked, so any magnitude passes.
            int result = new VersionEx(found).CompareTo(new VersionEx(current, prerelease));

            Assert.Equal(expected, Math.Sign(result));
        }

        [Fact]
        public void VersionExRejectsNonNumericParts()
        {
            Assert.Throws<FormatException>(() => new VersionEx("1.x.0"));
        }

        #endregion

        #region LengthTypeConverter

        /// <summary>
        /// Bare numbers and px are pixels. An inch is 96 pixels, and 72 pt is one inch, so also 96.
        /// Whitespace around the text and before the unit is allowed.
        /// </summary>
        [Theory]
        [InlineData("12", 12.0)]
        [InlineData(" 12.5px ", 12.5)]
        [InlineData("1in", 96.0)]
        [InlineData("72 pt", 96.0)]
        public void LengthIsReadInPixels(string text, double pixels)
        {
            Assert.Equal(pixels, LengthTypeConverter.FromString(text), 6);
        }

        [Fact]
        public void AutoLengthIsNaNBothWays()
        {
            Assert.True(double.IsNaN(LengthTypeConverter.FromString("AUTO")));
            // Reading AUTO shows that the keyword is matched without regard to case, while writing
            // always gives "Auto". Finite values print without a unit.
            Assert.Equal("Auto", LengthTypeConverter.ToString(double.NaN));
            Assert.Equal("0.5", LengthTypeConverter.ToString(0.5));
        }

        [Theory]
        [InlineData("")]
        [InlineData("4mm")]
        [InlineData("4,5")]
        public void BadLengthNamesTheText(string text)
        {
            var ex = Assert.Throws<FormatException>(() => LengthTypeConverter.FromString(text));
            // The message quotes the offending text, so even an empty input shows up as a pair of
            // quotes.
            Assert.Contains("\"" + text + "\"", ex.Message);
        }

        #endregion
    }
}
