using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

using Calrerix.Forms.Render.FormServer.Services.RESTful;

namespace Calrerix.Forms.Silverlight.Render.FormsExplorer
{
    /// <summary>
    /// Shows the folders and templates of the Form Server and lets the user choose a folder.
    /// The tree is loaded when FormServerService is set; TreeLoaded is raised once it is shown.
    /// </summary>
    /// <remarks>
    /// The server sends the tree as XML:
    /// <code>
    /// &lt;FormsExplorer&gt;
    ///   &lt;Folder Uid="..." Name="..." Description="..." IsSystem="false"&gt;
    ///     &lt;Folder .../&gt;
    ///     &lt;Template Uid="..." Name="..." Version="3" Label="..." ViewName="..." State="1" Deleted="false"/&gt;
    ///   &lt;/Folder&gt;
    /// &lt;/FormsExplorer&gt;
    /// </code>
    /// </remarks>
    public class ExplorerControl : UserControl
    {
        // tree request: newest versions of the base views, templates shown, deleted ones left out
        private const bool LAST_VERSIONS_ONLY = true;
        private const bool INCLUDE_TEMPLATES = true;
        private const bool INCLUDE_DELETED = false;
        private const bool BASE_VIEWS_ONLY = true;

        private readonly TreeView _tree;
        private readonly TextBlock _message;
        private readonly Dictionary<Guid, TreeViewItem> _folderItems = new Dictionary<Guid, TreeViewItem>();

        private FormServerClient _formServerService;
        private Guid? _folderToSelect;

        public event EventHandler TreeLoaded;

        public ExplorerControl()
        {
            _tree = new TreeView();
            _message = new TextBlock
            {
                Margin = new Thickness(4),
                TextWrapping = TextWrapping.Wrap,
                Visibility = Visibility.Collapsed
            };

            var grid = new Grid();
            grid.Children.Add(_tree);
            grid.Children.Add(_message);
            Content = grid;
        }

        /// <summary>
        /// The Form Server connection the tree is loaded from; setting it (re)loads the tree.
        /// </summary>
        public FormServerClient FormServerService
        {
            get { return _formServerService; }
            set
            {
                _formServerService = value;
                LoadTree();
            }
        }

        /// <summary>
        /// The chosen folder: the selected folder, or the folder of the selected template;
        /// null when nothing (or a template outside any folder) is selected.
        /// </summary>
        public ExplorerFolder SelectedFolder
        {
            get { return (_tree.SelectedItem as TreeViewItem)?.Tag as ExplorerFolder; }
        }

        /// <summary>
        /// Selects the folder with the given Uid (and opens its parents). Before the tree is loaded the
        /// folder is selected as soon as it is.
        /// </summary>
        public void SelectFolder(Guid uid)
        {
            TreeViewItem item;
            if (!_folderItems.TryGetValue(uid, out item))
            {
                _folderToSelect = uid;
                return;
            }

            _folderToSelect = null;
            for (var parent = item.Parent as TreeViewItem; parent != null; parent = parent.Parent as TreeViewItem)
                parent.IsExpanded = true;
            item.IsSelected = true;
            item.BringIntoView();
        }

        /// <summary>
        /// Drops the choice: no folder is selected, and none waits to be selected after loading.
        /// </summary>
        public void Reset()
        {
            _folderToSelect = null;
            var selected = _tree.SelectedItem as TreeViewItem;
            if (selected != null)
                selected.IsSelected = false;
        }

        private async void LoadTree()
        {
            var client = _formServerService;

            _tree.Items.Clear();
            _folderItems.Clear();
            if (client == null)
            {
                ShowMessage(null);
                return;
            }

            ShowMessage("Loading the Form Server folders...");
            string treeXml;
            try
            {
                treeXml = await client.DesignService.GetTemplatesTreeXmlAsync(LAST_VERSIONS_ONLY, INCLUDE_TEMPLATES, INCLUDE_DELETED, BASE_VIEWS_ONLY);
            }
            catch (Exception ex)
            {
                if (client == _formServerService)
                    ShowMessage("The Form Server folders could not be loaded: " + ex.Message);
                return;
            }

            // another server was set while this one was loading
            if (client != _formServerService)
                return;

            try
            {
                foreach (var xItem in XElement.Parse(treeXml).Elements())
                {
                    var item = CreateItem(xItem, null);
                    if (item != null)
                        _tree.Items.Add(item);
                }
            }
            catch (Exception ex)
            {
                _tree.Items.Clear();
                _folderItems.Clear();
                ShowMessage("The Form Server sent a folder tree that cannot be read: " + ex.Message);
                return;
            }

            ShowMessage(null);
            if (_folderToSelect.HasValue)
                SelectFolder(_folderToSelect.Value);

            TreeLoaded?.Invoke(this, EventArgs.Empty);
        }

        private TreeViewItem CreateItem(XElement xItem, ExplorerFolder parentFolder)
        {
            switch (xItem.Name.LocalName)
            {
                case "Folder":
                    var folder = new ExplorerFolder { Uid = (Guid)xItem.Attribute("Uid") };
                    var description = (string)xItem.Attribute("Description");
                    var folderItem = new TreeViewItem
                    {
                        Header = (string)xItem.Attribute("Name"),
                        ToolTip = string.IsNullOrEmpty(description) ? null : description,
                        Tag = folder
                    };
                    _folderItems[folder.Uid] = folderItem;
                    foreach (var xChild in xItem.Elements())
                    {
                        var child = CreateItem(xChild, folder);
                        if (child != null)
                            folderItem.Items.Add(child);
                    }
                    return folderItem;

                case "Template":
                    // a template stands for its folder when selected
                    return new TreeViewItem
                    {
                        Header = TemplateHeader(xItem),
                        Tag = parentFolder
                    };

                default:
                    return null;
            }
        }

        private static string TemplateHeader(XElement xTemplate)
        {
            var header = new StringBuilder((string)xTemplate.Attribute("Name"));
            var viewName = (string)xTemplate.Attribute("ViewName");
            if (!string.IsNullOrEmpty(viewName))
                header.Append(" [").Append(viewName).Append(']');
            var version = (string)xTemplate.Attribute("Version");
            if (!string.IsNullOrEmpty(version))
                header.Append(" v").Append(version);
            var label = (string)xTemplate.Attribute("Label");
            if (!string.IsNullOrEmpty(label))
                header.Append(" (").Append(label).Append(')');
            return header.ToString();
        }

        private void ShowMessage(string text)
        {
            _message.Text = text;
            _message.Visibility = text == null ? Visibility.Collapsed : Visibility.Visible;
            _tree.Visibility = text == null ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
