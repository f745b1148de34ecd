/*
 * Shows a project as a tree with a single top-level node and turns user actions on that tree into
 * project operations. Setting RootItem binds the root and subscribes to its PropertyChanged, so a
 * renamed project raises CaptionChanged; Clear undoes both steps. Double-clicks and the Open
 * command raise ItemActivated for listeners, while a slow second click on a selected node starts
 * an in-place rename through the _clickOnce timer. Right-clicks build context menus per item kind,
 * and selection changes rebuild toolbar buttons from the item's document type. Copy writes the
 * selected file and its child paths to the clipboard as XML, and Paste imports them through
 * _theProject.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

using Adospace.AvalonDock;

using Calrerix.Studio.Core;
using Calrerix.Studio.Core.Controls;
using Calrerix.Studio.Core.Project;
using Calrerix.Studio.Core.Project.Tree;
using Calrerix.Studio.Core.Designers;
using Calrerix.Studio.Controls.Specialized;

using System.IO;
using Microsoft.Win32;
using System.Xml;
using System.Windows.Threading;
using Calrerix.Studio.Projects;
using Calrerix.Studio.Windows;

namespace Calrerix.Studio.Controls
{
    /// <summary>
    /// UserControl that contains the Project-Tree
    /// </summary>
    public partial class ProjectTreeControl : UserControl, IDockableContent
    {
        //---- Fields & Properties ----

        private const string CLIPBOARD_ProjFileList = "CALRERIX.Studio.ProjFileList";
        /// <summary>
        /// The one root bound to the tree; the caption handler stays attached only while the root
        /// is held here.
        /// </summary>
        private ProjectItemRoot _projectRoot = null;
        /// <summary>
        /// Tells a slow second click (rename) apart from a double-click; its Tag holds the clicked
        /// element until Tick fires.
        /// </summary>
        private DispatcherTimer _clickOnce;
        /// <summary>
        /// Used by PasteFiles to import files, so it must be set before Paste is run.
        /// </summary>
        private Project _theProject = null;
        /// <summary>
        /// The rename text box while it is visible; set by txtEdit_IsVisibleChanged and read, then
        /// cleared, by EndRenameMode.
        /// </summary>
        private TextBox _renameBox = null;

        /// <summary>
        /// Returns true if the project is modified (and should ask for saving changes when closing it)
        /// </summary>
        public bool IsProjectModified
        {
            // Reports false when no project is loaded.
            get { return _projectRoot != null && _projectRoot.IsModified; }
            // Ignored when no project is loaded.
            set { if (_projectRoot != null) _projectRoot.IsModified = value; }
        }

        /// <summary>
        /// Returns or sets the project tree's root-item (the project).
        /// </summary>
        public ProjectItemRoot RootItem
        {
            get { return _projectRoot; }
            set
            {
                // Detach from the old root first so it can no longer raise CaptionChanged on this
                // control.
                if (_projectRoot != null) _projectRoot.PropertyChanged -= projectRoot_PropertyChanged;
                _projectRoot = value;
                if (value != null)
                {
                    // ItemsSource needs a collection, so the root is wrapped in a one-item list;
                    // the tree therefore always has exactly one top-level node.
                    ProjectItemCollection pvc = new ProjectItemCollection();
                    pvc.Add(_projectRoot);
                    theTree.ItemsSource = pvc;
                    _projectRoot.PropertyChanged += new PropertyChangedEventHandler(projectRoot_PropertyChanged);
                }
                else { Clear(); }
                // Raised on both paths, so listeners refresh the title whether a project was set
                // or cleared.
                OnCaptionChanged();
            }
        }


        /// <summary>
        /// Returns the current selected item in the Tree
        /// </summary>
        public ProjectItemBase SelectedItem { 
            // Null when nothing is selected or when the selection is not a project item.
            get { return theTree?.SelectedItem as ProjectItemBase; } 
        }

        /// <summary>
        /// Returns the current selected container in the Tree
        /// </summary>
        internal ProjectTreeViewItem SelectedContainer
        {
            // Null when the selected container is not a ProjectTreeViewItem; several handlers
            // below assume a selection exists.
            get { return theTree?.SelectedContainer as ProjectTreeViewItem; }
        }

        /// <summary>
        /// Needed to ignore or not some commands execution, part of Start / Completely loaded projects
        /// </summary>
        internal Project Project
        {
            get { return _theProject; }
            set { _theProject = value; }
        }


        //---- Ctr. ----

        /// <summary>
        /// Simple ctr
        /// </summary>
        public ProjectTreeControl()
        {
            InitializeComponent();

            _clickOnce = new DispatcherTimer();
            // Slightly longer than the system double-click time. With 500 ms the interval is 550
            // ms, so the second click of a double-click stops the timer before Tick can start a
            // rename.
            _clickOnce.Interval = new TimeSpan(0, 0, 0, 0, (int)(1.1 * WindowsApi.GetDoubleClickTime()) ); // some more margin
            _clickOnce.Tick += new EventHandler(clickOnce_Tick);

            // Make sure we can configure toolbar buttons
            this.theTree.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(TheTree_SelectedItemChanged);
        }


        //---- Methods ----

        /// <summary>
        /// Clears this control (empties the project tree)
        /// </summary>
        public void Clear()
        {
            // Same unsubscription as in RootItem, so a cleared root no longer updates the caption.
            if (_projectRoot != null) _projectRoot.PropertyChanged -= projectRoot_PropertyChanged;
            _projectRoot = null;
            // Keep the old collection before unbinding so it can be emptied afterwards and stops
            // holding the root.
            ProjectItemCollection pvc = theTree.ItemsSource as ProjectItemCollection;
            theTree.ItemsSource = null;
            if (pvc != null)
            {
                pvc.Clear();
            }
            OnCaptionChanged();
        }

        /// <summary>
        /// Queued at Input priority so it runs after the caller's EndRenameMode, whose finally
        /// block turns rename mode off; the box then reopens on the still-selected node.
        /// </summary>
        internal void ContinueRename()
        {
            // the current rename ends after the caller returns (EndRenameMode): reopen the edit box then
            this.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            {
                if (SelectedContainer != null) SelectedContainer.IsRenameMode = true;
            }));
        }

        /// <summary>
        /// Selects and ensures the input item is visible in the project tree 
        /// </summary>
        public void SelectAndBringToView(ProjectItemBase item)
        {
            // Only containers the tree has already generated can be found; when none matches, the
            // selection stays unchanged.
            TreeViewItem ti = FindItemContainer(item, theTree);
            if (ti != null) 
            {
                ti.IsSelected = true;
                ti.BringIntoView();
            }
        }

        /// <summary>
        /// Show a busy/hour-glass in the tree project header
        /// </summary>
        public void ShowBusy(bool show)
        {
            // BeginInvoke lets this be called from any thread; Send priority puts the hour-glass
            // update ahead of other queued dispatcher work.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(()=> 
            { 
                this.prgsProject.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            }));
        }

        /// <summary>
        /// Depth-first search. It first asks this level's generator for the item's container, then
        /// recurses into each child container; a child with no generated container arrives as null
        /// and yields null.
        /// </summary>
        private ProjectTreeViewItem FindItemContainer(ProjectItemBase item, ItemsControl itemsControl)
        {
            if (itemsControl != null)
            {
                ProjectTreeViewItem ti = itemsControl.ItemContainerGenerator.ContainerFromItem(item) as ProjectTreeViewItem;
                if (ti != null)
                {
                    // The DataContext check confirms the container is really bound to this item.
                    if (ti.DataContext == item) { return ti; }
                }
                // Search in children if not found
                for (int i = 0; i < itemsControl.Items.Count; i++)
                {
                    ti = itemsControl.ItemContainerGenerator.ContainerFromIndex(i) as ProjectTreeViewItem;
                    ti = FindItemContainer(item, ti);
                    if (ti != null) { return ti; }
                }            
            }
            return null;
        }

        /// <summary>
        /// Called to terminate rename-mode (from treeItem)
        /// </summary>
        public void EndRenameMode(bool keepNewName)
        {
            // The catch rethrows unchanged; the finally leaves rename mode and forgets the box
            // even when assigning Text throws.
            try
            {   if (keepNewName && _renameBox != null)
                {
                    // The renamed item comes from the box's DataContext, not from the current
                    // selection.
                    ProjectItemBase pItem = _renameBox.DataContext as ProjectItemBase;
                    if (pItem != null)
                        pItem.Text = _renameBox.Text;
                }
            }
            // Do not masquerade any exceptions !
            catch { throw; }
            finally
            {
                // Needs a selected container to exist.
                SelectedContainer.IsRenameMode = false; _renameBox = null;
            }
        }


        //---- Event-Handlers and helpers ----

        private T FindParentByType<T>(object obj) where T : DependencyObject
        {
            // A sender that is not a DependencyObject becomes null, so the search returns null.
            return FindParentByType<T>(obj as DependencyObject);
        }
        private T FindParentByType<T>(DependencyObject element) where T : DependencyObject
        {
            // Walks up the visual tree and returns the element itself if it already matches;
            // returns null once the root is passed.
            while (element != null)
            {
                if (element is T) { return element as T; }
                element = VisualTreeHelper.GetParent(element);
            }
            return default(T);
        }

        private void SetupCustomCommandButtons(ProjectItemFile projectItemFile)
        {
            // Every toolbar child after the separator is a custom button from an earlier
            // selection. With 8 children and the separator at index 5, the range 6..7 (8-5-1 = 2
            // items) is removed.
            Int32 sepIndex = toolBar.Children.IndexOf(separCustCmds);
            toolBar.Children.RemoveRange(sepIndex + 1, toolBar.Children.Count - sepIndex - 1);
            separCustCmds.Visibility = Visibility.Collapsed;
            if ((projectItemFile != null) && (projectItemFile.DocumentType != null))
            {
                bool showCmdButtons = false;
                // Only definitions that have an icon get a button, and the separator is shown only
                // if at least one button was added.
                foreach (MenuItemDefinition mid in projectItemFile.DocumentType.CustomMenuItems)
                {
                    if (mid.Icon != null)
                    {
                        Button button = new Button();
                        // Each button routes through DesignCommands.CustomCommand with its
                        // definition as parameter, and CustomCommand_Executed handles it.
                        button.Command = DesignCommands.CustomCommand;
                        button.CommandParameter = mid;
                        button.Content = new GreyableImage() { Source = mid.Icon, Width = 16, Height = 16 };
                        button.Style = Resources["ToolButtonStyle"] as Style;
                        button.ToolTip = mid.Header;
                        toolBar.Children.Add(button);
                        showCmdButtons = true;
                    }
                }
                if (showCmdButtons) { separCustCmds.Visibility = Visibility.Visible; }
            }
        }

        private void SetCustomMenuItems(ContextMenu menu, ProjectItemFile projectFile)
        {
            // A missing menu resource leaves nothing to update.
            if (menu == null) { return; }
            //remove custom menu items if any
            for (Int32 i = menu.Items.Count - 1; i >= 0; i--)
            {
                MenuItem mi = menu.Items[i] as MenuItem;
                if ((mi != null) && (mi.Tag != null) && (mi.Tag is MenuItemDefinition))
                {
                    menu.Items.RemoveAt(i);
                }
            }

            // Both are hidden by default; the separator shows when localization or custom items
            // are present.
            Visibility loc = Visibility.Collapsed, sep = Visibility.Collapsed;
            if (projectFile != null)
            {   //handle localization
                if (projectFile.DocumentType.SupportsLocalization) { loc = Visibility.Visible; }
                if (projectFile.DocumentType.SupportsLocalization || projectFile.DocumentType.HasCustomMenuItems) { sep = Visibility.Visible; }
            }
            // Relies on the file menu's fixed layout: a separator at index 1 and the localization
            // item at index 2.
            Separator separator = menu.Items[1] as Separator;
            if (separator != null) { separator.Visibility = sep; }
            MenuItem mi2 = menu.Items[2] as MenuItem;
            if (mi2 != null) { mi2.Visibility = loc; }

            // Custom items are inserted from index 3, directly after the localization item, in
            // definition order.
            if (projectFile.DocumentType.HasCustomMenuItems)
            {   //handle custom commands
                Int32 cmdInd = 3;
                foreach (MenuItemDefinition mid in projectFile.DocumentType.CustomMenuItems)
                {
                    mi2 = new MenuItem();
                    mi2.Header = mid.Header;
                    mi2.Icon = new GreyableImage() { Source = mid.Icon };
                    // The click handler reads Tag, not CommandParameter, to find the definition.
                    mi2.CommandParameter = mid.Command;
                    mi2.Tag = mid;
                    mi2.Click += CustomMenuItem_Click;
                    menu.Items.Insert(cmdInd++, mi2);
                }
            }
        }

        /// <summary>
        /// Same scheme as SetCustomMenuItems, but the linked menu is located by the separator's
        /// name instead of fixed indexes, and custom items get no icon.
        /// </summary>
        private void SetCustomLinkMenuItems(ContextMenu menu, ProjectItemLinked projectLink)
        {
            //remove custom menu items if any
            for (Int32 i = menu.Items.Count - 1; i >= 0; i--)
            {
                MenuItem mi = menu.Items[i] as MenuItem;
                if ((mi != null) && (mi.Tag != null) && (mi.Tag is MenuItemDefinition))
                {
                    menu.Items.RemoveAt(i);
                }
            }

            Visibility loc = Visibility.Collapsed, sep = Visibility.Collapsed;
            if (projectLink != null)
            {   //handle localization
                if (projectLink.DocumentType.SupportsLocalization) { loc = Visibility.Visible; }
                if (projectLink.DocumentType.SupportsLocalization || projectLink.DocumentType.HasCustomMenuItems) { sep = Visibility.Visible; }
            }
            Separator localizeLink = menu.Items.OfType<Separator>().FirstOrDefault(m => m.Name == "separLocalizeLink");
            if (localizeLink != null) { localizeLink.Visibility = sep; }
            Int32 locInd = menu.Items.IndexOf(localizeLink); //take the separator position
            // The item right after the named separator is taken as the localization item.
            MenuItem mi2 = menu.Items[locInd + 1] as MenuItem;
            if (mi2 != null) { mi2.Visibility = loc; }

            if (projectLink.DocumentType.HasCustomMenuItems)
            {   //handle custom commands
                // Unlike the file menu, custom items go in right after the separator, ahead of the
                // localization item. With the separator at 4, they take indexes 5, 6, … and push
                // the localization item down.
                Int32 cmdInd = locInd + 1;
                foreach (MenuItemDefinition mid in projectLink.DocumentType.CustomMenuItems)
                {
                    mi2 = new MenuItem();
                    mi2.Header = mid.Header;
                    mi2.Tag = mid;
                    mi2.Click += CustomMenuItem_Click;
                    menu.Items.Insert(cmdInd++, mi2);
                }
            }
        }

        /// <summary>
        /// Linked items qualify only if their document type supports properties (false when the
        /// type is null); other files always qualify; folders and the root never do.
        /// </summary>
        private bool CanExcecuteCopyOrProps()
        {
            ProjectItemFile pif = this.SelectedItem as ProjectItemFile;
            if (pif != null)
            {
                ProjectItemLinked pil = pif as ProjectItemLinked;
                if (pil != null) { return pil.DocumentType?.SupportsProperties ?? false; }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Paste needs some selection and clipboard data in this control's own format.
        /// </summary>
        private bool CanExcecutePaste()
        {
            return this.SelectedItem != null
                && Clipboard.ContainsData(CLIPBOARD_ProjFileList);
        }
        /// <summary>
        /// Builds XML with one File element carrying the selected file's path, and one Link child
        /// per child item's path; CopyItem_CanExecute ensures a file is selected.
        /// </summary>
        private string GetSelectedFilesXml()
        {
            ProjectItemFile[] srcProjFiles = new ProjectItemFile[] { this.SelectedItem as ProjectItemFile };

            XmlDocument xmlDocFile = new XmlDocument();
            xmlDocFile.LoadXml("<ZenvoLio.ProjectFiles/>");

            XmlElement xmlElem;
            foreach (ProjectItemFile srcProjFile in srcProjFiles)
            {
                xmlElem = xmlDocFile.DocumentElement.AddElementAndAttr("File", "Path", srcProjFile.FullPath);
                foreach (ProjectItemBase childItem in srcProjFile.ChildItems)
                {
                    xmlElem.AddElementAndAttr("Link", "Path", childItem.FullPath);
                }
            }
            return xmlDocFile.OuterXml;
        }
        /// <summary>
        /// Each File element is imported into the project; its Link entries are imported against
        /// the new item only when the import returned one.
        /// </summary>
        private void PasteFiles(string filesXml)
        {
            XmlDocument xmlDocFile = new XmlDocument();
            xmlDocFile.LoadXml(filesXml);

            foreach (XmlElement xmlElem in xmlDocFile.DocumentElement.SelectNodes("File"))
            {
                string fileName = xmlElem.GetAttribute("Path");
                ProjectItemFile pif = _theProject.ImportFile(fileName, true, true);
                if (pif != null)
                {
                    foreach (XmlElement xmlLinkdElem in xmlElem.SelectNodes("Link"))
                    {
                        fileName = xmlLinkdElem.GetAttribute("Path");
                        _theProject.ImportLink(pif, fileName);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing unless the selection is a file.
        /// </summary>
        private void ShowFileProperties()
        {
            ProjectItemFile pif = this.SelectedItem as ProjectItemFile;
            if (pif != null)
            {
                ProjectItemPropsWindow projectItemPropsWindow = new ProjectItemPropsWindow(pif);
                App.CurrentMainWindow.ShowWindow(projectItemPropsWindow);
            }
        }

        /// <summary>
        /// Collapses each generated child container, then recurses into it; the node passed in is
        /// not itself collapsed.
        /// </summary>
        private void CollapseItems(ItemsControl parent)
        {
            for (int i = 0; i < parent.Items.Count; i++)
            {
                TreeViewItem tvi = parent.ItemContainerGenerator.ContainerFromIndex(i) as TreeViewItem;
                if (tvi != null)
                {
                    tvi.IsExpanded = false;
                    if (tvi.HasItems) { CollapseItems(tvi); }
                }
            }
        }

        /// <summary>
        /// With Target Parent the parent's editor receives the command, but the originally selected
        /// item is still passed as the file argument.
        /// </summary>
        private void ExecuteCustomCommand(MenuItemDefinition mid)
        {
            if (mid != null)
            {
                ProjectItemBase projItemTarget = this.SelectedItem;
                ProjectItemBase pidFile = projItemTarget;
                if (mid.Target == EEditorTarget.Parent)
                {
                    projItemTarget = projItemTarget.ParentItem;
                }
                if (projItemTarget != null)
                {
                    // Raising ItemActivated lets listeners open an editor; the second check covers
                    // listeners that do not create one.
                    if (projItemTarget.Editor == null) 
                    { //force create editor, if not open
                        OnItemActivated(projItemTarget);
                    }
                    if (projItemTarget.Editor != null)
                    {
                        projItemTarget.Editor.OnCustomCommand(mid.Command, mid.Parameter, pidFile);
                    }
                }
            }
        }

        //---- IDockableContent ----

        /// <summary>
        /// We implement the custom CaptionChanged event (from IDockableContent)
        /// </summary>
        public event EventHandler CaptionChanged;

        // Used to notify listeners
        private void OnCaptionChanged()
        {
            // Listeners are read at call time; with none attached nothing happens.
            if (CaptionChanged != null)
                CaptionChanged.Invoke(this, EventArgs.Empty);
        }


        //---- ItemActivated Event ----

        /// <summary>
        /// ItemActivated (occurs when a ProjectItem is double-clicked or opened)
        /// </summary>
        public event TreeProjectItemEventHandler ItemActivated;

        /// <summary>
        /// Raises the ItemActivated Event for the input item
        /// </summary>
        protected virtual void OnItemActivated(ProjectItemBase item)
        {
            // Null items are ignored, so commands with no selection raise nothing.
            if (ItemActivated != null && item != null)
                ItemActivated(this, new TreeProjectItemEventArgs(item));
        }

        /// <summary>
        /// Returns the Title of the Project-Tree (Project-Name). Part of IDockableContent.
        /// </summary>
        public string Caption
        {
            // With a named project the title comes from the "projectPanelTitleFormat" resource
            // filled with the name; otherwise it is the plain "projectPanelTitle" resource.
            get { return _projectRoot != null && !string.IsNullOrEmpty(_projectRoot.Text) ?
                    string.Format( (string)Application.Current.Resources["projectPanelTitleFormat"], _projectRoot.Text) :
                    (string)Application.Current.Resources["projectPanelTitle"]; }
        }

        /// <summary>
        /// Tag holds the definition stored when the menu items were built.
        /// </summary>
        private void CustomMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            ExecuteCustomCommand(mi.Tag as MenuItemDefinition);
        }


        //---- EventHandlers ----
        private void TheTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Rebuilt on every selection change; a selection that is not a file just clears the
            // custom buttons.
            SetupCustomCommandButtons(e.NewValue as ProjectItemFile);
        }

        private void projectRoot_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change to "Name" updates the caption; other property changes are ignored.
            if (e.PropertyName == "Name") { OnCaptionChanged(); }
        }

        private void projectRoot_Unloaded(object sender, RoutedEventArgs e)
        {
            // Setting RootItem to null runs Clear.
            RootItem = null;
        }

        /// <summary>
        /// Stops a pending rename timer so a double-click never starts a rename. Handling the
        /// preview event keeps the tree item from acting on the double-click itself, such as
        /// toggling expansion.
        /// </summary>
        private void treeItemHeader_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                _clickOnce.Stop();
                ProjectItemBase pItem = this.SelectedItem;
                if (pItem != null && !this.SelectedContainer.IsRenameMode)
                {
                    // We allways need to fire the event (ItemActivated), even if no editor for this item
                    OnItemActivated(pItem);
                    e.Handled = true;
                }
            }
        }

        private void OpenItem_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            OnItemActivated(this.SelectedItem);
        }

        /// <summary>
        /// Entering rename mode makes the edit box visible, and txtEdit_IsVisibleChanged then
        /// captures and focuses it.
        /// </summary>
        private void RenameItem_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.SelectedContainer.IsRenameMode = true;
            e.Handled = true;
        }

        /// <summary>
        /// Linked items cannot be renamed.
        /// </summary>
        private void Rename_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !(this.SelectedItem is ProjectItemLinked);
            e.Handled = true;
        }

        /// <summary>
        /// CanExecute keeps its default of false, so this command stays disabled.
        /// </summary>
        private void ShowProperties_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
        }

        private void OpenItem_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.SelectedItem is ProjectItemFile;
            e.Handled = true;
        }

        /// <summary>
        /// Static so XAML command bindings and buttons can refer to it.
        /// </summary>
        public static RoutedCommand CollapseAll = new RoutedCommand("CollapseAll", typeof(ProjectTreeControl));

        /// <summary>
        /// A single click on an already selected node arms the timer with the clicked element. A
        /// click on an unselected node only selects it, and the second click of a double-click
        /// disarms the timer.
        /// </summary>
        private void tbShow_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 1)
            {
                _clickOnce.Stop();
                if (this.FindParentByType<ProjectTreeViewItem>(sender).IsSelected)
                {
                    _clickOnce.Tag = sender;
                    _clickOnce.Start();
                    return;
                }
                return;
            }
            if (e.ClickCount == 2)
            {
                _clickOnce.Stop();
                _clickOnce.Tag = null;
                return;
            }
        }

        /// <summary>
        /// Stopped first so it fires once; renaming starts only if the node is still selected and
        /// its item allows renaming.
        /// </summary>
        private void clickOnce_Tick(object sender, EventArgs e)
        {
            _clickOnce.Stop();
            var ti = this.FindParentByType<ProjectTreeViewItem>(_clickOnce.Tag);
            if (ti.IsSelected && (ti.DataContext as ProjectItemBase).IsRenameAllowed)
                ti.IsRenameMode = true;
        }

        /// <summary>
        /// Selects the right-clicked node and chooses a shared menu resource by item kind. Linked
        /// items are tested before plain files because a linked item is also a ProjectItemFile.
        /// </summary>
        private void treeItem_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            ProjectTreeViewItem ti = this.FindParentByType<ProjectTreeViewItem>(sender);
            if (ti != null && !ti.IsRenameMode)
            {
                ti.IsSelected = true;
                ProjectItemBase pItem = ti.DataContext as ProjectItemBase;
                if (pItem != null)
                {
                    // False when the node already has one of the three shared menus; it then keeps
                    // that menu, though linked and file menus still get their custom items
                    // rebuilt.
                    bool createRegularMenus = (ti.ContextMenu == null) || (!(ti.ContextMenu.Name == "ctxMenuFolder" || ti.ContextMenu.Name == "ctxMenuFile" || ti.ContextMenu.Name == "ctxMenuLinked"));
                    ContextMenu menu = null;
                    if ((pItem is ProjectItemFolder) && createRegularMenus) { menu = FindResource("ctxMenuFolder") as ContextMenu; }
                    else if (pItem is ProjectItemLinked)
                    {
                        menu = FindResource("ctxMenuLinked") as ContextMenu;
                        SetCustomLinkMenuItems(menu, pItem as ProjectItemLinked);
                        Visibility vis = pItem.DocumentType.SupportsProperties ? Visibility.Visible : Visibility.Collapsed;
                        // The last two entries of the linked menu follow SupportsProperties.
                        Int32 miCount = menu.Items.Count - 1;
                        (menu.Items[miCount - 1] as Control).Visibility = vis;
                        (menu.Items[miCount] as Control).Visibility = vis;
                    }
                    else if (pItem is ProjectItemFile)
                    {
                        menu = FindResource("ctxMenuFile") as ContextMenu;
                        SetCustomMenuItems(menu, pItem as ProjectItemFile);
                    }
                    if (createRegularMenus)
                    {
                        // PlacementTarget anchors the shared menu to this node.
                        ti.ContextMenu = menu;
                        menu.PlacementTarget = ti;
                    }
                }
                // Marked handled even when the node has no project item.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Leaving the box exits rename mode without calling EndRenameMode, so the typed text is
        /// not applied.
        /// </summary>
        private void txtEdit_LostFocus(object sender, RoutedEventArgs e)
        {
            ProjectTreeViewItem ti = SelectedContainer;
            if ((ti != null) && ti.IsRenameMode) { ti.IsRenameMode = false; }
        }

        private void txtEdit_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Assigned on every visibility change, including when the box hides.
            _renameBox = sender as TextBox;
            if (_renameBox != null && ((bool)e.NewValue) == true)
            {
                // For files, only the part before the last dot is selected so the extension
                // survives typing. For "Main.form", pos is 4 and "Main" is selected; folders and
                // names without a dot select everything.
                Int32 pos = _renameBox.Text.LastIndexOf('.');
                if (pos == -1 || _renameBox.DataContext is ProjectItemFolder)
                {
                    _renameBox.SelectAll();
                }
                else
                {
                    _renameBox.SelectionStart = 0;
                    _renameBox.SelectionLength = pos;
                }
                _renameBox.Focus();
            }
        }

        private void txtEdit_KeyDown(object sender, KeyEventArgs e)
        {
            // Return keeps the new name and Escape discards it; other keys reach the box normally.
            switch (e.Key)
            { 
                case Key.Return:
                    EndRenameMode(true);
                    e.Handled = true;
                    break;
                case Key.Escape:
                    EndRenameMode(false);
                    e.Handled = true;
                    break;
            }
        }

        private void CopyItem_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The XML is stored as a string under the control's own clipboard format, which
            // PasteItem_Executed reads back.
            Clipboard.SetData(CLIPBOARD_ProjFileList, GetSelectedFilesXml());
        }

        private void CopyItem_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanExcecuteCopyOrProps();
            e.Handled = true;
        }

        private void PasteItem_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            string projFileList = Clipboard.GetData(CLIPBOARD_ProjFileList) as string;
            // Left unhandled when the clipboard holds no string in that format.
            if (projFileList != null)
            {
                PasteFiles(projFileList);
                e.Handled = true;
            }
        }
        
        private void PasteItem_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanExcecutePaste();
            e.Handled = true;
        }

        private void Properties_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ShowFileProperties();
            e.Handled = true;
        }

        private void Properties_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanExcecuteCopyOrProps();
            e.Handled = true;
        }

        private void CollapseAll_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Container 0 is the root node; its descendants are collapsed while the root stays
            // open.
            ItemsControl ic = theTree.ItemContainerGenerator.ContainerFromIndex(0) as ItemsControl;
            CollapseItems(ic);
            e.Handled = true;
        }

        private void CollapseAll_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled whenever a project is loaded.
            e.CanExecute = (_projectRoot != null);
            e.Handled = true;
        }

        private void CustomCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Reached from the toolbar buttons, whose CommandParameter is the MenuItemDefinition.
            ExecuteCustomCommand(e.Parameter as MenuItemDefinition);
            e.Handled = true;
        }
    }
}
