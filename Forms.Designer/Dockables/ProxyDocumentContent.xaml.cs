/*
 * Wraps another tab document so it can be shown as a docking document. The wrapped document
 * becomes this content, and the ITabDocument members forward to it. Property reads and writes,
 * clipboard checks and actions, save, open and activate calls, and event subscriptions all go to
 * the inner document, so listeners attach to its events directly. The members that differ are the
 * grid setter, which applies only when the inner document supports a grid, and the explicit Tag,
 * which stays on this content. DocumentType comes from the inner project tree item and is null
 * when that item is null.
 */
using System;

using Adospace.AvalonDock;

using Calrerix.Studio.Controls;
using Calrerix.Studio.Core.Designers;
using Calrerix.Studio.Core.Project;
using Calrerix.Studio.Core.UndoRedo;

namespace Calrerix.Studio.Dockables {
    /// <summary>
    /// Interaction logic for ProxyDocumentContent.xaml
    /// </summary>
    public partial class ProxyDocumentContent : DocumentContent, ITabDocument {
        /// <summary>
        /// Written only in the constructor; the forwarding members dereference it with no null
        /// check.
        /// </summary>
        private ITabDocument _innerTabDoc;

        public ProxyDocumentContent(ITabDocument innerTabDoc) {
            InitializeComponent();
            _innerTabDoc = innerTabDoc;
            // Setting the inner document as Content makes it the visual shown inside the docked
            // tab.
            Content = _innerTabDoc;
        }

        public ITabDocument InnerTabDoc {
            get { return _innerTabDoc; }
        }

        public bool IsModified {
            get { return _innerTabDoc.IsModified; }
            set { _innerTabDoc.IsModified = value; }
        }

        public bool IsGridShown {
            get { return _innerTabDoc.IsGridShown; }
            set {
                // When the inner document has no grid support the write is dropped without notice,
                // so a later read returns the inner document's unchanged value.
                if (_innerTabDoc.SupportsGrid)
                    _innerTabDoc.IsGridShown = value;
            }
        }

        public bool CanCut(object commandParameter) {
            return _innerTabDoc.CanCut(commandParameter);
        }

        public bool CanCopy(object commandParameter) {
            return _innerTabDoc.CanCopy(commandParameter);
        }

        public bool CanPaste(object commandParameter) {
            return _innerTabDoc.CanPaste(commandParameter);
        }

        public string Caption {
            get { return _innerTabDoc.Caption; }
            set { _innerTabDoc.Caption = value; }
        }

        public string FilePath {
            get { return _innerTabDoc.FilePath; }
        }

        public string CaptionTooltip {
            get { return _innerTabDoc.CaptionTooltip; }
            set { _innerTabDoc.CaptionTooltip = value; }
        }

        public DocumentType DocumentType {
            // Null when the inner document has no project tree item, instead of throwing on the
            // missing item.
            get { return _innerTabDoc.ProjectTreeItem == null ? null : _innerTabDoc.ProjectTreeItem.DocumentType; }
        }

        public ProjectItemFile ProjectTreeItem {
            get { return _innerTabDoc.ProjectTreeItem; }
            set { _innerTabDoc.ProjectTreeItem = value; }
        }

        public UndoRedoEngine UndoEngine {
            get { return _innerTabDoc.UndoEngine; }
        }

        public void Cut(object commandParameter) {
            _innerTabDoc.Cut(commandParameter);
        }

        public void Copy(object commandParameter) {
            _innerTabDoc.Copy(commandParameter);
        }

        public void Paste(object commandParameter) {
            _innerTabDoc.Paste(commandParameter);
        }

        public bool Save(bool isNew) {
            return _innerTabDoc.Save(isNew);
        }

        public void Activate() {
            _innerTabDoc.Activate();
        }

        public bool Open() {
            return _innerTabDoc.Open();
        }

        /// <summary>
        /// The whole initialization is delegated; the proxy keeps no reference to the sandbox.
        /// </summary>
        public bool Initialize(Core.IStudioSandbox studioSandbox) {
            return _innerTabDoc.Initialize(studioSandbox);
        }

        public bool ProjectActivateItem(Core.Project.ProjectItemBase activatedItem) {
            return _innerTabDoc.ProjectActivateItem(activatedItem);
        }

        public bool ProjectDeleteItem(Core.Project.ProjectItemBase deletedItem) {
            return _innerTabDoc.ProjectDeleteItem(deletedItem);
        }

        public void ShowStatusInfo() {
            _innerTabDoc.ShowStatusInfo();
        }

        public object GetData() {
            return _innerTabDoc.GetData();
        }

        /// <summary>
        /// Implemented explicitly against this content's own Tag and not the inner document's, so a
        /// tag set through the interface stays with the docking wrapper.
        /// </summary>
        object ITabDocument.Tag {
            get { return base.Tag; }
            set { base.Tag = value; }
        }

        public event EventHandler CaptionChanged {
            // The handler is added to the inner document's event, so the inner document raises it
            // directly and this proxy never does; the same holds for the other three events below.
            add { _innerTabDoc.CaptionChanged += value; }
            remove { _innerTabDoc.CaptionChanged -= value; }
        }

        public event EventHandler CaptionTooltipChanged {
            add { _innerTabDoc.CaptionTooltipChanged += value; }
            remove { _innerTabDoc.CaptionTooltipChanged -= value; }
        }

        public event EventHandler IsModifiedChanged {
            add { _innerTabDoc.IsModifiedChanged += value; }
            remove { _innerTabDoc.IsModifiedChanged -= value; }
        }

        public event EventHandler IsGridShownChanged {
            add { _innerTabDoc.IsGridShownChanged += value; }
            remove { _innerTabDoc.IsGridShownChanged -= value; }
        }


        public void OnDesignPropertyChanged(string propertyName, PropertyChange propChange, PropertyChange[] propChanges) {
            _innerTabDoc.OnDesignPropertyChanged(propertyName, propChange, propChanges);
        }

        public bool SupportsGrid {
            get { return _innerTabDoc.SupportsGrid; }
        }

        public bool SupportsZoom {
            get { return _innerTabDoc.SupportsZoom; }
        }

        /// <summary>
        /// Forwarded without checking SupportsZoom, unlike the IsGridShown setter, which does check
        /// SupportsGrid.
        /// </summary>
        public int Zoom {
            get { return _innerTabDoc.Zoom; }
            set { _innerTabDoc.Zoom = value; }
        }

        public Core.XmlSchema.XmlSchemaMap SchemaMap {
            get { return _innerTabDoc.SchemaMap; }
            set { _innerTabDoc.SchemaMap = value; }
        }

        public Core.Metadata.XmlMetadata Metadata {
            get { return _innerTabDoc.Metadata; }
            set { _innerTabDoc.Metadata = value; }
        }

        /// <summary>
        /// The optional item, null by default, is passed through unchanged; the inner document
        /// decides what a null item means.
        /// </summary>
        public ControlInfoCollection QueryAllControls(ProjectItemBase forItem = null) {
            return _innerTabDoc.QueryAllControls(forItem);
        }

        public void UpdateTools(System.Windows.Controls.ToolBar[] tools, bool isActivating) {
            _innerTabDoc.UpdateTools(tools, isActivating);
        }

        public void HilightControl(ControlInfo controlInfo) {
            _innerTabDoc.HilightControl(controlInfo);
        }

        public bool OnCustomCommand(string command, object parameter, ProjectItemBase projectItem) {
            return _innerTabDoc.OnCustomCommand(command, parameter, projectItem);
        }

    }
}
