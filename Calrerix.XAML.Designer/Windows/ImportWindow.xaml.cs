/*
 * Lets the user pick a form template from the Form Server's template tree and loads it for import.
 * On load, the window asks the design service for the tree XML and turns its Folder and Template
 * elements into tree items; each template item keeps its uid, version and view name in its Tag.
 * Selecting a template enables OK. OK, or a double-click on the selected template, asks for
 * confirmation, loads that template view, fills FormXaml, XmlSchema with its target system and
 * Localizations, and closes with a true dialog result. The client created on load is reused by OK.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using Calrerix.Forms.Render.FormServer;
using Calrerix.Forms.Render.FormServer.Data;
using Calrerix.Forms.Render.FormServer.Services.RESTful;
using Calrerix.Studio.Core.XmlSchema;

namespace Calrerix.XAML.Designer.Windows
{
    /// <summary>
    /// Chooses a form template on the Form Server and loads it for import: its XAML, its XML
    /// schema mapping (with the target system) and its localizations.
    /// </summary>
    public partial class ImportWindow : Window
    {
        /// <summary>A template shown in the tree.</summary>
        private class TemplateInfo
        {
            public Guid Uid;
            /// <summary>
            /// Null when the tree element has no Version attribute; it is passed unchanged to the
            /// load call.
            /// </summary>
            public int? Version;
            public string ViewName;
        }

        private readonly bool _lastVersionsOnly;
        /// <summary>
        /// Created in Window_Loaded and used by btnOK_Click; OK only acts on a selected template,
        /// and templates only reach the tree after this client has loaded them.
        /// </summary>
        private FormServerClient _fsc;

        /// <param name="lastVersionsOnly">Offer only the last version of each form (else every version).</param>
        public ImportWindow(bool lastVersionsOnly)
        {
            InitializeComponent();
            _lastVersionsOnly = lastVersionsOnly;
        }

        /// <summary>XAML of the imported form.</summary>
        public string FormXaml { get; private set; }

        /// <summary>True if the imported form has an XML schema mapping.</summary>
        public bool HasXmlSchema
        {
            // An empty mapping string counts as no mapping, the same as null.
            get { return !string.IsNullOrEmpty(XmlSchema); }
        }

        /// <summary>XML schema mapping of the imported form.</summary>
        public string XmlSchema { get; private set; }

        /// <summary>Target system of the XML schema mapping.</summary>
        public TargetSystem XmlSchemaTargetSystem { get; private set; }

        /// <summary>Localizations of the imported form: culture -> resource XML.</summary>
        public IDictionary<string, string> Localizations { get; private set; }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ShowStatus("Loading the forms of the Form Server...");
            try
            {
                _fsc = FormServerServices.CreateFormServerClient();
                // Each child of the returned root becomes a top-level tree item; elements
                // CreateItem does not know are dropped.
                string treeXml = await _fsc.DesignService.GetTemplatesTreeXmlAsync(_lastVersionsOnly, true, false, true);
                foreach (var xItem in XElement.Parse(treeXml).Elements())
                {
                    var item = CreateItem(xItem);
                    if (item != null)
                        treeTemplates.Items.Add(item);
                }
                // A null text hides the status label again.
                ShowStatus(null);
            }
            catch (Exception ex)
            {
                // Any failure lands here: creating the client, the request, parsing the XML or a
                // bad Uid. Items added before the failure stay in the tree.
                ShowStatus("The forms could not be loaded: " + ex.Message);
            }
        }

        /// <summary>
        /// Builds the item for one element and recurses into folders. It returns null for any other
        /// element name, so an unknown element inside a folder is left out while its siblings stay.
        /// </summary>
        private TreeViewItem CreateItem(XElement xItem)
        {
            switch (xItem.Name.LocalName)
            {
                case "Folder":
                    var folderItem = new TreeViewItem
                    {
                        Header = (string)xItem.Attribute("Name"),
                        ToolTip = (string)xItem.Attribute("Description")
                    };
                    foreach (var xChild in xItem.Elements())
                    {
                        var child = CreateItem(xChild);
                        if (child != null)
                            folderItem.Items.Add(child);
                    }
                    return folderItem;

                case "Template":
                    // Name "Order", ViewName "Print", Version 3 and Label "Final" give the header
                    // "Order [Print] v3 (Final)"; each missing or empty attribute leaves its part
                    // out.
                    var header = new StringBuilder((string)xItem.Attribute("Name"));
                    var viewName = (string)xItem.Attribute("ViewName");
                    if (!string.IsNullOrEmpty(viewName))
                        header.Append(" [").Append(viewName).Append(']');
                    // The int? conversion gives null for a missing attribute rather than throwing.
                    var version = (int?)xItem.Attribute("Version");
                    if (version.HasValue)
                        header.Append(" v").Append(version.Value);
                    var label = (string)xItem.Attribute("Label");
                    if (!string.IsNullOrEmpty(label))
                        header.Append(" (").Append(label).Append(')');

                    // The Guid conversion of Uid throws when the attribute is missing or
                    // malformed, which stops building the rest of the tree and ends in
                    // Window_Loaded's catch.
                    var templateItem = new TreeViewItem
                    {
                        Header = header.ToString(),
                        Tag = new TemplateInfo { Uid = (Guid)xItem.Attribute("Uid"), Version = version, ViewName = viewName }
                    };
                    // A double-click imports only when this item is the selected one and OK is
                    // enabled, so it behaves exactly like pressing OK; null event args are passed,
                    // and btnOK_Click does not read them.
                    templateItem.MouseDoubleClick += (s, e) =>
                    {
                        if (templateItem.IsSelected && btnOK.IsEnabled)
                        {
                            e.Handled = true;
                            btnOK_Click(btnOK, null);
                        }
                    };
                    return templateItem;

                default:
                    return null;
            }
        }

        /// <summary>The template selected in the tree; null for a folder or no selection.</summary>
        private TemplateInfo SelectedTemplate
        {
            get { return (treeTemplates.SelectedItem as TreeViewItem)?.Tag as TemplateInfo; }
        }

        private void treeTemplates_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Folders carry no TemplateInfo tag, so selecting one disables OK.
            btnOK.IsEnabled = SelectedTemplate != null;
        }

        private async void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Read before the confirmation box, so the template imported is the one selected when
            // OK was pressed.
            var info = SelectedTemplate;
            if (info == null)
                return;
            if (MessageBox.Show(this, Properties.Resources.MsgConfirmImport, Properties.Resources.CaptionImport,
                MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;

            // Disabled while loading so a second click or double-click cannot start another load;
            // the finally block enables it again from the current selection.
            btnOK.IsEnabled = false;
            Cursor = Cursors.Wait;
            ShowStatus(Properties.Resources.MsgLoadTemplate);
            try
            {
                Template template = await _fsc.DesignService.LoadFormTemplateViewAsync(info.Uid, info.Version, null, info.ViewName);
                // A missing template or one with empty Data shows the error and leaves the dialog
                // open; the finally block still runs on this return.
                if (template == null || string.IsNullOrEmpty(template.Data))
                {
                    ShowStatus(Properties.Resources.ErrNoTemplate);
                    return;
                }

                FormXaml = template.Data;
                // Only the first mapping with non-empty mapping XML is used; without one,
                // XmlSchema stays unset, HasXmlSchema is false and XmlSchemaTargetSystem is left
                // as it was.
                var mapping = template.DataMappings?.FirstOrDefault(m => !string.IsNullOrEmpty(m.XmlMappingData));
                if (mapping != null)
                {
                    XmlSchema = mapping.XmlMappingData;
                    // A mapping without a target system still gives an empty TargetSystem, so a
                    // caller that finds HasXmlSchema true does not get null here.
                    XmlSchemaTargetSystem = mapping.TargetSystem != null
                        ? new TargetSystem { Uid = mapping.TargetSystem.Uid, Name = mapping.TargetSystem.Name }
                        : new TargetSystem();
                }
                // Entries without a language are dropped, and duplicates of one language keep the
                // first: two "de-DE" entries give one key holding the first one's XML. No
                // localizations at all give an empty dictionary, not null.
                Localizations = (template.Localizations ?? new List<TemplateLocalization>())
                    .Where(l => !string.IsNullOrEmpty(l.Language))
                    .GroupBy(l => l.Language)
                    .ToDictionary(g => g.Key, g => g.First().XmlData);

                DialogResult = true;
            }
            catch (Exception ex)
            {
                // Network or server failures keep the dialog open with the message appended to the
                // error text.
                ShowStatus(Properties.Resources.ErrNoTemplate + " " + ex.Message);
            }
            finally
            {
                Cursor = null;
                // Set from the selection rather than to true, so it also reflects any selection
                // change made during the await.
                btnOK.IsEnabled = SelectedTemplate != null;
            }
        }

        private void ShowStatus(string text)
        {
            lblStatus.Text = text;
            lblStatus.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
