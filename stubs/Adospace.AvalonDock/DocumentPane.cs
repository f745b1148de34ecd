// Stand-in for the AvalonDock docking library (not served): only the members this project calls.
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Adospace.AvalonDock
{
    /// <summary>
    /// The pane of the open documents (<see cref="DocumentContent"/>). Selecting a tab makes its document
    /// active; the menu of a tab offers the file commands, which the document runs itself
    /// (<see cref="DocumentContent.ExecuteFileCommand"/>).
    /// </summary>
    public class DocumentPane : Pane
    {
        public static readonly RoutedUICommand OpenFolderCommand =
            new RoutedUICommand("Open Containing Folder", "OpenFolder", typeof(DocumentPane));

        public static readonly RoutedUICommand CopyFullPathCommand =
            new RoutedUICommand("Copy Full Path", "CopyFullPath", typeof(DocumentPane));

        public DocumentPane()
        {
            CommandBindings.Add(new CommandBinding(OpenFolderCommand, FileCommand_Executed, FileCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(CopyFullPathCommand, FileCommand_Executed, FileCommand_CanExecute));
        }

        protected override void PrepareTab(TabItem tab, ManagedContent content)
        {
            tab.SetBinding(ToolTipProperty, new Binding(nameof(DocumentContent.TitleTooltip)) { Source = content });
            var menu = new ContextMenu();
            menu.Items.Add(new MenuItem { Command = OpenFolderCommand, CommandParameter = content, CommandTarget = tab });
            menu.Items.Add(new MenuItem { Command = CopyFullPathCommand, CommandParameter = content, CommandTarget = tab });
            tab.ContextMenu = menu;
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            var document = (SelectedItem as TabItem)?.Content as DocumentContent;
            if (document != null && !document.IsActiveContent)
                document.SetAsActive();
        }

        private static DocumentContent TargetDocument(object sender, object parameter)
        {
            return parameter as DocumentContent ?? ((DocumentPane)sender).SelectedContent as DocumentContent;
        }

        private void FileCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            DocumentContent document = TargetDocument(sender, e.Parameter);
            e.CanExecute = document != null && document.CanExecuteFileCommand(e.Command, e.Parameter);
            e.Handled = true;
        }

        private void FileCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            TargetDocument(sender, e.Parameter)?.ExecuteFileCommand(e.Command, e.Parameter);
            e.Handled = true;
        }
    }
}
