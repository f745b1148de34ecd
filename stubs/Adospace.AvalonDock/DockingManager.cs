// Stand-in for the AvalonDock docking library (not served): only the members this project calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;

namespace Adospace.AvalonDock
{
    /// <summary>
    /// Hosts the layout (its content: <see cref="ResizingPanel"/>s of <see cref="DockablePane"/>s and a
    /// <see cref="DocumentPane"/>), knows the active content and the active document, shows documents,
    /// and saves/restores the layout (splitter positions, selected tabs, what each dockable content stores).
    /// </summary>
    public class DockingManager : ContentControl
    {
        private ManagedContent _activeContent;
        private DocumentContent _activeDocument;
        private bool _forwarding;

        /// <summary>The open documents, in tab order (a copy: documents may be closed while it is read).</summary>
        public IEnumerable<DocumentContent> Documents
        {
            get { return Panes.OfType<DocumentPane>().SelectMany(pane => pane.Contents).OfType<DocumentContent>().ToArray(); }
        }

        /// <summary>The document last made active; stays while a tool window is worked in.</summary>
        public DocumentContent ActiveDocument
        {
            get { return _activeDocument; }
            private set
            {
                if (_activeDocument == value)
                    return;
                if (_activeDocument != null)
                    _activeDocument.IsActiveDocument = false;
                _activeDocument = value;
                if (value != null)
                    value.IsActiveDocument = true;
                ActiveDocumentChanged?.Invoke(this, EventArgs.Empty);
                // commands that look at IsActiveDocument ask again
                CommandManager.InvalidateRequerySuggested();
            }
        }

        public event EventHandler ActiveDocumentChanged;

        /// <summary>The content the user works in (a document or a tool window).</summary>
        internal ManagedContent ActiveContent
        {
            get { return _activeContent; }
            set
            {
                if (_activeContent == value)
                    return;
                ManagedContent previous = _activeContent;
                _activeContent = value;
                if (previous != null)
                    previous.IsActiveContent = false;
                if (value != null)
                    value.IsActiveContent = true;
                var document = value as DocumentContent;
                if (document != null)
                    ActiveDocument = document;
            }
        }

        /// <summary>
        /// Adds the document to the document pane (if it is not shown yet) and makes it active.
        /// </summary>
        public void Show(DocumentContent document)
        {
            if (document.ContainerPane == null)
                Panes.OfType<DocumentPane>().First().Contents.Add(document);
            document.SetAsActive();
        }

        public void CloseDocuments()
        {
            foreach (DocumentContent document in Documents)
                document.Close();
        }

        /// <summary>
        /// Sends the command to the content whenever that content is the active one, wherever the
        /// keyboard focus is in the manager (the content handles it with its own command bindings).
        /// </summary>
        public void RegisterCommand(ManagedContent content, ICommand command)
        {
            var routedCommand = (RoutedCommand)command;
            CommandBindings.Add(new CommandBinding(command,
                (sender, e) =>
                {
                    if (Forward(content, () => routedCommand.Execute(e.Parameter, content)))
                        e.Handled = true;
                },
                (sender, e) =>
                {
                    if (Forward(content, () => e.CanExecute = routedCommand.CanExecute(e.Parameter, content)))
                        e.Handled = e.CanExecute;
                }));
        }

        /// <summary>
        /// Runs the forwarding when the content is the active one and no forwarding is running yet
        /// (the command comes back to the manager from the content); returns whether it ran.
        /// </summary>
        private bool Forward(ManagedContent content, Action forward)
        {
            if (_forwarding || !content.IsActiveContent)
                return false;
            _forwarding = true;
            try
            {
                forward();
            }
            finally
            {
                _forwarding = false;
            }
            return true;
        }

        /// <summary>
        /// Writes the layout as XML: the lengths of each resizing panel, then one element per dockable
        /// content, filled by its <see cref="ManagedContent.SaveLayout"/>.
        /// </summary>
        public void SaveLayout(TextWriter writer)
        {
            var settings = new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true };
            using (XmlWriter xml = XmlWriter.Create(writer, settings))
            {
                xml.WriteStartElement("DockingManager");
                foreach (ResizingPanel panel in LayoutElements(this).OfType<ResizingPanel>())
                {
                    xml.WriteStartElement("ResizingPanel");
                    xml.WriteAttributeString("Sizes", panel.SaveSizes());
                    xml.WriteEndElement();
                }
                foreach (ManagedContent content in DockableContents)
                {
                    xml.WriteStartElement("Content");
                    content.SaveLayout(xml);
                    xml.WriteEndElement();
                }
                xml.WriteEndElement();
            }
        }

        /// <summary>
        /// Reads a layout written by <see cref="SaveLayout(TextWriter)"/>: the panels in the same order get
        /// their lengths back, each dockable content its element (found by name) through
        /// <see cref="ManagedContent.RestoreLayout"/>.
        /// </summary>
        public void RestoreLayout(TextReader reader)
        {
            var layout = new XmlDocument();
            layout.Load(reader);

            List<ResizingPanel> panels = LayoutElements(this).OfType<ResizingPanel>().ToList();
            int index = 0;
            foreach (XmlElement panelElement in layout.DocumentElement.SelectNodes("ResizingPanel"))
            {
                if (index < panels.Count)
                    panels[index].RestoreSizes(panelElement.GetAttribute("Sizes"));
                index++;
            }

            List<ManagedContent> contents = DockableContents.ToList();
            foreach (XmlElement contentElement in layout.DocumentElement.SelectNodes("Content"))
            {
                ManagedContent content = contents.FirstOrDefault(c => c.LayoutName == contentElement.GetAttribute("Name"));
                content?.RestoreLayout(contentElement);
            }
        }

        /// <summary>Called by a pane when a content has left it.</summary>
        internal void OnContentRemoved(ManagedContent content)
        {
            if (ActiveContent == content)
                ActiveContent = null;
            if (ActiveDocument == content)
                ActiveDocument = null;
        }

        private IEnumerable<Pane> Panes
        {
            get { return LayoutElements(this).OfType<Pane>(); }
        }

        private IEnumerable<ManagedContent> DockableContents
        {
            get { return Panes.SelectMany(pane => pane.Contents).OfType<DockableContent>(); }
        }

        /// <summary>The panes and resizing panels below an element, depth first (not looking into panes).</summary>
        private static IEnumerable<DependencyObject> LayoutElements(DependencyObject parent)
        {
            foreach (object child in LogicalTreeHelper.GetChildren(parent))
            {
                var element = child as DependencyObject;
                if (element == null)
                    continue;
                if (element is Pane || element is ResizingPanel)
                    yield return element;
                if (!(element is Pane))
                {
                    foreach (DependencyObject inner in LayoutElements(element))
                        yield return inner;
                }
            }
        }
    }
}
