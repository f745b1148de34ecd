/*
 * Tests the designer add-in without loading WPF. Shipped reads files straight out of the add-in
 * assembly's compiled resources, and ShippedXml and Pif turn them into namespaced XML queries. The
 * definition tests check that every named type, property, framework, GUID, editor target and
 * toolbar key resolves. Types are looked up through MetadataTypes, which reads assembly metadata
 * instead of loading the assembly. Further tests cover the patterns RegExpBuilder produces, the
 * encode/decode round trip of validation rules, and AssemblyItem's satellite search in a temporary
 * folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Resources;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Calrerix.Controls.Design;
using Calrerix.Studio.Core.Exceptions;
using Calrerix.Studio.Core.Project.Tree;
using Calrerix.Studio.Core.Toolbox;
using Calrerix.Studio.Core.XmlSchema;
using Calrerix.XAML.Designer.Data;
using Calrerix.XAML.Designer.Expressions;
using Calrerix.XAML.Designer.Validations;
using Xunit;

namespace Calrerix.Tests
{
    /// <summary>
    /// The designer add-in (002) where it runs without WPF: the files it ships (toolbox and project
    /// definitions, toolbars), the validation rule builder and the reference upload list.
    /// </summary>
    public class DesignerAddinTests
    {
        private const string ToolboxNs = "http://www.calrerix-consulting.com/Studio/Toolbox/1.00";
        private const string ProjectNs = "http://www.calrerix-consulting.com/Studio/ProjectDefinition/1.00";

        // The document types XamlProjectType indexes in its type initializer (Wpf, WpfView, WpfDiv).
        private static readonly Guid[] RequiredDocumentTypes =
        {
            new Guid("941330C0-37D6-4E70-A770-A24F03D14E7F"),
            new Guid("D5916138-3477-4AEE-A0BC-D173A0DEE785"),
            new Guid("A2EBC022-69EE-4114-A9CE-26B450ED28FC"),
        };

        /// <summary>
        /// A file the add-in ships as a WPF resource ("Calrerix.XAML.Designer;component/&lt;path&gt;"),
        /// read from the assembly's .g.resources, where the keys are lower case.
        /// </summary>
        private static byte[] Shipped(string path)
        {
            // RegExpBuilder serves only as a handle to reach the add-in assembly.
            Assembly designer = typeof(RegExpBuilder).Assembly;
            using (Stream resources = designer.GetManifestResourceStream("Calrerix.XAML.Designer.g.resources"))
            using (var reader = new ResourceReader(resources))
            {
                IDictionaryEnumerator e = reader.GetEnumerator();
                while (e.MoveNext())
                {
                    // Keys are compared with the lower-cased path, so callers write paths in their
                    // normal case: Editors/ToolsResources.baml matches
                    // editors/toolsresources.baml.
                    if ((string)e.Key == path.ToLowerInvariant())
                    {
                        // The value is copied into a byte array before the using blocks close the
                        // reader and the manifest stream.
                        var copy = new MemoryStream();
                        ((Stream)e.Value).CopyTo(copy);
                        return copy.ToArray();
                    }
                }
            }
            // A missing path fails the test with the path in the message, rather than with a null
            // reference later.
            throw new FileNotFoundException("not shipped: " + path);
        }

        private static XmlDocument ShippedXml(string path)
        {
            var doc = new XmlDocument();
            using (var stream = new MemoryStream(Shipped(path)))
                doc.Load(stream);
            return doc;
        }

        private static XmlNamespaceManager Pif(XmlDocument doc, string ns)
        {
            var xnm = new XmlNamespaceManager(doc.NameTable);
            xnm.AddNamespace("pif", ns);
            return xnm;
        }

        // ---- add-in start ----

        // XamlProjectAddin's type initializer (run when the studio starts) loads these; a missing one stops the studio.
        [Theory]
        [InlineData("Editors/ToolsResources.baml")]
        [InlineData("Editors/Resources/Resources.baml")]
        [InlineData("Resources/statSrvUrl.png")]
        public void AddinStart_FindsTheResourcesItLoads(string path)
        {
            // PNG files begin with the bytes 0x89 P N G, so only the first four bytes are
            // compared; BAML files are only checked to be non-empty.
            byte[] data = Shipped(path);
            if (path.EndsWith(".png"))
                Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, data.Take(4).ToArray());
            else
                Assert.NotEmpty(data);
        }

        // ---- toolbox definitions ----

        [Theory]
        [InlineData("Toolbox/Canvas.ToolboxDefinition.xml")]
        [InlineData("Toolbox/DivPanel.ToolboxDefinition.xml")]
        [InlineData("Toolbox/Custom.ToolboxDefinition.xml")]
        public void ShippedToolboxDefinition_IsReadByTheCoreAndNamesExistingControlsAndProperties(string path)
        {
            XmlDocument doc = ShippedXml(path);
            var xnm = Pif(doc, ToolboxNs);

            // the core's reader accepts the root and reads the version that the upgrade merge compares
            Assert.Equal(1.0m, new ToolboxDefinition().GetTemplateVersion(doc));

            foreach (XmlElement control in doc.SelectNodes("//pif:Control", xnm))
            {
                // The Type text is trimmed of surrounding whitespace. MetadataTypes needs the
                // assembly name after the first comma.
                string type = control.SelectSingleNode("pif:Type", xnm).InnerText.Trim();
                Assert.True(MetadataTypes.Exists(type), "no such control type: " + type);

                foreach (XmlElement source in control.SelectNodes("pif:DataSources/pif:DataSource", xnm))
                {
                    // Enum.IsDefined matches names case-sensitively, so ValueType must spell an
                    // ESchemaValueType member exactly.
                    Assert.True(Enum.IsDefined(typeof(ESchemaValueType), source.GetAttribute("ValueType")), source.OuterXml);
                    // The property may be declared on a base type, which HasProperty follows
                    // across assemblies.
                    Assert.True(MetadataTypes.HasProperty(type, source.GetAttribute("ValueProperty")), type + ": " + source.OuterXml);
                }
            }

            foreach (XmlElement property in doc.SelectNodes("//pif:Property[@AllowedFrameworks]", xnm))
            {
                // The test splits at commas, semicolons and spaces, so Silverlight4, Wpf4x gives
                // two names, each parsed ignoring case.
                foreach (string fw in property.GetAttribute("AllowedFrameworks").Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    Assert.True(Enum.TryParse(fw, true, out ECodeFramework _), property.OuterXml);
            }

            // groups are matched by GUID when a shipped definition is merged into the user's one
            foreach (XmlElement group in doc.SelectNodes("pif:Groups/*", xnm))
                Assert.True(Guid.TryParse(group.GetAttribute("GUID"), out _), group.GetAttribute("Name"));
        }

        [Fact]
        public void ToolboxReader_RejectsADocumentThatIsNoToolboxDefinition()
        {
            // The project definition has a different root, so reading its version must throw the
            // toolbox format error.
            Assert.Throws<ToolboxDefFormatException>(
                () => new ToolboxDefinition().GetTemplateVersion(ShippedXml("Project/XAML.ProjectDefinition.xml")));
        }

        // ---- project definition ----

        [Fact]
        public void ShippedProjectDefinition_HasTheDocumentTypesAndToolbarsTheReadersNeed()
        {
            XmlDocument doc = ShippedXml("Project/XAML.ProjectDefinition.xml");
            var xnm = Pif(doc, ProjectNs);
            // The compiled toolbar resource is searched as raw bytes for each key named in an
            // editor's Tools element.
            byte[] toolbars = Shipped("Editors/ToolsResources.baml");

            Assert.Equal("NDStudioProjectDefinition", doc.DocumentElement.LocalName);
            Assert.Equal(ProjectNs, doc.DocumentElement.NamespaceURI);
            Assert.NotNull(doc.SelectSingleNode("/*/pif:File/@Extension", xnm));

            var docTypes = doc.SelectNodes("/*/pif:DocumentTypes/pif:DocumentType", xnm).Cast<XmlElement>().ToList();
            var uids = docTypes.Select(d => new Guid(d.GetAttribute("GUID"))).ToList();
            // Document type GUIDs must be unique, and all three that the project type indexes must
            // be present.
            Assert.Equal(uids.Count, uids.Distinct().Count());
            Assert.Empty(RequiredDocumentTypes.Except(uids));

            // extensions find the document type of an imported file, so they must differ
            var extensions = docTypes.Select(d => ((XmlElement)d.SelectSingleNode("pif:File", xnm)).GetAttribute("Extension")).ToList();
            // Extensions are compared ignoring case, so .xaml and .XAML would count as the same.
            Assert.Equal(extensions.Count, extensions.Distinct(StringComparer.OrdinalIgnoreCase).Count());

            foreach (XmlElement docType in docTypes)
            {
                string name = docType.GetAttribute("Name");
                // DocumentType parses CodeFramework case-sensitively
                Assert.True(Enum.TryParse(docType.GetAttribute("CodeFramework"), false, out ECodeFramework _), name);
                Assert.NotNull(docType.SelectSingleNode("pif:Description", xnm));
                Assert.NotNull(docType.SelectSingleNode("pif:Icon", xnm));
                Assert.NotNull(docType.SelectSingleNode("pif:Commands", xnm));
                foreach (XmlElement command in docType.SelectNodes("pif:Commands/pif:Command", xnm))
                {
                    // Command targets, unlike CodeFramework, are parsed ignoring case.
                    Assert.True(Enum.TryParse(command.GetAttribute("Target"), true, out EEditorTarget _), command.OuterXml);
                    Assert.NotEmpty(command.GetAttribute("Header"));
                }

                XmlNode tools = docType.SelectSingleNode("pif:Editor/pif:Tools", xnm);
                if (tools != null)
                {
                    // Tools lists toolbar keys separated by |. A key is found only if the BAML
                    // holds its UTF-8 bytes exactly as written.
                    foreach (string key in tools.InnerText.Trim().Split('|'))
                        Assert.True(Contains(toolbars, Encoding.UTF8.GetBytes(key)), name + ": no toolbar " + key);
                }
            }
        }

        [Fact]
        public void ShippedProjectDefinition_EditorTypesResolve()
        {
            XmlDocument doc = ShippedXml("Project/XAML.ProjectDefinition.xml");
            // Editor types resolve the same way as control types: by metadata, from the assembly
            // named after the comma.
            foreach (XmlNode type in doc.SelectNodes("//pif:Editor/pif:Type", Pif(doc, ProjectNs)))
                Assert.True(MetadataTypes.Exists(type.InnerText.Trim()), type.InnerText);
        }

        /// <summary>
        /// Looks for part as a contiguous run in data. i stops where the rest of data is too short:
        /// with 5 bytes of data and a 3-byte part, starts 0 to 2 are tried. An empty part matches
        /// at once.
        /// </summary>
        private static bool Contains(byte[] data, byte[] part)
        {
            for (int i = 0; i + part.Length <= data.Length; i++)
            {
                int j = 0;
                while (j < part.Length && data[i + j] == part[j]) j++;
                if (j == part.Length) return true;
            }
            return false;
        }

        // ---- validation rules ----

        [Fact]
        public void TextRules_AllowOnlyTheChosenCharactersAndLength()
        {
            // letters only, 2..5 characters
            var letters = new Regex(RegExpBuilder.BuildText(true, 2, 5, false, true, true, false, false, false));
            Assert.Matches(letters, "abcD");
            // ab1 and abcdef both contain a matching run of letters, so their failure shows the
            // pattern must cover the whole input.
            Assert.DoesNotMatch(letters, "ab1");
            Assert.DoesNotMatch(letters, "a");
            Assert.DoesNotMatch(letters, "abcdef");

            // other characters allowed, but no letters and no digits
            var others = new Regex(RegExpBuilder.BuildText(false, null, null, true, false, false, false, true, true));
            // Spaces and punctuation count as other characters.
            Assert.Matches(others, "+- /");
            Assert.DoesNotMatch(others, "abc");
            Assert.DoesNotMatch(others, "123");
        }

        [Fact]
        public void NumberRules_HonourSignDigitsAndDelimiter()
        {
            // negative only, 1..3 digits, no decimals
            var negative = new Regex(RegExpBuilder.BuildNumber(true, false, 1, 3, false, null, null, false, ","));
            // Only the negative form matches: the sign is required, and 1234 has more than three
            // digits.
            Assert.Matches(negative, "-12");
            Assert.DoesNotMatch(negative, "12");
            Assert.DoesNotMatch(negative, "-1234");

            // a delimiter of two characters, exactly two decimals
            var twoDecimals = new Regex(RegExpBuilder.BuildNumber(true, null, null, null, true, 2, 2, false, ".,"));
            Assert.Matches(twoDecimals, "1.,50");
            // The delimiter ., must occur literally between digits and decimals. 1.,5 fails for
            // having one decimal where exactly two are required.
            Assert.DoesNotMatch(twoDecimals, "1(.,)50");
            Assert.DoesNotMatch(twoDecimals, "1.,5");
        }

        [Fact]
        public void Rule_RoundTripsThroughItsEncodedForm()
        {
            var role = new DesignRegularExpressionRole
            {
                IsNumeric = true,
                CannotBeBlank = true,
                NumberValueType = true,
                MinNumberDigits = 1,
                MaxNumberDigits = 6,
                IsNumDigitsUnlimited = false,
                NumberDecimalDelimiter = ";",
                MinNumberDecimals = 2,
                MaxNumberDecimals = 4,
                IsNumDecsUnlimited = false,
            };

            var decoded = new DesignRegularExpressionRole();
            // Encode and Decode must agree on every field set above, so each of them is read back.
            decoded.Decode(role.Encode());

            Assert.True(decoded.IsNumeric);
            // Decoding sets one rule kind only, here numeric.
            Assert.False(decoded.IsText || decoded.IsCustom || decoded.IsPredefined);
            Assert.True(decoded.CannotBeBlank);
            Assert.Equal(true, decoded.NumberValueType);
            Assert.Equal(";", decoded.NumberDecimalDelimiter);
            Assert.Equal(new int?[] { 1, 6, 2, 4 },
                new[] { decoded.MinNumberDigits, decoded.MaxNumberDigits, decoded.MinNumberDecimals, decoded.MaxNumberDecimals });
            Assert.False(decoded.IsNumDigitsUnlimited || decoded.IsNumDecsUnlimited);

            // the default message comes from the add-in's string resources
            Assert.Equal("BRO: Validation Exception while processing matching rule \"{0}\"", decoded.ValidationError);
        }

        [Fact]
        public void Rule_DecodedFromMalformedTextBecomesACustomRule()
        {
            var role = new DesignRegularExpressionRole { IsNumeric = true, MinTextLength = 3 };
            // The bracketed text is not accepted as an encoded rule, so Decode turns the rule into
            // a custom one; MinTextLength keeps its earlier value.
            role.Decode("[1;2;0]");

            Assert.True(role.IsCustom);
            Assert.False(role.IsNumeric);
            Assert.Equal(3, role.MinTextLength);
        }

        // ---- reference upload ----

        [Fact]
        public void UploadList_FindsTheSatelliteAssembliesOfALibraryAndRefusesOtherFiles()
        {
            // A unique folder under the temp path keeps runs apart, and the finally block deletes
            // it even when an assertion fails.
            string folder = Path.Combine(Path.GetTempPath(), "calrerix-refs-" + Guid.NewGuid().ToString("N"));
            try
            {
                // The test assembly itself serves as a real managed library, both as the main file
                // and as the satellite copy.
                string library = typeof(DesignerAddinTests).Assembly.Location;
                Directory.CreateDirectory(Path.Combine(folder, "de"));
                // The fr folder stays empty, so only the de satellite is found.
                Directory.CreateDirectory(Path.Combine(folder, "fr"));
                File.Copy(library, Path.Combine(folder, "Lib.dll"));
                File.Copy(library, Path.Combine(folder, "de", "Lib.resources.dll"));
                File.WriteAllText(Path.Combine(folder, "readme.txt"), "not an assembly");

                AssemblyItem item = AssemblyItem.FromFileName(Path.Combine(folder, "Lib.dll"));
                // Name is the path relative to the library's folder, as the satellite's
                // de/Lib.resources.dll shows.
                Assert.Equal("Lib.dll", item.Name);

                AssemblyItem satellite = Assert.Single(item.FindSatteliteLibs());
                Assert.Equal(Path.Combine("de", "Lib.resources.dll"), satellite.Name);
                Assert.True(File.Exists(satellite.GetFullPath()));

                // A file that is not an assembly gives null rather than an exception.
                Assert.Null(AssemblyItem.FromFileName(Path.Combine(folder, "readme.txt")));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }

    /// <summary>
    /// Looks types up by their metadata only: the form controls derive from WPF classes, which Mono
    /// cannot load. Framework assemblies are read from the net48 reference assemblies the build uses.
    /// </summary>
    internal static class MetadataTypes
    {
        /// <summary>
        /// Holds one reader per assembly name, compared ignoring case, for the whole run; a null
        /// entry records that no file was found, so the search is not repeated.
        /// </summary>
        private static readonly Dictionary<string, MetadataReader> _readers = new Dictionary<string, MetadataReader>(StringComparer.OrdinalIgnoreCase);

        public static bool Exists(string qualifiedName)
        {
            return Find(qualifiedName, out _, out _);
        }

        /// <summary>
        /// Tells whether the type or one of its base types declares the property.
        /// </summary>
        public static bool HasProperty(string qualifiedName, string property)
        {
            if (!Find(qualifiedName, out MetadataReader md, out TypeDefinition td))
                return false;

            // Walks the base-type chain. Properties declared on the current type come first, then
            // the base, which may be in the same module or, through an assembly reference, in
            // another assembly. Any other kind of base, such as a type specification for a generic
            // base, ends the search with false.
            while (true)
            {
                foreach (PropertyDefinitionHandle ph in td.GetProperties())
                {
                    if (md.GetString(md.GetPropertyDefinition(ph).Name) == property)
                        return true;
                }

                EntityHandle baseType = td.BaseType;
                if (baseType.IsNil)
                    return false;
                if (baseType.Kind == HandleKind.TypeDefinition)
                {
                    td = md.GetTypeDefinition((TypeDefinitionHandle)baseType);
                }
                else if (baseType.Kind == HandleKind.TypeReference)
                {
                    TypeReference tr = md.GetTypeReference((TypeReferenceHandle)baseType);
                    // Only references scoped to an assembly are followed; a nested type's
                    // reference is scoped to another type reference and is not resolved.
                    if (tr.ResolutionScope.Kind != HandleKind.AssemblyReference)
                        return false;
                    string assembly = md.GetString(md.GetAssemblyReference((AssemblyReferenceHandle)tr.ResolutionScope).Name);
                    // Forms Namespace.Name, the full name FindIn compares: namespace System and
                    // name UriBuilder give System.UriBuilder.
                    string name = md.GetString(tr.Namespace) + "." + md.GetString(tr.Name);
                    // FindIn replaces md and td, so the next pass reads the base type from its own
                    // assembly's metadata.
                    if (!FindIn(assembly, name, out md, out td))
                        return false;
                }
                else
                {
                    return false;
                }
            }
        }

        private static bool Find(string qualifiedName, out MetadataReader md, out TypeDefinition td)
        {
            string[] parts = qualifiedName.Split(',');
            return FindIn(parts[1].Trim(), parts[0].Trim(), out md, out td);
        }

        private static bool FindIn(string assembly, string fullName, out MetadataReader md, out TypeDefinition td)
        {
            md = Reader(assembly);
            td = default(TypeDefinition);
            if (md == null)
                return false;

            foreach (TypeDefinitionHandle h in md.TypeDefinitions)
            {
                td = md.GetTypeDefinition(h);
                // Only top-level public types match, by namespace plus name, so nested types are
                // never found.
                if (td.GetDeclaringType().IsNil
                    && (td.Attributes & TypeAttributes.VisibilityMask) == TypeAttributes.Public
                    && md.GetString(td.Namespace) + "." + md.GetString(td.Name) == fullName)
                    return true;
            }
            return false;
        }

        private static MetadataReader Reader(string assembly)
        {
            if (!_readers.TryGetValue(assembly, out MetadataReader md))
            {
                string file = AssemblyFile(assembly);
                // The PEReader and its file stream are not disposed, because the cached
                // MetadataReader reads from their memory for as long as it is used.
                md = file == null ? null : new PEReader(File.OpenRead(file)).GetMetadataReader();
                _readers[assembly] = md;
            }
            return md;
        }

        private static string AssemblyFile(string assembly)
        {
            // A file in the test's base directory is preferred over the reference assemblies.
            string local = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, assembly + ".dll");
            if (File.Exists(local))
                return local;

            // Otherwise the NuGet package cache is searched: the NUGET_PACKAGES folder if that
            // variable is set, or else the default .nuget/packages in the user profile.
            string packages = Environment.GetEnvironmentVariable("NUGET_PACKAGES")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".nuget", "packages");
            string refs = Path.Combine(packages, "microsoft.netframework.referenceassemblies.net48");
            if (!Directory.Exists(refs))
                return null;
            // Every package version is searched, and the first file under a v4.8 folder is taken.
            // Backslashes are replaced first, so the match works on Windows and Unix paths alike.
            return Directory.GetFiles(refs, assembly + ".dll", SearchOption.AllDirectories)
                .FirstOrDefault(f => f.Replace('\\', '/').Contains("/v4.8/"));
        }
    }
}
