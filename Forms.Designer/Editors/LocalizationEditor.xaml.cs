/*
 * Hosts a document tab that edits a resx file of localizable properties in a data grid. The user
 * can change values, preset values from originals, and add, rename, delete, cut, copy or paste
 * custom strings, whose names are forced to begin with "$" when edited. Open loads the file into
 * _propsSource and tags each row with a state. SynchronizePropertyList merges in the parent
 * document's localizable properties and rebinds the grid, and FinishSynchronization later drops
 * Deleted rows and clears the other states. Each edit is registered through a RegisterUndo...
 * method whose do/undo handlers keep _propsSource, _nameCache and _stringsCount in step, and Save
 * writes every non-Deleted row back through PrepareSave.
 */
using Adospace.AvalonDock;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Calrerix.Controls.Design;
using Calrerix.Studio.Core;
using Calrerix.Studio.Core.Designers;
using Calrerix.Studio.Core.Localization;
using Calrerix.Studio.Core.Project;
using Calrerix.Studio.Core.UndoRedo;
using Calrerix.Studio.Core.XmlSchema;
using Calrerix.Studio.Core.Metadata;
using Calrerix.Studio.Editors.Data;
using System.Xml;
using Calrerix.Studio.Properties;

namespace Calrerix.Studio.Editors
{
    /// <summary>
    /// Interaction logic for LocalizationEditor.xaml
    /// </summary>
    [EditorAttribute("Localizable Resources Editor", "Core editor of localizable resources")]
    public partial class LocalizationEditor : DocumentContent, ITabDocument
    {
        #region data

        /// <summary>
        /// Clipboard format under which ItemsToXml output is stored; CanPaste and RegisterUndoPaste
        /// check for this format before falling back to plain text.
        /// </summary>
        private const string LOCEDITOR_ITEMS_LIST = "Calrerix.Studio:LocEditor-ItemsList:v2";
        /// <summary>
        /// Root element written by ItemsToXml; XmlToItems reads the children of whatever root it
        /// loads and never checks this name.
        /// </summary>
        private const string LOCEDITOR_ITEMS_XROOT = "NDStudio_LocEditor_ItemsList";
        private const string LOCEDITOR_ITEM = "LocItem";
        /// <summary>
        /// Also compared with the grid column's SortMemberPath in dgProps_BeginningEdit and
        /// dgProps_CellEditEnding, so this value decides which column is treated as the name
        /// column.
        /// </summary>
        private const string LOCEDITOR_NAMEATTR = "Name";
        
        /// <summary>
        /// Backing field for IsModified; write it through the property so IsModifiedChanged fires
        /// and the caption asterisk follows.
        /// </summary>
        private bool        _isModified;
        private ProjectItemFile _itemLink;
        private IStudioSandbox  _studioSandbox;
        /// <summary>
        /// Rows shown in the grid; Open, PrepareSave and SynchronizePropertyList cast every entry
        /// to StatedLocalizedProperty in their foreach loops, so only that type may be added.
        /// </summary>
        private LocalizedPropertyCollection _propsSource;
        /// <summary>
        /// View over _propsSource used for filtering; it is assigned only in
        /// SynchronizePropertyList and replaced on every sync.
        /// </summary>
        private CollectionView _propsView;
        /// <summary>
        /// True until the first SynchronizePropertyList pass, during which properties new to the
        /// list get state None instead of New and the list is sorted by name.
        /// </summary>
        private bool _firstTimeSync = true;
        /// <summary>
        /// Set when the last sync found differences; it enables the Refresh command and makes Save
        /// sync again before writing.
        /// </summary>
        private bool _isSyncEnabled;
        private UniqueNamesCache _nameCache;  //when editing custom strings, don't allow dupes
        /// <summary>
        /// Number of custom-string rows; ShowPropertiesCount subtracts it from the row count, so
        /// every add or removal of a custom string must adjust it.
        /// </summary>
        private long _stringsCount;

        #endregion

        #region construction

        /// <summary>
        /// Sets up the undo engine, name cache and an empty row list before any grid handler can
        /// fire; rows arrive later through Open.
        /// </summary>
        public LocalizationEditor()
        {
            InitializeComponent();
            UndoEngine = new UndoRedoEngine();
            _nameCache = new UniqueNamesCache("Localization");
            _propsSource = new LocalizedPropertyCollection();

            //event handlers
            dgProps.BeginningEdit += dgProps_BeginningEdit;
            dgProps.CellEditEnding += dgProps_CellEditEnding;
            dgProps.KeyDown += dgProps_KeyDown;
        }

        #endregion

        #region events

        public event EventHandler CaptionChanged;
        public event EventHandler CaptionTooltipChanged;
        public event EventHandler IsModifiedChanged;
        public event EventHandler IsGridShownChanged;

        #endregion

        #region culture

        public System.Globalization.CultureInfo Culture { get; set; }

        #endregion

        #region internal - current

        /// <summary>
        /// Null when the control is not loaded or the grid's current item is not a
        /// StatedLocalizedProperty, for example the empty slot at the end of the grid.
        /// </summary>
        internal StatedLocalizedProperty CurrentProperty
        {
            get
            {
                if (this.IsLoaded)
                    return dgProps.CurrentItem as StatedLocalizedProperty;
                else
                    return null;
            }
        }

        #endregion

        #region ITabDocument implementation

        public bool IsModified
        {
            get
            {
                return _isModified;
            }

            set
            {
                // Only a real change raises the event and rewrites the caption, so the repeated
                // IsModified = true calls in the undo paths cost nothing extra.
                if (value != _isModified)
                {
                    _isModified = value;
                    if (IsModifiedChanged != null)
                        IsModifiedChanged(this, EventArgs.Empty);

                    // With item text "Strings.resx", marking modified gives the caption
                    // "Strings.resx *" and saving restores "Strings.resx".
                    if (_itemLink != null)
                        Caption = _itemLink.Text + (value ? " *" : String.Empty);
                }
            }
        }

        /// <summary>
        /// This editor has no design grid; IsGridSupported and SupportsGrid return false, and
        /// callers must check them before touching this property.
        /// </summary>
        public bool IsGridShown
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public bool IsGridSupported { get { return false; } }

        /// <summary>
        /// Cut needs at least one custom string in the selection, because Cut copies and removes
        /// only custom strings.
        /// </summary>
        public bool CanCut(object commandParameter)
        {
            return IsLoaded && AreCustomStringsSelected();
        }

        /// <summary>
        /// A "CELL" parameter needs a valid current cell; any other parameter, including null,
        /// needs at least one selected row.
        /// </summary>
        public bool CanCopy(object commandParameter)
        {
            string type = commandParameter as string;  // ROWS or CELL
            if (type != null)
                switch (type)
                {
                    case "CELL":
                        return IsLoaded && dgProps.CurrentCell.IsValid;
                }

            //selection rows
            return IsLoaded && dgProps.SelectedItems.Count > 0;
        }

        /// <summary>
        /// The editor's own XML format can be pasted with no selection since rows are matched by
        /// name; plain text needs selected rows because it is written into their values.
        /// </summary>
        public bool CanPaste(object commandParameter)
        {
            return Clipboard.ContainsData(LOCEDITOR_ITEMS_LIST) ||
                   (dgProps.SelectedItems.Count > 0 && Clipboard.ContainsText());
        }

        /// <summary>
        /// Maps onto the tab's Title and raises CaptionChanged only when the text differs.
        /// </summary>
        public string Caption
        {
            get { return Title; }
            set
            {
                bool chg = Title != value;
                Title = value;
                if (chg && CaptionChanged != null)
                    CaptionChanged(this, EventArgs.Empty);
            }
        }

        public string CaptionTooltip
        {
            get { return TitleTooltip; }
            set
            {
                bool chg = TitleTooltip != value;
                TitleTooltip = value;
                if (chg && CaptionTooltipChanged != null)
                    CaptionTooltipChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Reads through _itemLink, so ProjectTreeItem must be set before Open or Save use this
        /// path.
        /// </summary>
        public string FilePath { get { return _itemLink.FullPath; } }

        public DocumentType DocumentType
        {
            get { return _itemLink == null ? null : _itemLink.DocumentType; }
        }

        /// <summary>
        /// Setting the item mirrors its text and full path into the tab title and tooltip and gives
        /// the tab its own icon; setting null clears all three.
        /// </summary>
        public ProjectItemFile ProjectTreeItem
        {
            get { return _itemLink; }
            set
            {
                _itemLink = value;
                if (_itemLink != null)
                {
                    Title = _itemLink.Text;
                    TitleTooltip = _itemLink.FullPath;
                    //must clone the icon!
                    var img = new Image();
                    // A new Image element wraps a cloned source, so the tab does not hold the
                    // project item's own icon object.
                    img.BeginInit();
                    img.Source = _itemLink.Icon.Clone();
                    img.EndInit();
                    Icon = img;
                }
                else
                {
                    Title = null;
                    TitleTooltip = null;
                    Icon = null;
                }
            }
        }

        public UndoRedoEngine UndoEngine { get; private set; }

        public bool SupportsGrid { get { return false; } }
        public bool SupportsZoom { get { return false; } }
        public int  Zoom        { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }

        /// <summary>
        /// Schema maps and metadata are not used here: the getter returns null and the setter
        /// discards the value.
        /// </summary>
        public XmlSchemaMap SchemaMap
        {
            get { return null; }
            set { }
        }

        public XmlMetadata Metadata
        {
            get { return null; }
            set { }
        }

        object ITabDocument.Tag
        {
            get { return Tag; }
            set { Tag = value; }
        }

        /// <summary>
        /// Only stores the sandbox, which is later needed for status text, messages, errors and the
        /// parent's properties, so this must run before Open or any status call.
        /// </summary>
        public bool Initialize(IStudioSandbox sandbox)
        {
            _studioSandbox = sandbox;

            return true;
        }

        public bool ProjectActivateItem(ProjectItemBase activatedItem)
        {
            return false;
        }

        /// <summary>
        /// Deleting project items needs no action from this editor, so it always agrees.
        /// </summary>
        public bool ProjectDeleteItem(ProjectItemBase deletedItem)
        {
            return true;
        }

        /// <summary>
        /// The clipboard receives only custom strings (stringsOnly true), then RegisterUndoDelete
        /// removes those same custom strings as one undoable step.
        /// </summary>
        public void Cut(object commandParameter)
        {
            if (CanCut(commandParameter))
            {
                Clipboard.SetData(LOCEDITOR_ITEMS_LIST, ItemsToXml(dgProps.SelectedItems, true));
                RegisterUndoDelete(true);
            }
        }

        public void Copy(object commandParameter)
        {
            if (CanCopy(commandParameter))
            {
                string type = commandParameter as string;  // ROWS or CELL
                if (type != null)
                    switch (type)
                    {
                        case "CELL":
                            object selCell = dgProps.CurrentCell.Item;
                            if (selCell != null)
                            {
                                // The column's SortMemberPath names the row property read by
                                // reflection, with "Value" used when the cell has no column; a
                                // cell in the name column reads "Name" and copies the row's name,
                                // a null value copies an empty string, and an unknown property
                                // leaves the clipboard unchanged.
                                string colName = dgProps.CurrentCell.Column?.SortMemberPath ?? "Value";
                                var propInfo = selCell.GetType().GetProperty(colName);
                                if (propInfo != null)
                                    Clipboard.SetText(propInfo.GetValue(selCell, null)?.ToString() ?? String.Empty);
                            }
                            return;
                    }
                // Row copy keeps non-custom rows too, so pasting them back can replace existing
                // rows with the same name.
                Clipboard.SetData(LOCEDITOR_ITEMS_LIST, ItemsToXml(dgProps.SelectedItems, false));
            }
        }

        public void Paste(object commandParameter)
        {
            if (CanPaste(commandParameter))
            {
                // All paste work, including the choice between the XML format and plain text,
                // happens while the undo action is registered.
                RegisterUndoPaste();
            }
        }

        public bool Save(bool isNew)
        {
            // Syncing first means parent properties removed since the last sync are marked Deleted
            // and so left out of the saved file.
            if (isNew || _isSyncEnabled) //must apply property list sync
                SynchronizePropertyList();  //this marks the document as IsModified

            // PrepareSave omits Deleted rows, so rows marked that way disappear from the file even
            // though they stay in the grid until Refresh.
            PrepareSave().Save(FilePath);
            IsModified = false;
            return true;
        }

        public void Activate()
        {
        }

        public bool Open()
        {
            try
            {
                ResxDocument doc = new ResxDocument();
                doc.Load(FilePath);

                StatedLocalizedProperty prop;

                //append all properties to the grid
                var existingProps = new Dictionary<string, StatedLocalizedProperty>(_propsSource.Count);
                // Every existing row is first marked New and rows found in the file are set back
                // to None, so after the loop New marks rows absent from the file; on a first open
                // the list is empty and this loop does nothing.
                foreach (StatedLocalizedProperty p in _propsSource)
                {
                    existingProps[p.Name] = p;
                    p.State = EPropertyState.New;
                }

                // The name cache and string count are rebuilt from the file contents alone.
                _nameCache.Clear();
                _stringsCount = 0;
                foreach (LocalizedProperty lp in doc.GetValues())
                {
                    if (existingProps.ContainsKey(lp.Name))
                    {
                        prop = existingProps[lp.Name];
                        prop.Value = lp.Value;
                        prop.State = EPropertyState.None;
                    }
                    else
                    {
                        // Rows from the file that are not already listed start with an empty
                        // original value and the file's value as current value.
                        prop = new StatedLocalizedProperty(lp.Name, String.Empty, lp.Value);
                        if (!lp.IsCustomString)
                            prop.State = EPropertyState.Deleted; //property is not localizable, user can't change it

                        // Non-custom rows added here keep their Deleted state, so PrepareSave
                        // leaves them out unless something later changes that state.
                        _propsSource.Add(prop);
                    }
                    
                    // Counted in both branches, so matched and newly added custom strings are both
                    // included.
                    if (prop.IsCustomString)
                        _stringsCount++;

                    _nameCache.Add(lp.Name);
                }

                // The grid's report of changed properties decides whether Refresh is offered right
                // after opening.
                _isSyncEnabled = dgProps.HasChangedProperties();
                ShowStringsCount();
                //NOTE: after the very first sync when the document is opened, properties
                //can go well out of sync (e.g. if there's a huge discrepancy
                //between property names in the parent document and its resource file)
                //It's not recommended to call "SynchronizePropertyList" here
            }
            catch (Exception x)
            {
                // Any failure while loading is shown through the sandbox and reported as false;
                // rows already updated before the failure stay as they are.
                _studioSandbox.ShowException(x);
                return false;
            }

            return true;
        }

        public object GetData()
        {
            // Builds the same document Save would write, without writing it or clearing
            // IsModified.
            return PrepareSave();
        }

        public void OnDesignPropertyChanged(string propertyName, PropertyChange propChange, PropertyChange[] propChanges)
        {}

        public ControlInfoCollection QueryAllControls(ProjectItemBase forItem = null)
        {
            return null;
        }

        public void HilightControl(ControlInfo controlInfo)
        {
        }

        public void ShowStatusInfo()
        {
            // The current item is saved and put back because SynchronizePropertyList rebinds the
            // grid to a new view, which would otherwise lose the current row.
            var itemSelection = dgProps.CurrentItem;
            SynchronizePropertyList();
            dgProps.CurrentItem = itemSelection;
            ShowPropertiesCount();
            ShowStringsCount();
        }

        public void UpdateTools(ToolBar[] tools, bool isActivating)
        {
        }

        public bool OnCustomCommand(String command, Object parameter, ProjectItemBase projectItem)
        {
            return false;
        }

        #endregion

        #region File commands

        /// <summary>
        /// Only the open-folder and copy-path commands are handled, and only when the linked item
        /// has a non-empty path.
        /// </summary>
        public override bool CanExecuteFileCommand(ICommand command, object commandParameter)
        {
            if (command == DocumentPane.OpenFolderCommand || command == DocumentPane.CopyFullPathCommand)
                return !String.IsNullOrEmpty(_itemLink?.FullPath);

            return false;
        }

        public override void ExecuteFileCommand(ICommand command, object commandParameter)
        {
            if (CanExecuteFileCommand(command, commandParameter))
            {
                if (command == DocumentPane.OpenFolderCommand)
                {
                    // The folder path is wrapped in quotes so a path with spaces reaches the shell
                    // as one argument.
                    Process.Start(new ProcessStartInfo("explorer.exe", "\"" + Path.GetDirectoryName(_itemLink.FullPath) + "\""));
                    return;
                }

                if (command == DocumentPane.CopyFullPathCommand)
                    Clipboard.SetText(_itemLink.FullPath);
            }
        }

        #endregion

        #region Undo/Redo

        /// <summary>
        /// Puts the handlers in different slots of the undo action: with skipDo the first handler
        /// slot is left null and the do/redo pair goes to the last slot, which is used for changes
        /// the grid has already made; otherwise the pair goes first.
        /// </summary>
        private void RegisterUndo(string actionName, bool skipDo,
                                  UndoRedoActionHandler doRedoHandler,
                                  UndoRedoData doRedoData,
                                  UndoRedoActionHandler undoHandler,
                                  UndoRedoData undoData)
        {
            if (skipDo)
                UndoEngine.Do(new UndoRedoAction(actionName, null, null, undoHandler, undoData, doRedoHandler, doRedoData));
            else
                UndoEngine.Do(new UndoRedoAction(actionName, doRedoHandler, doRedoData, undoHandler, undoData, null, null));
        }

        /// <summary>
        /// Presets non-custom rows by copying OriginalValue into Value: the do data holds the
        /// originals and the undo data the current values, and both are applied by OnUndoSetValues.
        /// A row with original "OK" and value "" becomes "OK", and undo makes it "" again.
        /// </summary>
        private void RegisterUndoPresetValues(IList iList, bool emptyOnly)
        {
            string firstName = null;
            var origValues = new UndoPropsDictionary();
            var presetValues = new UndoPropsDictionary();

            foreach (var item in iList)
            {
                var prop = item as LocalizedProperty;
                if (prop == null || prop.IsCustomString)
                    continue;

                // With emptyOnly, only rows whose value is null or empty are recorded; otherwise
                // every non-custom row is.
                if (!emptyOnly || String.IsNullOrEmpty(prop.Value))
                {
                    origValues[prop] = prop.OriginalValue;
                    presetValues[prop] = prop.Value;
                }
                if (firstName == null)
                    firstName = prop.Name;
            }

            // Nothing is registered when no row qualified, so an empty preset leaves no undo
            // entry.
            if (origValues.Count > 0)
            {
                string message = (origValues.Count > 1) ? LocMessages.UndoPreset : String.Format(LocMessages.UndoPreset1, firstName);
                RegisterUndo(message, false,
                             OnUndoSetValues, new UndoRedoData(origValues),
                             OnUndoSetValues, new UndoRedoData(presetValues));
            }
        }

        /// <summary>
        /// A null list means the grid's current row only.
        /// </summary>
        private void RegisterUndoSetValues(IList properties, string newValue)
        {
            if (properties == null)
            {
                if (dgProps.CurrentItem == null)
                    return;  //user clicked an empty slot at the end of the grid
                properties = new LocalizedProperty[] { CurrentProperty };
            }

            string firstName = null;
            var origValues = new UndoPropsDictionary();

            foreach (var item in properties)
            {
                var prop = item as LocalizedProperty;
                if (prop == null) continue;

                // Each row's current value is stored for undo while the single new value goes to
                // all of them; pasting "Yes" onto three rows records their three old values and
                // sets all three to "Yes".
                origValues[prop] = prop.Value;
                if (firstName == null)
                    firstName = prop.Name;
            }

            if (origValues.Count > 0)
            {
                // The singular message is chosen from the count of the input list, the plural one
                // shows the count of rows actually recorded.
                string message = (properties.Count == 1) ? String.Format(LocMessages.UndoSetValue1, firstName) : String.Format(LocMessages.UndoSetValues, origValues.Count);
                RegisterUndo(message, false,
                             OnDoRedoSetValues, new UndoRedoData(origValues, newValue),
                             OnUndoSetValues, new UndoRedoData(origValues));
            }
        }

        /// <summary>
        /// Writes the one new value into every recorded row, then restores the modified flag
        /// carried by the undo data.
        /// </summary>
        private void OnDoRedoSetValues(UndoRedoData data)
        {
            var origValues = data[0] as UndoPropsDictionary;
            string newValue = (string)data[1];

            foreach (var prop in origValues.Keys)
            {
                prop.Value = newValue;
            }
            IsModified = data.IsModified;
        }

        /// <summary>
        /// Writes each stored value back into its row; it serves as undo for value changes and also
        /// as both handlers of a preset.
        /// </summary>
        public void OnUndoSetValues(UndoRedoData data)
        {
            var origValues = (UndoPropsDictionary)data[0];
            foreach (var item in origValues)
            {
                item.Key.Value = item.Value;
            }
            IsModified = data.IsModified;
        }

        /// <summary>
        /// Rows are keyed by their index in _propsSource at the time of deletion, so an undo can
        /// put them back in the same places.
        /// </summary>
        private void RegisterUndoDelete(bool isCut)
        {
            //gather all selected properties
            var props = new Dictionary<int, LocalizedProperty>();
            foreach (var item in dgProps.SelectedItems)
            {
                var prop = item as LocalizedProperty;
                // Non-custom rows in the selection are skipped, so deleting a mix removes only its
                // custom strings.
                if (prop != null && prop.IsCustomString)
                {
                    int indx = _propsSource.IndexOf(prop);
                    props[indx] = prop;
                }
            }

            if (props.Count == 0)
                return;  //allow to delete only custom strings

            string message;
            if (props.Count == 1)
                message = String.Format((isCut ? LocMessages.UndoCut1 : LocMessages.UndoDeleteStr1), props.Values.ElementAt(0).Name);
            else
                message = String.Format((isCut ? LocMessages.UndoCut : LocMessages.UndoDeleteStr), props.Count);

            RegisterUndo(message, false,
                         OnDoRedoDelete, new UndoRedoData(props),
                         OnUndoRedoUndelete, new UndoRedoData(props));
            // Set after registration because the do handler restores the flag held in the undo
            // data.
            IsModified = true;
        }

        private void OnDoRedoDelete(UndoRedoData data)
        {
            var props = (Dictionary<int, LocalizedProperty>)data[0];
            foreach (var prop in props.Values)
            {
                _propsSource.Remove(prop);
                _nameCache.Remove(prop.Name);
                // Only custom strings are collected by RegisterUndoDelete, and this check keeps
                // _stringsCount matching what is removed.
                if (prop.IsCustomString)
                    _stringsCount--;
            }
            ShowStringsCount();
            IsModified = data.IsModified;
        }

        private void OnUndoRedoUndelete(UndoRedoData data)
        {
            var props = (Dictionary<int, LocalizedProperty>)data[0];
            LocalizedProperty prop;
            // Inserting in ascending index order rebuilds the original layout: if rows 2 and 5
            // were deleted, inserting at 2 first shifts later rows back so that 5 is correct
            // again, while inserting at 5 first would land one row too early.
            foreach (int indx in props.Keys.OrderBy(i => i))
            {
                prop = props[indx];
                _propsSource.Insert(indx, prop);
                _nameCache.Add(prop.Name);
                // Restored rows are added to the selection so the user sees what returned.
                dgProps.SelectedItems.Add(prop);
                if (prop.IsCustomString)
                    _stringsCount++;
            }
            ShowStringsCount();
            IsModified = data.IsModified;
        }

        /// <summary>
        /// Called while the grid is committing, before the row has the new value, so the row's
        /// current name or value read here becomes the undo data and the new text the redo data.
        /// </summary>
        private void RegisterUndoEdit(LocalizedProperty prop, string newValue, bool isName)
        {
            RegisterUndo(String.Format((isName ? LocMessages.UndoEditName : LocMessages.UndoEditValue), prop.Name), true, //skip Do (editing itself)
                         OnUndoRedoEdit, new UndoRedoData(prop, newValue, isName),
                         OnUndoRedoEdit, new UndoRedoData(prop, (isName ? prop.Name : prop.Value), isName));
            IsModified = true;
        }

        /// <summary>
        /// The third data item selects whether the stored text is written to the name or the value,
        /// and the same handler serves undo and redo.
        /// </summary>
        private void OnUndoRedoEdit(UndoRedoData data)
        {
            var prop = data[0] as LocalizedProperty;
            bool isName = (bool)data[2];
            if (prop != null)
            {
                if (isName)
                    prop.Name = (string)data[1];
                else
                    prop.Value = (string)data[1];
            }
            IsModified = data.IsModified;
        }

        private void RegisterUndoPaste()
        {
            //NOTE: undoing paste must take into account replaced values.
            //This is why members of the undo/redo data are of custom type, CopyPasteUndoData
            if (Clipboard.ContainsData(LOCEDITOR_ITEMS_LIST))
            {
                string xml = Clipboard.GetData(LOCEDITOR_ITEMS_LIST) as string;
                if (!String.IsNullOrWhiteSpace(xml))
                {
                    // XmlToItems throws on malformed XML, and that exception passes up through
                    // Paste.
                    List<LocalizedProperty> props = XmlToItems(xml);
                    if (props.Count > 0)
                    {
                        List<CopyPasteUndoData> undoData = new List<CopyPasteUndoData>();
                        foreach (var lp in props)
                        {
                            // Clipboard rows are matched by exact name: a match becomes a Replace
                            // of the whole row object, an unmatched custom string becomes an Add,
                            // and any other unmatched row is dropped.
                            LocalizedProperty origProp = _propsSource.FirstOrDefault(p => p.Name == lp.Name);
                            if (origProp != null)
                            {
                                undoData.Add(new CopyPasteUndoData(CopyPasteUndoAction.Replace, origProp, lp));
                            }
                            else if (lp.IsCustomString) //only custom strings may be added to the list
                            {
                                undoData.Add(new CopyPasteUndoData(CopyPasteUndoAction.Add, null, lp));
                            }
                            //all other property items are ignored
                        }

                        // More than one entry gives the plural message with the count; otherwise
                        // the message names the first clipboard item.
                        string message = (undoData.Count > 1) ? String.Format(LocMessages.UndoPaste, undoData.Count) : String.Format(LocMessages.UndoPaste1, props[0].Name);
                        RegisterUndo(message, false,
                             OnDoRedoPaste, new UndoRedoData(undoData),
                             OnUndoPaste, new UndoRedoData(undoData));
                    }

                    IsModified = true;
                }
            }
            else if (Clipboard.ContainsText())  //paste text values into "Value" column
            {
                // Plain text goes into the Value of every selected row as one undoable change.
                RegisterUndoSetValues(dgProps.SelectedItems, Clipboard.GetText());
                IsModified = true;
            }

            IsModified = true;
        }

        /// <summary>
        /// Replaced rows are removed and each pasted row is appended; the list is then sorted by
        /// name and the pasted rows become the selection.
        /// </summary>
        private void OnDoRedoPaste(UndoRedoData data)  //either in original paste or in Redo
        {
            var undoData = data[0] as IList<CopyPasteUndoData>;

            foreach (var cpd in undoData)
            {
                if (cpd.OrigProp != null)  //replace
                {
                    // XmlToItems creates rows with a null original value, so the replaced row's
                    // original is carried over here.
                    cpd.NewProp.OriginalValue = cpd.OrigProp.OriginalValue; //restore original value after undo
                    _propsSource.Remove(cpd.OrigProp);
                }
                else if (cpd.NewProp.IsCustomString)  //add custom string
                {
                    // Only added entries grow the name cache and string count; a replacement keeps
                    // the same name.
                    _nameCache.Add(cpd.NewProp.Name);
                    _stringsCount++;
                }

                _propsSource.Add(cpd.NewProp);
            }
            _propsSource.SortByName(inverseSort: false);

            dgProps.SelectedItems.Clear();
            foreach (var cpd in undoData)
            {
                dgProps.SelectedItems.Add(cpd.NewProp);
            }
        }

        /// <summary>
        /// Removes each pasted row, puts back any row it replaced, reverses the cache and count
        /// changes for added strings, re-sorts, and selects the restored rows.
        /// </summary>
        private void OnUndoPaste(UndoRedoData data)
        {
            var undoData = data[0] as IList<CopyPasteUndoData>;

            foreach (var cpd in undoData)
            {
                _propsSource.Remove(cpd.NewProp);
                if (cpd.OrigProp != null)  //replace
                {
                    _propsSource.Add(cpd.OrigProp); //restore original property
                }
                else if (cpd.NewProp.IsCustomString)  //add custom string
                {
                    _nameCache.Remove(cpd.NewProp.Name);
                    _stringsCount--;
                }
            }
            _propsSource.SortByName(inverseSort: false);

            dgProps.SelectedItems.Clear();
            foreach (var cpd in undoData)
            {
                if (cpd.OrigProp != null)  //replace
                {
                    dgProps.SelectedItems.Add(cpd.OrigProp);
                }
            }
        }

        /// <summary>
        /// Called from dgProps_CellEditEnding once a new row's name is committed, when the row is
        /// already in _propsSource, the name cache and the string count.
        /// </summary>
        private void RegisterNewString(LocalizedProperty prop)
        {
            //note: the string has already been added to the collection
            RegisterUndo(string.Format(LocMessages.UndoNewProp, prop.Name), true,  //skip "Do"
                         OnUndoRedoNewProp, new UndoRedoData(prop, false),
                         OnUndoRedoNewProp, new UndoRedoData(prop, true));
            IsModified = true;
        }

        private void OnUndoRedoNewProp(UndoRedoData data)
        {
            var prop = data[0] as LocalizedProperty;
            bool fromUndo = (bool)data[1];

            if (prop != null)
            {
                if (fromUndo)
                {
                    // Undo removes the row, frees its name and lowers the count, undoing what
                    // NewString and the name commit did.
                    _propsSource.Remove(prop);
                    _nameCache.Remove(prop.Name);
                    _stringsCount--;
                }
                else
                {
                    _propsSource.Add(prop);
                    _nameCache.Add(prop.Name);
                    _stringsCount++;
                    // Selecting at Input priority through the Dispatcher lets the grid process the
                    // re-added row before it is selected.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        dgProps.SelectedItem = prop;  //makes sure it's always visible
                    }), System.Windows.Threading.DispatcherPriority.Input);
                }
                ShowStringsCount();
            }

            IsModified = data.IsModified;
        }

        #endregion

        #region Filter

        /// <summary>
        /// Case-insensitive substring match on name, value or original value; "ok" matches a row
        /// named "Cancel" whose value is "OK". Empty filter text removes filtering.
        /// </summary>
        private void FilterProperties()
        {
            string filter = txtFilter.Text;

            if (String.IsNullOrEmpty(filter))
            {
                _propsView.Filter = null;
                return;
            }

            // The filter text is captured when this runs, so further typing has no effect until
            // the filter is applied again.
            _propsView.Filter = o =>
            {
                var lp = o as LocalizedProperty;
                return (lp.Name != null && lp.Name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) != -1 ||
                        lp.Value != null && lp.Value.IndexOf(filter, StringComparison.OrdinalIgnoreCase) != -1 ||
                        lp.OriginalValue != null && lp.OriginalValue.IndexOf(filter, StringComparison.OrdinalIgnoreCase) != -1);
            };
        }

        #endregion

        #region props & strings count

        /// <summary>
        /// Non-custom rows are total rows minus custom strings: 40 rows with 6 strings show 34;
        /// rows marked Deleted count until FinishSynchronization removes them.
        /// </summary>
        private void ShowPropertiesCount()
        {
            _studioSandbox.SetStatusText(EStatusItem.First,
                                           String.Format(Calrerix.Studio.Properties.Resources.StrLocalizePropsCount, _propsSource.Count - _stringsCount), false);
        }

        private void ShowStringsCount()
        {
            _studioSandbox.SetStatusText(EStatusItem.Second,
                                         string.Format(Calrerix.Studio.Properties.Resources.StrLocalizeStringsCount, _stringsCount), false);
        }

        #endregion

        #region Sync properties

        //Prepare all changed properties for saving (mark new/deleted ones etc.)
        private ResxDocument PrepareSave()
        {
            // Every row not marked Deleted is written, custom strings included; New and Changed
            // rows are saved like any other.
            var props = new List<LocalizedProperty>();
            //first go through all properties in the grid
            foreach (StatedLocalizedProperty p in _propsSource)
            {
                if (p.State != EPropertyState.Deleted)
                    props.Add(p);
            }

            ResxDocument doc = new ResxDocument();
            doc.SetValues(props);

            return doc;
        }

        //Synchronize properties with the main document; perform in-memory sync only, don't save or update grid
        private void SynchronizePropertyList()
        {
            // Without a parent item that has a virtual parent editor nothing is merged, and the
            // grid is not rebound either.
            if (_itemLink == null || _itemLink.ParentItem == null || !_itemLink.HasVirtualParentEditor())
                return;

            bool chg = false;  //true if anything has changed
            // Each parent property is wrapped in a new StatedLocalizedProperty keyed by name; a
            // repeated name keeps the last one.
            LocalizableProperty[] parentProps = _studioSandbox.GetLocalizableProperties(_itemLink.ParentItem);  //original
            var parentDict = new Dictionary<string, StatedLocalizedProperty>(parentProps.Length);
            foreach (var lp in parentProps)
            {
                parentDict[lp.Name] = new StatedLocalizedProperty(lp);
            }

            // Matched names are removed from this map as the merge goes on, leaving only rows the
            // parent no longer has.
            var dict = new Dictionary<string, StatedLocalizedProperty>(_propsSource.Count);
            foreach (StatedLocalizedProperty prop in _propsSource)
            {
                dict[prop.Name] = prop;
            }
            
            //merge changes into the property list
            foreach (var pname in parentDict.Keys)
            {
                StatedLocalizedProperty prop;
                if (dict.ContainsKey(pname))  //not new
                {
                    prop = dict[pname];
                    // The existing row is refreshed from the parent's version, and a Changed state
                    // afterwards counts as a difference.
                    prop.Refresh(parentDict[pname]);
                    if (prop.State == EPropertyState.Changed)
                        chg = true;

                    dict.Remove(pname);
                }
                else //new property
                {
                    _propsSource.Add(parentDict[pname]);
                    // The state is set after adding; on the first sync new rows get None so a
                    // freshly opened document does not show everything as new.
                    parentDict[pname].State = (_firstTimeSync) ? EPropertyState.None : EPropertyState.New;
                    chg = true;
                }
            }

            // Rows left over are missing from the parent; non-custom ones are marked Deleted while
            // custom strings stay as they are.
            foreach (var prop in dict.Values)  //deleted ones
            {
                if (!prop.IsCustomString)  // custom strings not to be deleted
                {
                    prop.State = EPropertyState.Deleted;  //deleted
                    chg = true;
                }
            }

            // A fresh view is created each time, so a filter set on the previous view does not
            // carry over.
            _propsView = new ListCollectionView(_propsSource);
            dgProps.ItemsSource = _propsView;

            if (_firstTimeSync)
            {
                _propsSource.SortByName(inverseSort: false);
            }

            // Reflects only this pass, so a later sync with no differences turns Refresh off
            // again.
            _isSyncEnabled = chg;
            _firstTimeSync = false;
        }

        //Finish synchronization after grid update.  The grid update must
        //be made before!
        private void FinishSynchronization()
        {
            //remove deleted items; others stay, but their state is changed to none
            bool chg = false;
            // Walking backwards keeps RemoveAt from shifting rows that have not been visited yet.
            for (int i = _propsSource.Count - 1; i >= 0; i--)
            {
                var prop = _propsSource[i] as StatedLocalizedProperty;
                switch (prop.State)
                {
                    case EPropertyState.Changed:
                    case EPropertyState.New:
                        prop.State = EPropertyState.None;
                        chg = true;
                        break;
                    case EPropertyState.Deleted:
                        _propsSource.RemoveAt(i);
                        chg = true;
                        break;
                }
            }

            ShowPropertiesCount();
            if (chg)
                IsModified = true;
            // Cleared unconditionally, so Refresh stays disabled until the next sync finds
            // differences.
            _isSyncEnabled = false;
        }

        #endregion

        #region New String

        /// <summary>
        /// Adds a new custom string and starts editing its name; CommitEdit failing means the
        /// current edit could not be finished, so nothing is added.
        /// </summary>
        private void NewString()
        {
            if (!dgProps.CommitEdit())
                return;  //user still editing the current string; only 1 can be edited at any time

            var prop = new StatedLocalizedProperty();
            prop.State = EPropertyState.New;
            // The cache supplies a name from the "$String" prefix and a starting number, and the
            // name is then released so that committing it in dgProps_CellEditEnding adds it back
            // like any new name.
            prop.Name = _nameCache.New("$String", 1u);
            _nameCache.Remove(prop.Name); //allow name to be changed
            // The row keeps state New until its name is committed, which is what makes
            // dgProps_CellEditEnding register it as a new string rather than as a rename.
            _propsSource.Add(prop);
            int indx = _propsSource.IndexOf(prop);
            _stringsCount++;
            ShowStringsCount();

            //activate the name cell and begin editing string's name
            //NOTE: it's necessary to delay this action using Dispatcher - I can't figure out why!
            Dispatcher.Invoke(new Action(() =>
            {
                // Selects the row, focuses the grid, makes the first column the current cell and
                // starts editing, so the name commit goes through dgProps_CellEditEnding.
                dgProps.SelectedValue = prop;  //name cell
                dgProps.Focus();
                dgProps.CurrentCell = new DataGridCellInfo(prop, dgProps.Columns[0]);
                dgProps.BeginEdit();
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Casts each selected item to LocalizedProperty and reports true as soon as one is a
        /// custom string.
        /// </summary>
        private bool AreCustomStringsSelected()
        {
            if (dgProps.SelectedItems.Count <= 0)
                return false;

            foreach (var item in dgProps.SelectedItems)
            {
                if (((LocalizedProperty)item).IsCustomString)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Only non-custom rows count; a null column name accepts any cell of such a row, otherwise
        /// the current column's SortMemberPath must match.
        /// </summary>
        private bool IsPropertyCellSelected(string columnName)
        {
            var prop = dgProps.CurrentItem as StatedLocalizedProperty;
            if (prop != null && !prop.IsCustomString)
                if (columnName == null)
                {
                    return true;
                }
                else
                {
                    if (dgProps.CurrentCell.Column != null)
                        return dgProps.CurrentCell.Column.SortMemberPath == columnName;
                }

            return false;
        }

        /// <summary>
        /// Shift+Enter inserts a line break at the caret, replacing any selection; plain Enter is
        /// left to the grid, which commits the edit.
        /// </summary>
        private void OnEditBoxKeyDown(object sender, KeyEventArgs e)
        {
            var tb = (TextBox)sender;
            if (tb != null && e.Key == Key.Return && e.KeyboardDevice.Modifiers == ModifierKeys.Shift)  //insert a carriage return
            {
                tb.SelectedText = Environment.NewLine;
                tb.SelectionLength = 0;
                // After the selection is replaced it is collapsed and the caret moved past the
                // inserted text, two characters for the Windows "\r\n".
                tb.SelectionStart += Environment.NewLine.Length;
                e.Handled = true;
            }
        }

        #endregion

        #region xml serialization

        /// <summary>
        /// Writes one element per row with the value as its content and the name as an attribute;
        /// stringsOnly limits output to custom strings.
        /// </summary>
        private string ItemsToXml(IList items, bool stringsOnly)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.AddElement(LOCEDITOR_ITEMS_XROOT);
            foreach (LocalizedProperty item in items)
            {
                if (!stringsOnly || item.IsCustomString)
                {
                    XmlElement element = root.AddElementValue(LOCEDITOR_ITEM, item.Value);
                    element.SetAttribute(LOCEDITOR_NAMEATTR, item.Name);
                }
            }
            return doc.OuterXml;
        }

        private List<LocalizedProperty> XmlToItems(string xml)
        {
            var items = new List<LocalizedProperty>();
            XmlDocument doc = new XmlDocument();
            // With no resolver, loading the clipboard XML does not fetch any external resource.
            doc.XmlResolver = null;
            doc.LoadXml(xml);
            XmlElement root = doc.DocumentElement;
            StatedLocalizedProperty prop;

            // Only direct children with the item element name are read; each becomes a row with a
            // null original value.
            foreach (XmlElement child in root.SelectNodes(LOCEDITOR_ITEM))
            {
                prop = new StatedLocalizedProperty(child.GetAttribute(LOCEDITOR_NAMEATTR), null, child.InnerText);
                items.Add(prop);
            }

            return items;
        }

        #endregion

        #region Misc

        /// <summary>
        /// Walks up from this item and returns the first file ancestor, stopping with null at a
        /// folder; a resx nested under a form file gives that file, one directly in a folder gives
        /// null.
        /// </summary>
        private ProjectItemFile GetParentFileItem()
        {
            var parent = ProjectTreeItem.ParentItem;
            while (parent != null)
            {
                var file = parent as ProjectItemFile;
                if (file != null)
                    return file;

                if (parent is ProjectItemFolder)
                    return null;
                parent = parent.ParentItem;
            }
            return null;
        }

        #endregion

        #region UI event handlers - Toolbar

        private void Preset_Click(object sender, RoutedEventArgs e)
        {
            // Presets only the selected rows.
            RegisterUndoPresetValues(dgProps.SelectedItems, false);
            e.Handled = true;
        }

        private void PresetEmpty_Click(object sender, RoutedEventArgs e)
        {
            // Uses the grid's Items, which follow the current view and filter, and fills only rows
            // with empty values.
            RegisterUndoPresetValues(dgProps.Items, true);
            e.Handled = true;
        }

        private void PresetAll_Click(object sender, RoutedEventArgs e)
        {
            // Presets every row visible through the current view, overwriting existing values.
            RegisterUndoPresetValues(dgProps.Items, false);
            e.Handled = true;
        }

        private void Delete_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RegisterUndoDelete(isCut: false);
            e.Handled = true;
        }

        private void Delete_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled with any selection, although RegisterUndoDelete removes only custom strings.
            e.CanExecute = dgProps.SelectedItems.Count > 0;
            e.Handled = true;
        }

        private void Refresh_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Applies the pending sync: Deleted rows go and the other states are cleared.
            FinishSynchronization();
            e.Handled = true;
        }

        private void Refresh_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Refresh is offered only while the last sync found differences.
            e.CanExecute = _isSyncEnabled;
            e.Handled = true;
        }

        private void NewProp_Click(object sender, RoutedEventArgs e)
        {
            NewString();
            e.Handled = true;
        }

        #endregion

        #region UI event handlers - Grid

        private void dgProps_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // The name column is locked by default and opened only for custom strings.
            if (e.Column.SortMemberPath == LOCEDITOR_NAMEATTR)  //name column
            {
                e.Cancel = true;  //no editing for the name

                var prop = e.Row.DataContext as LocalizedProperty;
                if (prop != null && prop.IsCustomString)
                    e.Cancel = false;  // user can change the name only if property is custom
            }
        }

        private void dgProps_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // A cancelled edit changes nothing and registers no undo.
            if (e.EditAction == DataGridEditAction.Commit) //user committed the edit, not cancelled
            {
                var prop = e.Row.DataContext as StatedLocalizedProperty;
                if (prop != null)
                {
                    string val = ((TextBox)e.EditingElement).Text;  //does not contain new value yet!
                    if (e.Column.SortMemberPath == LOCEDITOR_NAMEATTR)  //name
                    {
                        // Names must start with "$": typing "Title" becomes "$Title", and writing
                        // it back to the box makes the commit store the prefixed name.
                        if (!val.StartsWith("$"))
                        {
                            val = "$" + val;
                            ((TextBox)e.EditingElement).Text = val;  //this will be commited in a second!
                        }

                        //check for duplication by name - must always be unique
                        if (!String.Equals(val, prop.Name, StringComparison.OrdinalIgnoreCase) && _nameCache.Exists(val))
                        {
                            _studioSandbox.ShowMessage("String already exists!", "String name", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            e.Cancel = true;
                            return;
                        }
                        else if (val != prop.Name || prop.State == EPropertyState.New)
                        {
                            if (prop.State != EPropertyState.New)
                                _nameCache.Remove(prop.Name);
                            _nameCache.Add(val);
                        }

                        // A new row is registered once as an added string and becomes None, so
                        // later renames of it go through RegisterUndoEdit.
                        if (prop.State == EPropertyState.New)  //only register the Add string action
                        {
                            prop.State = EPropertyState.None;
                            //capture name and register undo for adding new string
                            RegisterNewString(prop);
                        }
                        else if (prop.Name != val)  //name actually changed
                            RegisterUndoEdit(prop, val, true);
                    }
                    else if (prop.Value != val)  //value
                        RegisterUndoEdit(prop, val, false);
                }
            }
        }

        private void dgProps_KeyDown(object sender, KeyEventArgs e)
        {
            // The Delete key follows the same path as the Delete command, removing only custom
            // strings from the selection.
            if (e.Key == Key.Delete)
            {
                RegisterUndoDelete(isCut: false);
                e.Handled = true;
            }
        }

        private void dgProps_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The preset button is enabled only when the loaded grid has selected cells.
            bool hasSel = dgProps.IsLoaded && dgProps.SelectedCells.Count > 0;
            e.Handled = true;
            btnPreSet.IsEnabled = hasSel;
        }

        private void Filter_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            FilterProperties();
            e.Handled = true;
        }

        private void ClearFilter_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Clearing the text and reapplying removes the view's filter.
            txtFilter.Text = "";
            FilterProperties();
            e.Handled = true;
        }

        #endregion

        #region UI event handlers - Filter

        private void Filter_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the filter box applies the filter, since typing alone does not.
            if (e.Key == Key.Return | e.Key == Key.Return)
            {
                FilterProperties();
                e.Handled = true;
            }
        }

        #endregion

        #region UI event handlers - commands

        private void CommandRedirect_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Routes the command to the parent file's editor after activating that document; with
            // no file parent the command does nothing.
            var parent = GetParentFileItem();
            if (parent != null)
            {
                _studioSandbox.SetDocumentActive(parent);
                ((RoutedCommand)e.Command).Execute(e.Parameter, (IInputElement)parent.Editor);
            }
        }

        #endregion
    }
}
