/*
 * Describes a custom command a document type offers in the project tree (menu item, and toolbar
 * button when it has an icon). Running it sends the command name and parameter to the editor of
 * the item, or of its parent item when the target says so.
 */
using System.Windows.Media;
using Calrerix.Studio.Core.Project.Tree;

namespace Calrerix.Studio.Core.Project
{
    /// <summary>
    /// A custom command of a document type.
    /// </summary>
    public class MenuItemDefinition
    {
        /// <summary>
        /// Initializes a new instance of the MenuItemDefinition class.
        /// </summary>
        /// <param name="header">The text shown for the command.</param>
        /// <param name="command">The command name passed to the editor.</param>
        /// <param name="parameter">The parameter passed to the editor; may be null.</param>
        /// <param name="target">Which item's editor handles the command.</param>
        /// <param name="icon">The icon; null shows the command in menus only.</param>
        public MenuItemDefinition(string header, string command, string parameter,
            EEditorTarget target, ImageSource icon)
        {
            Header = header;
            Command = command;
            Parameter = parameter;
            Target = target;
            Icon = icon;
        }

        /// <summary>
        /// Initializes a new instance of the MenuItemDefinition class for a command of a linked
        /// document that its parent item's editor handles (e.g. applying a localization to its
        /// form). It has no parameter and no icon.
        /// </summary>
        /// <param name="header">The text shown for the command.</param>
        /// <param name="command">The command name passed to the editor.</param>
        public MenuItemDefinition(string header, string command)
            : this(header, command, null, EEditorTarget.Parent, null)
        {
        }

        /// <summary>
        /// Gets the text shown for the command.
        /// </summary>
        public string Header { get; }

        /// <summary>
        /// Gets the command name passed to the editor.
        /// </summary>
        public string Command { get; }

        /// <summary>
        /// Gets the parameter passed to the editor.
        /// </summary>
        public string Parameter { get; }

        /// <summary>
        /// Gets which item's editor handles the command.
        /// </summary>
        public EEditorTarget Target { get; }

        /// <summary>
        /// Gets the icon of the command, null when it has none.
        /// </summary>
        public ImageSource Icon { get; }
    }
}
