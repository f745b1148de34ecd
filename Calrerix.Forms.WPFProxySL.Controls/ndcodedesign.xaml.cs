/*
 * Edits the code section of a form in the designer as two linked lists: event handlers on the left
 * and code holders on the right, where each handler names its code holder through a string. Editor
 * windows and dialogs create or change entries. Each save swaps in a fresh design object and
 * renames matching handler references, so handlers keep pointing at the replacement.
 * GenerateConnectionLinks redraws the overlay lines from handler to holder whenever item
 * containers, scrolling or edits change. CreateSerializedObject and ConfigureFromLoad convert
 * between these lists and the render-side NDCode. InitComponent must run first, or modified
 * notifications are dropped and the pages container is searched only in this control's own visual
 * tree.
 */
using Calrerix.Controls.Design;
using Microsoft.CodeAnalysis.CSharp;
using Calrerix.Forms.Silverlight.Controls.Properties;
using Calrerix.Forms.Silverlight.Render;
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Xml.Serialization;

namespace Calrerix.Forms.Silverlight.Controls
{
    public partial class NDCodeDesign : UserControl, IDesignCustomControl, IDesignerComponent, ICodeProvider, INameScope
    {
        /// <summary>
        /// Backing store for the explicit INameScope members at the end of the class. RegisterName
        /// overwrites an existing name, and FindName yields null for an unknown one.
        /// </summary>
        private Dictionary<string, object> _nameScope = new Dictionary<string, object>();
        private const int mDesignHeight = 165;
        private const int mDesignWidth = 280;
        private const double mMinimizeSize = 10;

        /// <summary>
        /// The getter returns a new ArrayList that holds the list box items in their current order,
        /// so adding to or removing from it leaves the list box unchanged. The setter clears the
        /// list box and refills it from the value.
        /// </summary>
        public ArrayList Codes
        {
            get
            {
                // Sized to the item count up front, because exactly that many items are copied.
                ArrayList result = new ArrayList(lbCodeHolders.Items.Count);

                for (int i = 0; i < lbCodeHolders.Items.Count; i++)
                {
                    result.Add(lbCodeHolders.Items[i]);
                }

                return result;
            }

            set
            {
                lbCodeHolders.Items.Clear();

                foreach (var item in value)
                {
                    lbCodeHolders.Items.Add(item);
                }
            }
        }

        /// <summary>
        /// Same snapshot-and-replace pattern as Codes, for the event handler list. The snapshot
        /// holds the same object references, so changing an item taken from it changes the listed
        /// item.
        /// </summary>
        public ArrayList Events
        {
            get
            {
                ArrayList result = new ArrayList(lbEventHandlers.Items.Count);

                for (int i = 0; i < lbEventHandlers.Items.Count; i++)
                {
                    result.Add(lbEventHandlers.Items[i]);
                }

                return result;
            }

            set
            {
                lbEventHandlers.Items.Clear();

                foreach (var item in value)
                {
                    lbEventHandlers.Items.Add(item);
                }
            }
        }

        /// <summary>
        /// Both generators report here, because lines can only be drawn once both lists have item
        /// containers. CodeFramework starts as Any.
        /// </summary>
        public NDCodeDesign()
        {
            
            InitializeComponent();

            lbEventHandlers.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
            lbCodeHolders.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
            CodeFramework = ECodeFramework.Any;
        }

        /// <summary>
        /// Appends and selects the holder, redraws the links and flags the document as modified.
        /// Duplicate names are not checked.
        /// </summary>
        public void AddCodeHolder(NDCodeHolderDesign cd)
        {
            lbCodeHolders.Items.Add(cd);
            lbCodeHolders.SelectedItem = cd;
            GenerateConnectionLinks();
            SetParentDocModified();
        }

        /// <summary>
        /// Looks up the old holder by reference and puts the new one at the same index. If the old
        /// holder is not in the list, it appends the new one through AddCodeHolder instead.
        /// </summary>
        public void SetCodeHolder(NDCodeHolderDesign oldCodeHolder, NDCodeHolderDesign newCodeHolder)
        {
            for (int i = 0; i < lbCodeHolders.Items.Count; i++)
            {
                NDCodeHolderDesign codeHolder = lbCodeHolders.Items[i] as NDCodeHolderDesign;

                // The design classes do not overload ==, so this is a reference comparison.
                // Another holder that only shares the old name is not matched.
                if (codeHolder != null && codeHolder == oldCodeHolder)
                {
                    lbCodeHolders.Items[i] = newCodeHolder;
                    lbCodeHolders.SelectedItem = newCodeHolder;

                    // Renames references held by handlers. For example, if the old holder is
                    // "Main" and the new one is named "Core", every handler whose CodeHolder is
                    // "Main" now reads "Core". Without this step their lines would vanish and the
                    // serialized handlers would name a holder that no longer exists.
                    UpdateEventHandlers(oldCodeHolder.Name, newCodeHolder);

                    //Regenerate the graphical connections between the event-handlers and the code-holders.
                    GenerateConnectionLinks();

                    SetParentDocModified();

                    // Returning here skips the append fallback below.
                    return;
                }
            }

            AddCodeHolder(newCodeHolder);
        }

        /// <returns>true if the name as existed</returns>
        public bool OpenOrActivateCodeEditor(string codeHolderName, int editorLine = -1, int editorColumn = -1)
        {
            // Only the first holder with a matching name is opened or activated. False means no
            // holder carries that name.
            foreach (NDCodeHolderDesign cd in lbCodeHolders.Items)
            {
                if (cd.Name == codeHolderName)
                {
                    EditCodeHolder(cd);
                    // EditCodeHolder has just stored the window on the holder, so this also works
                    // for a newly opened editor. The caret moves only when a line of 0 or more is
                    // given. The column defaults to -1.
                    if (editorLine > -1 && cd.EditorWindow is NDCodeCommonWindow win && win.Editor is NDCode_CodeHolderEditor editor)
                    {
                        editor.GotoLine(editorLine, editorColumn);
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A null holder starts a new one. A holder whose EditorWindow is set already has an open
        /// editor, so that window is brought forward instead of opening a second one.
        /// CodeHolderEditor_Closed clears the field again.
        /// </summary>
        private void EditCodeHolder(NDCodeHolderDesign codeHolder)
        {
            if (codeHolder == null || codeHolder.EditorWindow == null)
            {
                Window parentWindow = Window.GetWindow(this);
                try
                {
                    // The wait cursor covers the editor's construction, and the finally block
                    // restores both cursors even if construction throws.
                    parentWindow.Cursor = Cursors.Wait;
                    Cursor = Cursors.Wait;
                    var editor = new NDCode_CodeHolderEditor(this, codeHolder);
                    var window = new NDCodeCommonWindow(editor);
                    // RequestSave lets the editor save while it stays open. Closed saves on a
                    // positive DialogResult and releases the holder's window link.
                    editor.RequestSave += CodeHolderEditor_RequestSave;
                    window.Closed += CodeHolderEditor_Closed;

                    // A new holder has no object yet to record the window on, so repeated requests
                    // for a new holder each open their own window.
                    if (codeHolder != null)
                    {
                        codeHolder.EditorWindow = window;
                    }

                    // Show is non-modal, so several code editors and the designer stay usable at
                    // the same time.
                    window.Show();
                }
                finally
                {
                    parentWindow.Cursor = null;
                    Cursor = null;
                }
            }
            else
            {
                codeHolder.EditorWindow.Activate();
            }
        }

        /// <summary>
        /// Does nothing when no pages container can be found. On OK it builds a new design object
        /// from the dialog's text boxes, so cancelling leaves the original untouched.
        /// </summary>
        private void EditEventHandler(NDEventHandlerDesign eventHandler)
        {
            var pagesContainer = TryGetPagesContainer();

            if (pagesContainer != null)
            {
                var editor = new NDCode_NewEventHandler(this, pagesContainer, eventHandler);
                // Owner ties the modal dialog to the window that hosts this control.
                var window = new NDCodeCommonWindow(editor) { Owner = Window.GetWindow(this) };

                if (window.ShowDialog() == true)
                {
                    NDEventHandlerDesign ehDesign =
                        new NDEventHandlerDesign()
                        {
                            Name = editor.tbEventHandlerName.Text,
                            EventName = editor.tbEventName.Text,
                            CodeHolder = editor.tbCodeFragmentName.Text,
                            TargetObject = editor.tbTargetObject.Text,
                            EventHandler = editor.tbEventHandlerInCode.Text
                        };

                    // A null argument means a new handler, which is appended and selected.
                    // Otherwise the item at the current SelectedIndex is replaced, so the handler
                    // being edited is expected to be the selected one.
                    if (eventHandler == null)
                    {
                        //New Event
                        int idx = lbEventHandlers.Items.Add(ehDesign);
                        lbEventHandlers.SelectedIndex = idx;
                    }
                    else
                    {
                        //Changed Event
                        lbEventHandlers.Items[lbEventHandlers.SelectedIndex] = ehDesign;
                    }

                    //Regenerate the graphical connections between the event-handlers and the code-holders.
                    GenerateConnectionLinks();

                    SetParentDocModified();
                }
            }
        }

        private void SaveCodeHolder(NDCode_CodeHolderEditor editor)
        {
            // An unmodified editor saves nothing and leaves the list as it is.
            if (editor.IsModified)
            {
                // IsService is taken from the previous holder, or false for a new one.
                // EditorWindow is carried over so the open window stays tied to the replacement. A
                // new holder gets the editor's own hosting window.
                NDCodeHolderDesign cd = new NDCodeHolderDesign()
                {
                    Name = editor.CodeHolderName,
                    Code = editor.GetCode(),
                    IsService = editor.CodeHolder?.IsService ?? false,
                    EditorWindow = editor.CodeHolder?.EditorWindow ?? Window.GetWindow(editor)
                };

                //New Code Holder
                if (editor.IsNew)
                {
                    lbCodeHolders.Items.Add(cd);
                }
                else
                {
                    // If the previous holder was deleted while its editor stayed open, IndexOf
                    // returns -1, and the saved holder is appended again rather than lost.
                    int prevCdIdx = lbCodeHolders.Items.IndexOf(editor.CodeHolder);
                    if (prevCdIdx < 0)
                    {
                        lbCodeHolders.Items.Add(cd);
                    }
                    else
                    {
                        lbCodeHolders.Items[prevCdIdx] = cd;
                    }
                    // Uses the previous holder's name, so handlers follow a rename made in the
                    // editor.
                    UpdateEventHandlers(editor.CodeHolder.Name, cd);
                }

                //Change the current code-holder.
                editor.CodeHolder = cd;
                // After editor.CodeHolder is set to the new object, a later save from the same
                // editor finds and replaces this object through IndexOf.
                lbCodeHolders.SelectedItem = cd;

                //Regenerate the graphical connections between the event-handlers and the code-holders.
                GenerateConnectionLinks();

                SetParentDocModified();
            }
        }

        internal void GenerateConnectionLinks()
        {
            // Runs at Background priority, after pending layout and container generation, so item
            // positions are known. Each run clears all lines and rebuilds them.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                p2pOverlay.Connections.Clear();
                for (int i = 0; i < lbEventHandlers.Items.Count; i++)
                {
                    Point? p2;
                    p2 = null;
                    // ContainerFromIndex returns null for items whose container has not been
                    // generated, and such handlers get no line.
                    var p1item = (ListBoxItem)lbEventHandlers.ItemContainerGenerator.ContainerFromIndex(i);

                    //1. Get item from event-handler list and everything against it to the next section.
                    if (p1item != null)
                    {
                        p1item.ApplyTemplate();
                        // The start point is the right edge of the handler item at half its
                        // height, in overlay coordinates. It is clamped to one pixel inside the
                        // list's width. For example, an item that maps to x 320 in a list 250 wide
                        // starts its line at x 249.
                        Point p1 = p1item.TranslatePoint(new Point(p1item.DesiredSize.Width, p1item.DesiredSize.Height / 2), p2pOverlay);
                        if (p1.X >= lbEventHandlers.ActualWidth)
                        {
                            p1.X = lbEventHandlers.ActualWidth - 1;
                        }

                        //1.5 Get the next code-holder pointed to by this event-handler.
                        string ehCodeHolder = ((NDEventHandlerDesign)lbEventHandlers.Items[i]).CodeHolder;

                        for (int j = 0; j < lbCodeHolders.Items.Count; j++)
                        {
                            // Only the first holder with that name is used. A second holder with
                            // the same name is never linked.
                            if (((NDCodeHolderDesign)lbCodeHolders.Items[j]).Name == ehCodeHolder)
                            {
                                var p2item = (ListBoxItem)lbCodeHolders.ItemContainerGenerator.ContainerFromIndex(j);
                                if (p2item == null)
                                {
                                    // An unrealized target container ends the search with p2 still
                                    // null, so no line is drawn for this handler.
                                    break;
                                }
                                p2item.ApplyTemplate();
                                // The end point lies 5 pixels into the holder item's left side, at
                                // half its height.
                                p2 = p2item.TranslatePoint(new Point(5, p2item.DesiredSize.Height / 2), p2pOverlay);

                                break;
                            }
                        }

                        //3. Draw the line. If p2 has no value, the target couldn't be found.
                        if (p2 != null)
                        {
                            p2pOverlay.Connections.Add(new PointPair() { a = p1, b = p2.Value });
                        }
                    }
                }
                // Asks the overlay to render again with the rebuilt Connections.
                p2pOverlay.InvalidateVisual();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Searches this control's visual tree first, then VirtualParent's tree as set by
        /// InitComponent. Callers must handle a null result.
        /// </summary>
        internal NDFormPagesContainer TryGetPagesContainer()
        {
            //Try to find the NDFormPagesContainer. We have to check for null later.

            //Start Visual Tree: 
            NDFormPagesContainer pagesContainer = VisualTreeWalker.FindFormContainer(this);

            if (pagesContainer == null && VirtualParent != null)
            {
                //Try: Go in the VirtualParent's visual tree.
                pagesContainer = VisualTreeWalker.FindFormContainer(VirtualParent);
            }

            //Finish
            return pagesContainer;
        }

        private void SetParentDocModified()
        {
            // Stays a no-op until InitComponent has supplied the parent document.
            _parentDoc?.SetDocumentIsModified();
        }

        /// <summary>
        /// Removes only the selected handler and flags the document. It does not call
        /// GenerateConnectionLinks itself.
        /// </summary>
        private void RemoveSelectedEvent()
        {
            NDEventHandlerDesign selectedEventHandler = lbEventHandlers.SelectedItem as NDEventHandlerDesign;

            if (selectedEventHandler != null)
            {
                lbEventHandlers.Items.Remove(selectedEventHandler);
                SetParentDocModified();
            }
        }

        /// <summary>
        /// Handlers that name the removed holder keep that name. Their lines disappear on the next
        /// redraw because the name lookup fails.
        /// </summary>
        private void RemoveSelectedCode()
        {
            NDCodeHolderDesign selectedCodeHolder = lbCodeHolders.SelectedItem as NDCodeHolderDesign;

            if (selectedCodeHolder != null)
            {
                lbCodeHolders.Items.Remove(selectedCodeHolder);
                SetParentDocModified();
            }
        }

        /// <summary>
        /// Changes the handler objects in place. Events is a snapshot of the same references, so
        /// the listed handlers are the ones updated.
        /// </summary>
        private void UpdateEventHandlers(string oldCodeHolderName, NDCodeHolderDesign newCodeHolder)
        {
            foreach (NDEventHandlerDesign ehd in Events)
            {
                if (ehd.CodeHolder == oldCodeHolderName)
                {
                    ehd.CodeHolder = newCodeHolder.Name;
                }
            }
        }

        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            // Both lists must report ContainersGenerated, because each line needs a container from
            // each list.
            if (lbCodeHolders.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated && lbEventHandlers.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                GenerateConnectionLinks();
            }
        }

        private void btnAddEventHandler_Click(object sender, RoutedEventArgs e)
        {
            EditEventHandler(null);
        }

        private void btnDelEventHandler_Click(object sender, RoutedEventArgs e)
        {
            RemoveSelectedEvent();
        }

        private void lbEventHandlers_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The clicked element's DataContext identifies the item. Clicks that don't land on a
            // handler item give null and are ignored.
            NDEventHandlerDesign eventh = ((FrameworkElement)(e.OriginalSource)).DataContext as NDEventHandlerDesign;
            if (eventh != null)
            {
                EditEventHandler(eventh);
            }
        }

        private void btnDelCodeHolder_Click(object sender, RoutedEventArgs e)
        {
            RemoveSelectedCode();
        }

        private void lbCodeHolders_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Same DataContext lookup as the handler list. Only double clicks on a code holder
            // item open an editor.
            NDCodeHolderDesign code = ((FrameworkElement)(e.OriginalSource)).DataContext as NDCodeHolderDesign;

            if (code != null)
            {
                EditCodeHolder(code);
            }
        }

        private void lbCodeHolders_Scroll(object sender, ScrollEventArgs e)
        {
            // Scrolling moves the item containers, so the line end points are computed again.
            GenerateConnectionLinks();
        }

        private void btnNewSvcRef_Click(object sender, RoutedEventArgs e)
        {
            // Opens the service reference dialog with a "Generate" button. On OK the generated
            // code becomes a new service holder, which is appended and selected. Names are not
            // checked for duplicates here.
            var editor = new NDCode_AddSvcReference(this, true);
            var window = new NDCodeCommonWindow(editor, "Generate") { Owner = Window.GetWindow(this) };

            if (window.ShowDialog() == true)
            {
                var idx = lbCodeHolders.Items.Add(
                        new NDCodeHolderDesign()
                        {
                            Name = editor.tbCodeHolderName.Text,
                            IsService = true,
                            Code = editor.GeneratedCode
                        });

                lbCodeHolders.SelectedIndex = idx;
                SetParentDocModified();
            }
        }

        private void btnAddCodeHolder_Click(object sender, RoutedEventArgs e)
        {
            // A null holder opens the editor for a new code holder.
            EditCodeHolder(null);
        }

        private void CodeHolderEditor_Closed(object sender, EventArgs e)
        {
            // The sender is expected to be the editor window built in EditCodeHolder, which holds
            // a code holder editor.
            var win = sender as NDCodeCommonWindow;
            var editor = win.Editor as NDCode_CodeHolderEditor;

            if (win.DialogResult == true)
            {
                //Save Code
                SaveCodeHolder(editor);
            }
            // After a save, editor.CodeHolder is the new object that carries the window, so the
            // window link is cleared on the entry now in the list. This allows the holder to be
            // opened again.
            if (editor.CodeHolder != null)
            {
                editor.CodeHolder.EditorWindow = null;
            }
        }

        private void p2pOverlay_Loaded(object sender, RoutedEventArgs e)
        {
            // Draws the first set of lines once the overlay is in the visual tree.
            GenerateConnectionLinks();
        }

        #region IDesignCustomControl-Implementation

        /// <summary>
        /// All handlers are added before all holders, each in list order. The combined TargetObject
        /// display text is split back into name and type by the NDCode_NewEventHandlerTargetObject
        /// helpers, which reverses the joining done in ConfigureFromLoad.
        /// </summary>
        public FrameworkElement CreateSerializedObject()
        {
            var code = new Calrerix.Forms.Silverlight.Render.NDCode();

            foreach (NDEventHandlerDesign hd in this.lbEventHandlers.Items)
            {
                code.Add(new NDEventHandler()
                {
                    CodeHolder = hd.CodeHolder,
                    TargetObject = NDCode_NewEventHandlerTargetObject.NameFromDescription(hd.TargetObject),
                    EventName = hd.EventName,
                    EventHandler = hd.EventHandler,
                    Name = hd.Name,
                    TargetObjectType = NDCode_NewEventHandlerTargetObject.TypeFromDescription(hd.TargetObject)
                });
            }

            foreach (NDCodeHolderDesign cd in this.lbCodeHolders.Items)
            {
                code.Add(new NDCodeHolder()
                {
                    Name = cd.Name,
                    IsService = cd.IsService,
                    CodeData = cd.Code
                });
            }

            return code;
        }

        public void ConfigureForSave(FrameworkElement serializedObject)
        {

        }

        /// <summary>
        /// Existing items are not cleared, so loaded items are appended after any that are already
        /// listed. Entries that are neither an NDEventHandler nor an NDCodeHolder are skipped.
        /// </summary>
        public void ConfigureFromLoad(FrameworkElement obj)
        {
            Calrerix.Forms.Silverlight.Render.NDCode ndCode = obj as Calrerix.Forms.Silverlight.Render.NDCode;

            if (!(obj is Calrerix.Forms.Silverlight.Render.NDCode))
            {
                // The message names the expected NDCode type and the actual type, using the
                // ErrCustomDeconf resource format.
                throw new FormatException(string.Format(Properties.Resources.ErrCustomDeconf, "NDCode", obj.GetType()));
            }

            //Try to set a good starting-position, according to form size.
            this.Height = 240;
            // MinWidth and MaxWidth are equal, which fixes the width at 400.
            this.MinHeight = 50;
            this.MinWidth = 400;
            this.MaxWidth = 400;

            foreach (var desc in ndCode)
            {
                var nd = desc as NDEventHandler;

                if (nd != null)
                {
                    lbEventHandlers.Items.Add(new NDEventHandlerDesign()
                    {
                        Name = nd.Name,
                        CodeHolder = nd.CodeHolder,
                        EventHandler = nd.EventHandler,
                        EventName = nd.EventName,
                        TargetObject = string.Format("{0} {1}", nd.TargetObject, nd.TargetObjectType)
                    });
                }
                else
                {
                    var cd = desc as NDCodeHolder;

                    if (cd != null)
                    {
                        lbCodeHolders.Items.Add(new NDCodeHolderDesign()
                        {
                            Name = cd.Name,
                            IsService = cd.IsService,
                            Code = cd.Code
                        });
                    }
                }
            }
        }

        public void Undo(object actionKey, object[] undoData)
        {

        }

        public void Redo(object actionKey, object[] redoData)
        {

        }

        public void InitDesign(IDesignFormContainer formContainer)
        {

        }

        #endregion

        #region Overrides of Key-Events, so the DesignTab can't delete this instance.

        /// <summary>
        /// Delete and Insert without modifiers remove or create an item in whichever list holds
        /// keyboard focus. Alt+2 opens the selected item's editor. The base method is called only
        /// for keys handled here, and Key.System never reaches it.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Focus is read before any action, because opening an editor or dialog can move it.
            bool focusOnCode = lbCodeHolders.IsKeyboardFocusWithin;
            bool focusOnEvents = lbEventHandlers.IsKeyboardFocusWithin;

            switch (e.Key)
            {
                case Key.Delete:
                    // Only a plain Delete counts, so modified combinations are left unhandled.
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        if (focusOnCode)
                        {
                            RemoveSelectedCode();
                            e.Handled = true;
                        }
                        else if (focusOnEvents)
                        {
                            RemoveSelectedEvent();
                            e.Handled = true;
                        }
                    }
                    break;
                case Key.Insert:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        if (focusOnCode)
                        {
                            EditCodeHolder(null);
                            e.Handled = true;
                        }
                        else if (focusOnEvents)
                        {
                            EditEventHandler(null);
                            e.Handled = true;
                        }
                    }
                    break;
                case Key.System:
                    // WPF reports Alt combinations as Key.System and puts the actual key in
                    // SystemKey, so D2 here means Alt+2.
                    if (e.SystemKey == Key.D2)
                    {
                        if (focusOnCode)
                        {
                            var codeDesign = lbCodeHolders.SelectedItem as NDCodeHolderDesign;
                            if (codeDesign != null)
                            {
                                EditCodeHolder(codeDesign);
                                e.Handled = true;
                                return;
                            }
                        }
                        else if (focusOnEvents)
                        {
                            var eventDesign = lbEventHandlers.SelectedItem as NDEventHandlerDesign;
                            if (eventDesign != null)
                            {
                                EditEventHandler(eventDesign);
                                e.Handled = true;
                            }
                        }

                    }
                    // Every Key.System press returns here, handled or not, and skips the base call
                    // below.
                    return;
            }

            if (e.Handled) { base.OnPreviewKeyDown(e); }
        }

        #endregion

        /// <summary>
        /// Set only through InitComponent. It is used as the fallback root when searching for the
        /// pages container.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public FrameworkElement VirtualParent { get; private set; }

        /// <summary>
        /// Hides the inherited Content behind a read-only property marked Hidden, so designer
        /// serialization leaves the child content out.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new object Content { get { return base.Content; } }

        private IParentTabDocument _parentDoc;

        /// <summary>
        /// Supplies the fallback tree root and the document that receives modified notifications.
        /// Until this call both stay null.
        /// </summary>
        public void InitComponent(FrameworkElement virtualParent, IParentTabDocument tabDoc)
        {
            VirtualParent = virtualParent;
            _parentDoc = tabDoc;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ECodeFramework CodeFramework { get; set; }

        /// <summary>
        /// Saves while the editor stays open. The sender is expected to be a code holder editor.
        /// </summary>
        private void CodeHolderEditor_RequestSave(object sender, RoutedEventArgs e)
        {
            SaveCodeHolder(sender as NDCode_CodeHolderEditor);
        }

        #region Sort Commands
        private void SortEvents_Click(object sender, RoutedEventArgs e)
        {
            // OrderBy is stable, so handlers with equal names keep their relative order.
            // Reassigning Events clears and refills the list. The document is not flagged as
            // modified.
            var sorted = Events.Cast<NDEventHandlerDesign>().OrderBy(eh => eh.Name);
            Events = new ArrayList(sorted.ToArray());
        }

        private void SortCodes_Click(object sender, RoutedEventArgs e)
        {
            // Same as SortEvents_Click, sorting the code holders by Name.
            var sorted = Codes.Cast<NDCodeHolderDesign>().OrderBy(ch => ch.Name);
            Codes = new ArrayList(sorted.ToArray());
        }
        #endregion

        #region INameScope Members

        /// <summary>
        /// Unknown names give null. A null name throws ArgumentNullException from the dictionary.
        /// </summary>
        object INameScope.FindName(string name)
        {
            object o;
            _nameScope.TryGetValue(name, out o);
            return o;
        }

        void INameScope.RegisterName(string name, object scopedElement)
        {
            // Registering an existing name replaces its element instead of throwing.
            _nameScope[name] = scopedElement;
        }

        void INameScope.UnregisterName(string name)
        {
            // Removing a name that is not registered does nothing.
            _nameScope.Remove(name);
        }
        #endregion
    }

    /// <summary>
    /// Gives each design item its own dictionary-backed name scope, with the same lookup, overwrite
    /// and removal rules as NDCodeDesign.
    /// </summary>
    public class NameScopeBase : INameScope
    {
        #region INameScope Members

        object INameScope.FindName(string name)
        {
            object o;
            _nameScope.TryGetValue(name, out o);
            return o;
        }

        void INameScope.RegisterName(string name, object scopedElement)
        {
            _nameScope[name] = scopedElement;
        }

        void INameScope.UnregisterName(string name)
        {
            _nameScope.Remove(name);
        }

        private Dictionary<string, object> _nameScope = new Dictionary<string, object>();
        #endregion
    }

    /// <summary>
    /// Each property is stored as an XML attribute. CodeHolder links to an NDCodeHolderDesign
    /// through its Name. TargetObject holds the combined "name type" display text.
    /// </summary>
    [Serializable]
    public class NDEventHandlerDesign : NameScopeBase
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("CodeHolder")]
        public string CodeHolder { get; set; }

        [XmlAttribute("TargetObject")]
        public string TargetObject { get; set; }

        [XmlAttribute("EventName")]
        public string EventName { get; set; }

        [XmlAttribute("EventHandler")]
        public string EventHandler { get; set; }
    }

    /// <summary>
    /// Name is stored as the CodeName attribute and Code as the TextBlock element.
    /// </summary>
    [Serializable]
    public class NDCodeHolderDesign : NameScopeBase
    {
        /// <summary>
        /// Not serialized. While an editor is open it holds that editor's window and blocks a
        /// second editor for the same holder.
        /// </summary>
        [XmlIgnore]
        internal Window EditorWindow;

        [XmlAttribute("CodeName")]
        public string Name { get; set; }

        [XmlAttribute("IsService")]
        public bool IsService { get; set; }

        [XmlElement("TextBlock")]
        public string Code { get; set; }
    }
}
