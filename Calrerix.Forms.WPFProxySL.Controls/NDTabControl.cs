/*
 * A TabControl for design time in which each tab's content is a Grid whose first child is the
 * designer panel that holds the tab's controls. That panel is a Canvas by default, or the type
 * passed to InitDesign. Tabs are inserted, deleted and selected through the Eventless helpers,
 * which wrap each change in the designer's BeginPropsUpdate and EndPropsUpdate calls, renumber
 * headers as "Tab #n" and report outline changes. NewTab and DeleteSelectedTab also record undo
 * data, which Undo and Redo replay. For saving, CreateSerializedObject returns a plain TabControl
 * that ConfigureForSave fills with cloned controls and string headers, and ConfigureFromLoad moves
 * controls from a loaded TabControl back into new design tabs. Designer calls are skipped while
 * _formDesigner is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Calrerix.Controls.Design;

namespace Calrerix.Forms.Silverlight.Controls {
    /// <summary>
    /// TabControl that allows adding/deleting tabs at design time, while preventing
    /// direct Item manipulation.
    /// </summary>
    public class NDTabControl : TabControl, IDesignControlsContainer, IDesignCustomControl {

        /// <summary>
        /// Stays null until one of the InitDesign overloads runs. Until then no undo is recorded
        /// and no outline or adorner updates are sent.
        /// </summary>
        private IDesignFormContainer _formDesigner;
        /// <summary>
        /// Activator uses this type to create each tab's panel, so it must be a Panel type with a
        /// parameterless constructor.
        /// </summary>
        private Type _designerLayerType;

        /// <summary>
        /// The container for controls in the currently selected Tab
        /// </summary>
        private Panel SelectedPanel {
            get { return GetActiveDesignerLayer(); }
        }

        public NDTabControl() {
            Background = Brushes.Transparent;
            Padding = new Thickness(0);
            // The tab strip is placed at the bottom, and ConfigureForSave copies that placement to
            // the saved control.
            TabStripPlacement = Dock.Bottom;
            _designerLayerType = typeof(Canvas);
        }

        #region Public Methods

        #region Control adding/deleting Methods

        /// <summary>
        /// Create and add a new tab, register it with the tracker & undo subsystem
        /// </summary>
        public TabItem NewTab() {
            TabItem newTab = CreateTab(false, null);
            // An index of -1 appends the tab, and the insert also selects it and renumbers every
            // header.
            InsertTabEventless(-1, newTab);
            RegisterUndoNewTab(newTab);
            return newTab;
        }

        public TabItem DeleteSelectedTab() {
            // The last remaining tab is never deleted, so the control always keeps at least one
            // design layer. In that case, or with nothing selected, the method returns null.
            if (Items.Count > 1) {
                if (SelectedItem != null) {
                    // The index is read before deletion so that Undo can put the tab back in the
                    // same position.
                    int index = SelectedIndex;
                    TabItem tab = SelectedItem as TabItem;
                    DeleteTabEventless(tab);
                    RegisterUndoDelTab(index, tab);
                    return tab;
                }
            }
            return null;
        }

        #endregion

        #region Tracker Undo Support

        private void RegisterUndoDelTab(int index, TabItem tab) {
            // Undo is recorded only for a loaded control that has a designer. The same array
            // serves as undo and redo data, holding the tab at [0] and its old index at [1].
            if (IsLoaded && _formDesigner != null) {
                string frendlyText = "Delete " + ((TextBlock)tab.Header).Text + " on TabControl \"" + Name + "\"";
                object[] undoData = new object[] { tab, index };

                _formDesigner.RegisterUndoAction(
                    this, frendlyText, TabControlUndoAction.DeleteTab, undoData, undoData);
            }
        }

        private void RegisterUndoNewTab(TabItem tab) {
            if (IsLoaded && _formDesigner != null) {
                // This runs after insertion, so IndexOf + 1 is the tab's shown number. For
                // example, a tab appended as the third tab gives "Add Tab #3".
                string frendlyText = string.Format("Add Tab #{0} on TabControl \"{1}\"", Items.IndexOf(tab) + 1, Name);
                object[] undoData = new object[] { tab };

                _formDesigner.RegisterUndoAction(
                    this, frendlyText, TabControlUndoAction.NewTab, undoData, undoData);
            }
        }

        #endregion
        #endregion

        #region IDesignControlsContainer Members

        /// <summary>
        /// Add the control to the current tab.
        /// Return the position selected.
        /// </summary>
        public int AddControl(FrameworkElement control, int childIndex = -1) {
            // A tab is created first if needed, so a control added to an empty TabControl still
            // has a panel to go into.
            EnsureTabExists();
            int newIdx = -1;
            // add control to the currently active tab, provided a tab exists.
            Panel panel = SelectedPanel;
            if (panel != null) {
                // -1 appends and returns the index reported by Add. Any other value inserts at
                // that index and returns it. -1 is returned when nothing is selected.
                if (childIndex == -1) {
                    newIdx = panel.Children.Add(control);
                }
                else {
                    panel.Children.Insert(childIndex, control);
                    newIdx = childIndex;
                }
            }

            return newIdx;
        }

        /// <summary>
        /// Called by tracker when we're ready to be init the design session
        /// </summary>
        public void InitDesign(IDesignFormContainer formDesigner, Type designLayerType) {
            // The layer type is set before EnsureTabExists so that a first tab made here uses it.
            // The designer is set afterwards, so that tab produces no undo entry and no outline
            // report.
            _designerLayerType = designLayerType;
            EnsureTabExists();
            _formDesigner = formDesigner;
        }
        public void InitDesign(IDesignFormContainer formDesigner) {
            _formDesigner = formDesigner;
        }

        public int RemoveControl(FrameworkElement control) {
            int newIdx = -1;
            // Only the direct children of each tab's panel are searched. If the control is found
            // in more than one tab, the index from the last one is returned. -1 means it was not
            // found.
            foreach (TabItem tab in Items) {
                Panel tabPanel = GetTabDesignPanel(tab);
                if (tabPanel.Children.Contains(control)) {
                    newIdx = tabPanel.Children.IndexOf(control);
                    tabPanel.Children.RemoveAt(newIdx);
                }
            }
            return newIdx;
        }

        /// <summary>
        /// Selects the TabItem containing the given FrameworkElement
        /// </summary>
        public void ActivateLayerWith(FrameworkElement element) {
            foreach (TabItem tab in Items) {
                // The first tab whose panel enumeration contains the element is selected, and that
                // selection then refreshes adorners through OnSelectionChanged.
                if (GetTabDesignPanel(tab).EnumerateElements(false, false, null).Contains(element)) {
                    SelectedItem = tab;
                    break;
                }
            }
        }
        public IEnumerable<AdornerDecorator> GetAllDecoratorLayers() {
            return null;
        }
        public IEnumerable<Panel> GetAllDesignerLayers() {
            // One panel is yielded per tab in tab order, and the panels are read lazily as the
            // caller enumerates.
            foreach (TabItem tab in Items) {
                yield return GetTabDesignPanel(tab);
            }
        }

        public AdornerDecorator GetDecoratorLayer() {
            return null;
        }

        public AdornerDecorator GetDecoratorLayer(FrameworkElement forControl) {
            return null;
        }

        public Panel GetActiveDesignerLayer() {
            return GetTabDesignPanel(SelectedItem as TabItem);
        }

        #region Undoable Changes

        /// <summary>
        /// We need to get here eventless for undo operations.
        /// </summary>
        public void Undo(object actionKey, object[] undoData) {
            // The undo data layouts match those recorded above. A deleted tab goes back in at its
            // saved index, and a new tab is removed.
            switch ((TabControlUndoAction)actionKey) {
                case TabControlUndoAction.TabSelect:
                    SelectTabEventless((TabItem)undoData[0]);
                    break;

                case TabControlUndoAction.DeleteTab:
                    InsertTabEventless((int)undoData[1], (TabItem)undoData[0]);
                    break;

                case TabControlUndoAction.NewTab:
                    DeleteTabEventless((TabItem)undoData[0]);
                    break;
            }
        }

        public void Redo(object actionKey, object[] redoData) {
            switch ((TabControlUndoAction)actionKey) {
                case TabControlUndoAction.TabSelect:
                    SelectTabEventless((TabItem)redoData[0]);
                    break;

                case TabControlUndoAction.DeleteTab:
                    DeleteTabEventless((TabItem)redoData[0]);
                    break;

                case TabControlUndoAction.NewTab:
                    // Redoing an add always appends the tab, whatever position it had before.
                    InsertTabEventless(Items.Count, (TabItem)redoData[0]);
                    break;
            }
        }

        #endregion

        #region Save & Load

        /// <summary>
        /// Called by FormServer when the Form is being serialized. This
        /// allows us to adjust the underlying serialized control for
        /// runtime use.
        /// </summary>
        public FrameworkElement CreateSerializedObject() {
            // The saved form holds a plain TabControl, so the runtime form does not need this
            // design type.
            return new TabControl();
        }

        /// <summary>
        /// Called by FormServer when the Form is being serialized. This
        /// allows us to adjust the underlying serialized control for
        /// runtime use.
        /// </summary>
        public void ConfigureForSave(FrameworkElement serializedObject) {
            TabControl control = serializedObject as TabControl;
            if (control != null) {
                foreach (TabItem tab in this.Items) {
                    Panel tabPanel = GetTabDesignPanel(tab);
                    // Saved tabs get a plain string header and a transparent panel. The header
                    // text is read from the design TextBlock.
                    TabItem newTabItem = this.CreateTab(true, ((TextBlock)tab.Header).Text);
                    Panel newTabPanel = GetTabDesignPanel(newTabItem);
                    control.Items.Add(newTabItem);
                    foreach (FrameworkElement el in tabPanel.Children) {
                        // Each child is cloned through the designer, so _formDesigner must be set
                        // before saving.
                        newTabPanel.Children.Add(_formDesigner.CloneControl(el));
                    }
                }
                control.SelectedIndex = this.SelectedIndex;
                control.TabStripPlacement = Dock.Bottom;
            }
        }

        /// <summary>
        /// Called by FormServer when the Form is being deserialized. This
        /// allows us to adjust the underlying serialized control for
        /// runtime use.
        /// </summary>
        public void ConfigureFromLoad(FrameworkElement loadedObject) {
            TabControl control = loadedObject as TabControl;
            if (control != null) {
                // Clearing Items bypasses the Eventless helpers, so the removed tabs are not
                // reported to the outline.
                Items.Clear();
                foreach (TabItem loadTab in control.Items) {
                    // NewTab also records an undo entry when the control is loaded and has a
                    // designer.
                    TabItem newTab = NewTab();
                    Panel newTabPanel = GetTabDesignPanel(newTab);
                    Panel loadTabPanel = GetTabDesignPanel(loadTab);
                    // An element can have only one parent, so each child is removed from the
                    // loaded panel before it is added here. Walking backwards and inserting at 0
                    // keeps the order. For example, A,B,C moves C, then B, then A and ends as
                    // [A,B,C].
                    for (int i = loadTabPanel.Children.Count - 1; i >= 0; i--) {
                        UIElement uie = loadTabPanel.Children[i];
                        loadTabPanel.Children.RemoveAt(i); // reparent
                        newTabPanel.Children.Insert(0, uie);
                    }
                }
                SelectedIndex = control.SelectedIndex;
            }
        }

        #endregion

        #endregion

        #region Overrides

        protected override void OnSelectionChanged(SelectionChangedEventArgs e) {
            base.OnSelectionChanged(e);
            // every time the tab changes, refresh our adorners because the selected layer changed
            if (_formDesigner != null) {
                // The active designer layer depends on the selected tab, so adorners are redrawn
                // on every tab change.
                _formDesigner.RefreshAdorners(this);
            }
        }

        #endregion

        #region Private Methods

        private void BeginTabsUpdate() {
            if (_formDesigner != null) {
                _formDesigner.BeginPropsUpdate();
            }
        }

        private void EndTabsUpdate() {
            if (_formDesigner != null) {
                _formDesigner.EndPropsUpdate();
            }
        }

        #region Tab & Tracking methods

        /// <summary>
        /// If no Tab items exist, add one.
        /// </summary>
        private void EnsureTabExists() {
            // NewTab runs only when there are no tabs at all.
            if (Items.Count == 0) {
                NewTab();
            }
        }

        /// <summary>
        /// create a new tab
        /// </summary>
        private TabItem CreateTab(bool forSave, string header) {
            Grid grid = new Grid();

            if (_designerLayerType != null) {
                // Only the panel type comes from _designerLayerType. The Grid wrapper keeps each
                // design layer tied to its own tab.
                Panel panel = Activator.CreateInstance(_designerLayerType) as Panel;
                // Design-time panels get the faint white _bg, while saved copies stay transparent.
                panel.Background = forSave ? Brushes.Transparent : _bg;
                grid.Children.Add(panel);
            }

            // The default header assumes the tab will be appended. Inserting through
            // InsertTabEventless renumbers it anyway.
            string tabHeader = header ?? string.Format("Tab #{0}", Items.Count + 1);
            return new TabItem() {
                Content = grid, // Adding a grid as a sub-container insures the DesignLayer corresponds only to one tabpage.
                Header = forSave ? tabHeader
                : new TextBlock() {
                    Foreground = Brushes.Silver,
                    FontFamily = new FontFamily(),
                    FontSize = 12,
                    Text = tabHeader
                },
            };
        }

        private Panel GetTabDesignPanel(TabItem tab) {
            if (tab != null) {
                Grid g = null;
                // Tab content is either the Grid itself or an AdornerDecorator wrapping the Grid.
                // In both cases the designer panel is the Grid's first child.
                var ADorn = tab.Content as AdornerDecorator;
                if (ADorn != null) {
                    g = ADorn.Child as Grid; // Using the grid as a sub-container insures the DesignLayer corresponds only to one tabpage.
                }
                else {
                    g = tab.Content as Grid;
                }
                return g.Children[0] as Panel;
            }
            return null;
        }
        /// <summary>
        /// White at alpha 64 out of 255, roughly a quarter opacity, shared by all design panels.
        /// </summary>
        private static Brush _bg = new SolidColorBrush(Color.FromArgb(64, 255, 255, 255));

        #endregion

        #region Undo Helper Methods

        /// <summary>
        /// Delete the tab from ourself and renumber the remaining tabs.
        /// </summary>
        private void DeleteTabEventless(TabItem tab) {
            BeginTabsUpdate();
            // The index is taken before removal because the outline report needs the tab's old
            // position.
            int index = Items.IndexOf(tab);
            Items.RemoveAt(index);
            RenumberTabHeaders();
            if (_formDesigner != null) {
                _formDesigner.ReportOutlineRemove(this, index); // report outline change
            }
            EndTabsUpdate();
        }

        private int InsertTabEventless(int index, TabItem tab) {
            BeginTabsUpdate();
            if (index > -1) {
                Items.Insert(index, tab);
            }
            else {
                // Any negative index appends. The actual position is returned and reported.
                index = Items.Count;
                Items.Add(tab);
            }
            RenumberTabHeaders();
            // The inserted tab is always selected, which also refreshes adorners through
            // OnSelectionChanged.
            SelectedIndex = index;
            if (_formDesigner != null) {
                _formDesigner.ReportOutlineAdd(this, GetTabDesignPanel(tab), null, index); // report outline change
            }
            EndTabsUpdate();
            return index;
        }

        /// <summary>
        /// Depth-first search through nested Panels, returning true at the first match.
        /// </summary>
        private bool PanelContainsControl(Panel panel, FrameworkElement control) {
            if (panel.Children.Contains(control)) {
                return true;
            }
            else {
                foreach (UIElement child in panel.Children) {
                    Panel p = child as Panel;
                    if (p != null) {
                        if (PanelContainsControl(p, control)) {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Headers are rewritten as Tab #1, Tab #2 and so on in item order. For example, deleting
        /// the second of three tabs renames "Tab #3" to "Tab #2". Each header must be a TextBlock,
        /// as design tabs have.
        /// </summary>
        private void RenumberTabHeaders() {
            int counter = 1;
            foreach (TabItem tabItem in Items) {
                ((TextBlock)tabItem.Header).Text = "Tab #" + counter++;
            }
        }

        private void SelectTabEventless(TabItem tab) {
            BeginTabsUpdate();
            // A tab that has since been removed is ignored instead of being selected.
            if (Items.Contains(tab)) {
                SelectedItem = tab;
            }
            EndTabsUpdate();
        }

        #endregion

        #endregion

        /// <summary>
        /// These are the action keys passed to RegisterUndoAction and cast back in Undo and Redo.
        /// </summary>
        internal enum TabControlUndoAction {
            TabSelect,
            NewTab,
            DeleteTab,
        }

    }
}
