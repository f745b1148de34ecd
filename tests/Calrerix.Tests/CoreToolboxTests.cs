/*
 * Drives ToolboxDefinition over small documents built in memory. Doc wraps a body in a root
 * element of the toolbox namespace, with an optional Version attribute. LoadTemplate turns that
 * into editable properties, groups, controls and register-only groups, and Merge combines a custom
 * document with a shipped one. Several tests share the Definition text, so editing it shifts their
 * expected names, counts and indexes. The remaining tests check the reader's format errors,
 * framework filters, value conversion, the list helpers and version reading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Calrerix.Controls.Design;
using Calrerix.Studio.Core.Exceptions;
using Calrerix.Studio.Core.Toolbox;
using Calrerix.Studio.Core.XmlSchema;
using Xunit;

namespace Calrerix.Tests
{
    /// <summary>Toolbox definitions (004 Toolbox): loading an NDStudioToolboxDefinition document and merging a shipped one into a custom one.</summary>
    public class CoreToolboxTests
    {
        /// <summary>
        /// Every element that Doc builds sits in this namespace; the XPath queries in the merge
        /// tests bind it to the prefix t.
        /// </summary>
        private const string Ns = "http://www.calrerix-consulting.com/Studio/Toolbox/1.00";

        private static XmlDocument Doc(string body, string version = "1.5", string root = "NDStudioToolboxDefinition")
        {
            var doc = new XmlDocument();
            // Version is written only when not null, which lets GetTemplateVersion be tested on a
            // root without it. The root argument lets the error tests supply a wrong element name.
            // The body is inserted as raw markup.
            doc.LoadXml("<" + root + " xmlns=\"" + Ns + "\"" + (version != null ? " Version=\"" + version + "\"" : "") + ">" + body + "</" + root + ">");
            return doc;
        }

        // UriBuilder stands in for a control: it has string (Host), int (Port) and Uri (read-only) properties.
        private const string UriBuilderType = "System.UriBuilder, System, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089";

        /// <summary>
        /// Covers the cases the loader tests check: a nameless property, localizable and
        /// framework-limited properties, a control with caption, defaults, editable properties and
        /// a data source, a control with no extras, and a register-only group whose control names a
        /// configured object. Order matters because tests pick entries by index, such as
        /// EditableProperties[1] for Text or Items[0] for Address.
        /// </summary>
        private static readonly string Definition =
            "<EditableProperties>" +
            "  <Property Name=\"Margin\"/>" +
            "  <Property Name=\"Text\" IsLocalizable=\"true\" AllowedFrameworks=\"Wpf4x\"/>" +
            "  <Property Name=\"\"/>" +
            "</EditableProperties>" +
            "<Groups>" +
            "  <Group GUID=\"{11111111-1111-1111-1111-111111111111}\" Name=\"Common\">" +
            "    <Description> Basic controls </Description>" +
            "    <EditableProperties><Property Name=\"Background\" AllowedFrameworks=\"Silverlight4, Wpf4x\"/></EditableProperties>" +
            "    <Control Name=\"Address\" IsLocalizable=\"true\">" +
            "      <Type>" + UriBuilderType + "</Type>" +
            "      <CaptionProperty>Host</CaptionProperty>" +
            "      <DefaultProperties>" +
            "        <Property Name=\"Port\" Value=\"8080\"/>" +
            "        <Property Name=\"Host\" Value=\"localhost\"/>" +
            "        <Property Name=\"Uri\"/>" +
            "      </DefaultProperties>" +
            "      <EditableProperties><Property Name=\"Host\"/></EditableProperties>" +
            "      <DataSources><DataSource ValueType=\"CustomXPath\" ValueProperty=\"Host\" ValueXPath=\"row[1]\"/></DataSources>" +
            "    </Control>" +
            "    <Control Name=\"Plain\"><Type>System.Text.StringBuilder</Type></Control>" +
            "  </Group>" +
            "  <RegisterOnlyGroup Name=\"Hidden\">" +
            "    <Control Name=\"Builder\"><Type>System.Text.StringBuilder</Type><ConfiguredObject>System.UriBuilder, System</ConfiguredObject></Control>" +
            "  </RegisterOnlyGroup>" +
            "</Groups>";

        [Fact]
        public void LoadTemplate_ReadsPropertiesGroupsControlsAndRegisterOnlyGroups()
        {
            var def = new ToolboxDefinition();
            def.LoadTemplate(Doc(Definition));

            // the nameless property is skipped
            Assert.Equal(new[] { "Margin", "Text" }, def.EditableProperties.Select(p => p.Name));
            Assert.True(def.EditableProperties[1].IsLocalizable);

            var group = Assert.Single(def.Groups);
            Assert.Equal("Common", group.Name);
            // The description text is trimmed, since the source holds spaces around it.
            Assert.Equal("Basic controls", group.Description);
            Assert.Equal("Background", Assert.Single(group.EditableProperties).Name);
            Assert.Equal(new[] { "Address", "Plain" }, group.Items.Select(i => i.Name));

            var item = group.Items[0];
            Assert.Equal(typeof(UriBuilder), item.ControlType);
            Assert.True(item.IsLocalizable);
            Assert.Equal("Host", item.ControlTypeCaptionProperty);
            // Address has no ConfiguredObject element, so the type stays null; the register-only
            // Builder below shows the filled case, resolved from the short form System.UriBuilder,
            // System.
            Assert.Null(item.ConfiguredObjectType);
            Assert.Equal("Host", Assert.Single(item.EditableProperties).Name);
            // Default properties keep document order, including Uri, which has no Value attribute.
            Assert.Equal(new[] { "Port", "Host", "Uri" }, item.DefaultProperties.Select(p => p.Name));
            Assert.Equal("8080", item.DefaultProperties[0].ValueText);

            var mapping = Assert.Single(item.ValueMappings);
            Assert.Equal(ESchemaValueType.CustomXPath, mapping.ValueType);
            // The ValueProperty name is resolved against the control type, giving the reflected
            // Host property itself.
            Assert.Equal(typeof(UriBuilder).GetProperty("Host"), mapping.Property);
            Assert.Equal("row[1]", mapping.CustomXPath);

            // a control without data sources has no mappings, not an empty list
            Assert.Null(group.Items[1].ValueMappings);
            Assert.False(group.Items[1].IsLocalizable);

            var regOnly = Assert.Single(def.RegOnlyGroups);
            Assert.Equal("Hidden", regOnly.Name);
            // The register-only group has no Description element, so Description is null rather
            // than empty.
            Assert.Null(regOnly.Description);
            Assert.Equal(typeof(UriBuilder), regOnly.Items[0].ConfiguredObjectType);
        }

        [Fact]
        public void EditableProperty_IsFrameworkAllowed_FollowsAllowedFrameworks()
        {
            var def = new ToolboxDefinition();
            def.LoadTemplate(Doc(Definition));

            var margin = def.EditableProperties[0];
            var text = def.EditableProperties[1];
            var background = def.Groups[0].EditableProperties[0];

            // no attribute: every framework
            Assert.True(margin.IsFrameworkAllowed(ECodeFramework.Silverlight4));
            Assert.True(margin.IsFrameworkAllowed(ECodeFramework.Wpf4x));
            // one framework; aliases of the same value count as that framework
            Assert.True(text.IsFrameworkAllowed(ECodeFramework.WPF));
            Assert.False(text.IsFrameworkAllowed(ECodeFramework.Silverlight));
            // a list
            Assert.True(background.IsFrameworkAllowed(ECodeFramework.Silverlight4));
            // Wpf4_5 passes although the list names only Silverlight4 and Wpf4x; by the alias rule
            // above, it must share a value with one of them.
            Assert.True(background.IsFrameworkAllowed(ECodeFramework.Wpf4_5));
            // None is refused even though the attribute lists two frameworks.
            Assert.False(background.IsFrameworkAllowed(ECodeFramework.None));
        }

        [Fact]
        public void ToolboxProperty_ProcessValue_ConvertsTextToThePropertyType()
        {
            var def = new ToolboxDefinition();
            def.LoadTemplate(Doc(Definition));
            var props = def.Groups[0].Items[0].DefaultProperties;

            // The text 8080 becomes an int because Port is an int property, while Host stays a
            // string.
            Assert.Equal(8080, props[0].ProcessValue(typeof(UriBuilder).GetProperty("Port")));
            Assert.Equal("localhost", props[1].ProcessValue(typeof(UriBuilder).GetProperty("Host")));
            // no value at all: nothing to set
            Assert.Same(System.Windows.DependencyProperty.UnsetValue, props[2].ProcessValue(typeof(UriBuilder).GetProperty("Uri")));
        }

        [Fact]
        public void TypeHelper_SetNamedPropertyDefaultValue_SetsTheConvertedValue()
        {
            var def = new ToolboxDefinition();
            def.LoadTemplate(Doc(Definition));
            var builder = new UriBuilder();

            // Take(2) leaves out Uri, which has no value and is the read-only property noted at
            // UriBuilderType.
            foreach (var prop in def.Groups[0].Items[0].DefaultProperties.Take(2))
                Calrerix.Studio.Core.TypeHelper.SetNamedPropertyDefaultValue(builder, prop);

            Assert.Equal(8080, builder.Port);
            Assert.Equal("localhost", builder.Host);
        }

        [Fact]
        public void TypeHelper_GetType_PartialNameNotFound_GivesNull()
        {
            // every loaded assembly is searched, also those with types that cannot be loaded
            Assert.Null(Calrerix.Studio.Core.TypeHelper.GetType("NoSuchControlType", null, true));
        }

        [Fact]
        public void EditablePropertyList_ContainsNameAndRemoveName()
        {
            var def = new ToolboxDefinition();
            // A second EditableProperties block names Margin again, so Margin is present more than
            // once once the list below is doubled.
            def.LoadTemplate(Doc(Definition + "<EditableProperties><Property Name=\"Margin\"/></EditableProperties>"));
            var list = new List<EditableProperty>(def.EditableProperties);
            // The list is doubled so that Margin occurs several times; only two Text entries
            // remain if RemoveName drops every occurrence.
            list.AddRange(def.EditableProperties);

            // ContainsName compares case-sensitively: Text is found, but text is not.
            Assert.True(list.ContainsName("Text"));
            Assert.False(list.ContainsName("text"));

            list.RemoveName("Margin");
            Assert.False(list.ContainsName("Margin"));
            Assert.Equal(new[] { "Text", "Text" }, list.Select(p => p.Name));
        }

        /// <summary>
        /// Each body holds one defect. The root argument is null in every case but the first, whose
        /// body is valid; that case renames the root element so the reader refuses the document.
        /// </summary>
        [Theory]
        // wrong root element
        [InlineData("<Groups/>", "Toolbox")]
        // control without a Type element
        [InlineData("<Groups><Group Name=\"G\"><Control Name=\"C\"/></Group></Groups>", null)]
        // type that can't be resolved
        [InlineData("<Groups><Group Name=\"G\"><Control Name=\"C\"><Type>No.Such.Type, Nowhere</Type></Control></Group></Groups>", null)]
        // group without a name
        [InlineData("<Groups><Group/></Groups>", null)]
        // unknown framework name
        [InlineData("<EditableProperties><Property Name=\"A\" AllowedFrameworks=\"Flash\"/></EditableProperties>", null)]
        // data source naming no property of the control
        [InlineData("<Groups><Group Name=\"G\"><Control Name=\"C\"><Type>" + UriBuilderType + "</Type><DataSources><DataSource ValueType=\"Property\" ValueProperty=\"Nope\"/></DataSources></Control></Group></Groups>", null)]
        // unknown value type
        [InlineData("<Groups><Group Name=\"G\"><Control Name=\"C\"><Type>" + UriBuilderType + "</Type><DataSources><DataSource ValueType=\"Bogus\" ValueProperty=\"Host\"/></DataSources></Control></Group></Groups>", null)]
        public void LoadTemplate_BadDefinition_ThrowsToolboxDefFormatException(string body, string root)
        {
            var def = new ToolboxDefinition();
            // The ?? restores the normal root name, because InlineData passes null for the cases
            // that keep it.
            Assert.Throws<ToolboxDefFormatException>(() => def.LoadTemplate(Doc(body, root: root ?? "NDStudioToolboxDefinition")));
        }

        private static string Control(string type) => "<Control Name=\"" + type.Split(',')[0] + "\"><Type>" + type + "</Type></Control>";

        [Fact]
        public void Merge_AddsNewGroupsAndControls_KeepsKnownOnes_TakesTheSourceVersion()
        {
            // The custom side is version 1.0 with group GUID g1. The shipped side is 2.0 with G1
            // (same letters, other case), adds a new group g2 and has no register-only group.
            var custom = Doc(
                "<Groups>" +
                "<Group GUID=\"g1\" Name=\"Custom\">" + Control("My.A, MyLib, Version=1.0.0.0") + Control("My.B, MyLib, Version=1.0.0.0") + "</Group>" +
                "<RegisterOnlyGroup Name=\"Reg\">" + Control("My.R, MyLib, Version=1.0.0.0") + "</RegisterOnlyGroup>" +
                "</Groups>", version: "1.0");
            var shipped = Doc(
                "<Groups>" +
                "<Group GUID=\"G1\" Name=\"Custom (new)\">" + Control("My.B, MyLib, Version=1.0.0.0") + Control("My.C, MyLib, Version=1.0.0.0") + "</Group>" +
                "<Group GUID=\"g2\" Name=\"Other\">" + Control("My.D, MyLib, Version=1.0.0.0") + "</Group>" +
                "</Groups>", version: "2.0");
            // Snapshot of the custom XML, compared after the merge to show that Merge leaves this
            // input unchanged.
            string customBefore = custom.OuterXml;

            var merged = ToolboxDefinition.Merge(custom, shipped);

            // the inputs stay as they were
            Assert.Equal(customBefore, custom.OuterXml);

            var xnm = new XmlNamespaceManager(merged.NameTable);
            xnm.AddNamespace("t", Ns);
            // Reads the Name attribute of each element the XPath selects, in document order; t:*
            // accepts whatever root name the merge writes.
            Func<string, string[]> names = xpath => merged.SelectNodes(xpath, xnm).Cast<XmlElement>().Select(e => e.GetAttribute("Name")).ToArray();

            // The merged document carries the shipped version 2.0, not the custom 1.0.
            Assert.Equal(2.0m, new ToolboxDefinition().GetTemplateVersion(merged));
            // groups match by GUID ignoring case; the target keeps its group name
            Assert.Equal(new[] { "Custom", "Other" }, names("/t:*/t:Groups/t:Group"));
            // My.B appears once although both sides list it, and My.C is appended after the custom
            // controls.
            Assert.Equal(new[] { "My.A", "My.B", "My.C" }, names("/t:*/t:Groups/t:Group[1]/t:Control"));
            Assert.Equal(new[] { "My.D" }, names("/t:*/t:Groups/t:Group[2]/t:Control"));
            // The register-only group exists only in the custom document and survives the merge.
            Assert.Equal(new[] { "Reg" }, names("/t:*/t:Groups/t:RegisterOnlyGroup"));
        }

        [Fact]
        public void Merge_KnownControlWithoutVersion_IsKept()
        {
            // Neither side gives a Version in the type text, and the shared control is still kept
            // exactly once, neither doubled nor dropped.
            var custom = Doc("<Groups><Group GUID=\"g1\" Name=\"Custom\">" + Control("My.A, MyLib") + "</Group></Groups>");
            var shipped = Doc("<Groups><Group GUID=\"g1\" Name=\"Custom\">" + Control("My.A, MyLib") + "</Group></Groups>");

            var merged = ToolboxDefinition.Merge(custom, shipped);

            Assert.Equal(1, merged.GetElementsByTagName("Control", Ns).Count);
        }

        [Fact]
        public void GetTemplateVersion_WithoutVersion_IsNull_AndWrongRootThrows()
        {
            var def = new ToolboxDefinition();
            // Without a Version attribute the result is null rather than an exception; a root
            // named Other throws, so GetTemplateVersion checks the root name as well.
            Assert.Null(def.GetTemplateVersion(Doc("", version: null)));
            Assert.Throws<ToolboxDefFormatException>(() => def.GetTemplateVersion(Doc("", root: "Other")));
        }
    }
}
