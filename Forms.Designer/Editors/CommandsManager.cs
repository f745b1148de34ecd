/*
 * Keeps a static map from each command found on document type toolbars to the document types that
 * use it, and adds a command binding on a single target element for each new command and type
 * pair. Initialize must run first: it stores the target element and the shared executed and
 * can-execute handlers, then registers every document type of every project type that
 * ProjectTypeManager lists. Register can be called later for more types, and IsRegistered tells
 * whether a command belongs to a type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Calrerix.Studio.Core.Project;
using Calrerix.Studio.Projects;

namespace Calrerix.Studio.Editors {
    /// <summary>
    /// Manages common commands of all Registered project document types
    /// </summary>
    public class CommandsManager {
        /// <summary>
        /// Set by Initialize; Register dereferences it when it adds a binding, so registering
        /// before Initialize fails as soon as a command is found.
        /// </summary>
        private static UIElement _targetElement;
        private static ExecutedRoutedEventHandler _executed;
        private static CanExecuteRoutedEventHandler _canExecute;
        /// <summary>
        /// Each command maps to a list of the document types whose toolbars contain it, with no
        /// type listed twice.
        /// </summary>
        private static readonly Dictionary<ICommand, IList<DocumentType>> _commands = new Dictionary<ICommand, IList<DocumentType>>();

        /// <summary>Initializes the manager and registers commands of all document types</summary>
        public static void Initialize(UIElement targetElement, ExecutedRoutedEventHandler executedHandler, CanExecuteRoutedEventHandler canExecuteHandler) {
            if (targetElement == null)
                throw new ArgumentNullException("targetElement");
            _targetElement = targetElement;
            _executed = executedHandler;
            _canExecute = canExecuteHandler;
            foreach (ProjectType projectTypes in ProjectTypeManager.ProjectTypes)
                foreach (DocumentType docTypes in projectTypes.DocumentTypes.Values)
                    Register(docTypes);
        }

        /// <summary>Registers the specified document type</summary>
        public static void Register(DocumentType docType) {
            if (docType != null && docType.Tools != null)
                foreach (ToolBar toolBar in docType.Tools)
                    foreach (object toolItems in toolBar.Items)
                        if (toolItems is ICommandSource) {
                            // Only toolbar items that are command sources with a non-null Command
                            // count; separators and other items are skipped.
                            ICommand command = ((ICommandSource)toolItems).Command;
                            if (command != null) {
                                IList<DocumentType> docTypes;
                                if (!_commands.TryGetValue(command, out docTypes)) {
                                    docTypes = new List<DocumentType>();
                                    _commands[command] = docTypes;
                                }
                                // One binding is added for each new command and type pair, so a
                                // command on the toolbars of types A and B gives the list [A, B]
                                // and two bindings to the same handlers, while repeating Register
                                // for A adds none.
                                if (!docTypes.Contains(docType)) {
                                    docTypes.Add(docType);
                                    var handler = new CommandBinding(command, _executed, _canExecute);
                                    _targetElement.CommandBindings.Add(handler);
                                }
                            }
                        }
        }

        public static bool IsRegistered(ICommand command, DocumentType docType) {
            if (command == null) throw new ArgumentNullException("command");
            if (docType == null) throw new ArgumentNullException("docType");
            // Returns false for a command that was never seen, instead of throwing on the missing
            // key.
            return _commands.ContainsKey(command) && _commands[command].Contains(docType);
        }
    }
}
