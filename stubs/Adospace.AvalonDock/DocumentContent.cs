// Stand-in for the AvalonDock docking library (not served): only the members this project calls.
using System.Windows;
using System.Windows.Input;

namespace Adospace.AvalonDock
{
    /// <summary>
    /// A document (an editor of one file) shown as a tab of a <see cref="DocumentPane"/>.
    /// </summary>
    public class DocumentContent : ManagedContent
    {
        public static readonly DependencyProperty TitleTooltipProperty =
            DependencyProperty.Register(nameof(TitleTooltip), typeof(string), typeof(DocumentContent));

        /// <summary>Tooltip of the document's tab (the file path as a rule).</summary>
        public string TitleTooltip
        {
            get { return (string)GetValue(TitleTooltipProperty); }
            set { SetValue(TitleTooltipProperty, value); }
        }

        /// <summary>Whether this is the manager's <see cref="DockingManager.ActiveDocument"/>.</summary>
        public bool IsActiveDocument { get; internal set; }

        /// <summary>
        /// Takes the document out of its pane. Returns true: the document is not shown any more.
        /// </summary>
        public bool Close()
        {
            ContainerPane?.Contents.Remove(this);
            return true;
        }

        /// <summary>
        /// Whether the document can run a command of its tab's menu
        /// (<see cref="DocumentPane.OpenFolderCommand"/>, <see cref="DocumentPane.CopyFullPathCommand"/>).
        /// </summary>
        public virtual bool CanExecuteFileCommand(ICommand command, object commandParameter)
        {
            return false;
        }

        /// <summary>
        /// Runs a command of its tab's menu; see <see cref="CanExecuteFileCommand"/>.
        /// </summary>
        public virtual void ExecuteFileCommand(ICommand command, object commandParameter)
        {
        }
    }
}
