/*
 * Checks reading and writing of localization resx files through ResxDocument, the
 * LocalizedProperty and LocalizedPropertyCollection change notifications, and XmlMetadata's XML
 * round trip. Each test instance creates its own temporary folder in the constructor and removes
 * it in Dispose. Props builds the property lists that are fed to ResxDocument.SetValues.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Calrerix.Studio.Core.Localization;
using Calrerix.Studio.Core.Metadata;
using Xunit;

namespace Calrerix.Tests
{
    /// <summary>Localization files (004 ResxDocument and the property classes) and form metadata (004 XmlMetadata).</summary>
    public class CoreLocalizationTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test writes into its own folder.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "calrerix-loc-" + Guid.NewGuid().ToString("N"));

        public CoreLocalizationTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // IOException is ignored, so a file still held open does not fail a test that has
            // already passed.
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        /// <summary>
        /// Expects name/value pairs; with an odd count, nameValues[i + 1] would run past the end of
        /// the array.
        /// </summary>
        private static List<LocalizedProperty> Props(params string[] nameValues)
        {
            var list = new List<LocalizedProperty>();
            for (int i = 0; i < nameValues.Length; i += 2)
                list.Add(new LocalizedProperty(nameValues[i], "orig", nameValues[i + 1]));
            return list;
        }

        /// <summary>
        /// Saving and loading keep the order, the surrounding spaces, the newline and the XML
        /// special characters. A null value comes back as "", and only the name starting with "$"
        /// is a custom string.
        /// </summary>
        [Fact]
        public void ResxDocument_SaveAndLoad_RoundTripsTheValues()
        {
            var doc = new ResxDocument();
            doc.SetValues(Props(
                "txtName.Text", "Name",
                "txtName.ToolTip", "  two\nlines  ",
                "lbl.Content", "<b> & \"q\"",
                "$String1", null));
            string path = Path.Combine(_dir, "Form.de-DE.flrx");
            doc.Save(path);

            var loaded = new ResxDocument();
            loaded.Load(path);
            var values = loaded.GetValues().ToList();

            Assert.Equal(new[] { "txtName.Text", "txtName.ToolTip", "lbl.Content", "$String1" }, values.Select(v => v.Name));
            Assert.Equal(new[] { "Name", "  two\nlines  ", "<b> & \"q\"", "" }, values.Select(v => v.Value));
            Assert.Equal(new[] { false, false, false, true }, values.Select(v => v.IsCustomString));
            // The prefix passed to GetValues keeps only the names starting with "txtName.".
            Assert.Equal(new[] { "txtName.Text", "txtName.ToolTip" }, loaded.GetValues("txtName.").Select(v => v.Name));
        }

        [Fact]
        public void ResxDocument_WritesStandardResxData()
        {
            var doc = new ResxDocument();
            // The leading and trailing spaces in " x " need xml:space="preserve" on the data
            // element, which the check below expects.
            doc.SetValues(Props("a.Text", " x "));

            var xml = new XmlDocument();
            xml.LoadXml(doc.GetXml());

            Assert.Equal("root", xml.DocumentElement.Name);
            // The resmimetype header has to carry the standard resx type for other resx readers to
            // accept the file.
            Assert.Equal("text/microsoft-resx", xml.SelectSingleNode("/root/resheader[@name='resmimetype']/value").InnerText);
            var data = (XmlElement)xml.SelectSingleNode("/root/data");
            Assert.Equal("a.Text", data.GetAttribute("name"));
            Assert.Equal("preserve", data.GetAttribute("xml:space"));
            Assert.Equal(" x ", data.SelectSingleNode("value").InnerText);
        }

        [Fact]
        public void ResxDocument_SetValues_ReplacesStringsAndKeepsOtherEntries()
        {
            string path = Path.Combine(_dir, "mixed.resx");
            // Mixes a string entry with a comment, a binary entry that has type and mimetype
            // attributes, and a string entry without xml:space.
            File.WriteAllText(path,
                "<root>" +
                "<resheader name='resmimetype'><value>text/microsoft-resx</value></resheader>" +
                "<data name='old.Text' xml:space='preserve'><value>old</value><comment>note</comment></data>" +
                "<data name='img' type='System.Byte[], mscorlib' mimetype='application/x-microsoft.net.object.bytearray.base64'><value>AAE=</value></data>" +
                "<data name='other.Text'><value>other</value></data>" +
                "</root>");
            var doc = new ResxDocument();
            doc.Load(path);

            // only string entries are values
            Assert.Equal(new[] { "old.Text", "other.Text" }, doc.GetValues().Select(v => v.Name));

            // SetValues replaces every string entry; the checks below show that the binary entry
            // and the header are kept.
            doc.SetValues(Props("new.Text", "new"));

            Assert.Equal(new[] { "new.Text" }, doc.GetValues().Select(v => v.Name));
            var xml = new XmlDocument();
            xml.LoadXml(doc.GetXml());
            Assert.NotNull(xml.SelectSingleNode("/root/data[@name='img']"));
            Assert.NotNull(xml.SelectSingleNode("/root/resheader"));
        }

        [Fact]
        public void ResxDocument_Load_RejectsOtherXml()
        {
            string path = Path.Combine(_dir, "not.resx");
            // A well-formed file with another root element is rejected with FormatException.
            File.WriteAllText(path, "<Metadata/>");
            Assert.Throws<FormatException>(() => new ResxDocument().Load(path));
        }

        [Fact]
        public void LocalizedProperty_CopiesALocalizableProperty_AndNotifiesChanges()
        {
            var source = new LocalizableProperty("btn.Content", "OK");
            var prop = new LocalizedProperty(source);
            var changed = new List<string>();
            prop.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            Assert.Equal("btn.Content", prop.Name);
            Assert.Equal("OK", prop.OriginalValue);
            // The copy starts with no translation: Value is null until it is set.
            Assert.Null(prop.Value);

            prop.Value = "Gut";
            // Setting the same value again raises no event, so only one "Value" notification is
            // expected.
            prop.Value = "Gut";
            // Renaming to a name that starts with "$" turns the property into a custom string.
            prop.Name = "$Custom";

            Assert.Equal(new[] { "Value", "Name" }, changed);
            Assert.True(prop.IsCustomString);
        }

        [Fact]
        public void LocalizedPropertyCollection_SortByName_SortsInPlaceAndResets()
        {
            var coll = new LocalizedPropertyCollection();
            foreach (var p in Props("b", "2", "c", "3", "a", "1"))
                coll.Add(p);
            var actions = new List<string>();
            coll.CollectionChanged += (s, e) => actions.Add(e.Action.ToString());

            // Each sort reorders the collection in place and raises a single Reset event, not one
            // move event per item.
            coll.SortByName(inverseSort: false);
            Assert.Equal(new[] { "a", "b", "c" }, coll.Select(p => p.Name));
            coll.SortByName(inverseSort: true);
            Assert.Equal(new[] { "c", "b", "a" }, coll.Select(p => p.Name));

            Assert.Equal(new[] { "Reset", "Reset" }, actions);
        }

        [Fact]
        public void XmlMetadata_GetXmlAndLoadXml_RoundTripTheValues()
        {
            var meta = new XmlMetadata();
            meta.SetValue("author", "Ann");
            meta.SetValue("note", "a < b\nc");
            // Setting an existing key replaces its value, so the count stays at two and "Bob"
            // wins.
            meta.SetValue("author", "Bob");

            var copy = new XmlMetadata();
            // GetXml returns a node, so its OuterXml is fed back to LoadXml; the "<" and the
            // newline in the note have to survive this.
            copy.LoadXml(meta.GetXml().OuterXml);

            Assert.Equal(2, copy.Count);
            Assert.Equal("Bob", copy.GetValue("author"));
            Assert.Equal("a < b\nc", copy.GetValue("note"));
            Assert.Null(copy.GetValue("missing"));
            Assert.Equal(meta.GetAll(), copy.GetAll());
        }

        [Fact]
        public void XmlMetadata_LoadXml_ReplacesTheContent_LaterItemWins()
        {
            var meta = new XmlMetadata();
            meta.SetValue("old", "x");

            // LoadXml drops the earlier "old" entry. For the repeated key "k", the later item's
            // value "2" is kept.
            meta.LoadXml("<Metadata><Item Name='k' Value='1'/><Item Name='k' Value='2'/></Metadata>");

            Assert.Equal(new[] { new KeyValuePair<string, string>("k", "2") }, meta.GetAll());
            meta.ClearAll();
            Assert.Equal(0, meta.Count);
        }

        [Theory]
        [InlineData("<Other><Item Name='k' Value='1'/></Other>")]
        [InlineData("<Metadata><Item Value='1'/></Metadata>")]
        public void XmlMetadata_LoadXml_BadXml_ThrowsAndKeepsTheContent(string xml)
        {
            var meta = new XmlMetadata();
            meta.SetValue("keep", "me");

            // The cases are a wrong root element and an Item without a Name. Both throw
            // FormatException, and the check below shows that the earlier content is untouched.
            Assert.Throws<FormatException>(() => meta.LoadXml(xml));
            Assert.Equal("me", meta.GetValue("keep"));
        }
    }
}
