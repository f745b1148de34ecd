/*
 * Hosts an outline control in a dockable pane and keeps pane activation and control focus in step:
 * when the control gets focus the pane is activated, and when the pane becomes active focus moves
 * into the tree. A new outline source is handed to the control on its dispatcher at ContextIdle
 * priority, and only while the pane has a parent. The find, find-next and find-previous handlers
 * act only when this pane is the active content; otherwise the routed command is left unhandled.
 */
using System;
using System.Windows.Input;

using Adospace.AvalonDock;

using Calrerix.Controls.Design;
using Calrerix.Studio.Outlining;

namespace Calrerix.Studio.Dockables {
    /// <summary>
    /// Interaction logic for DocumentOutlinePane.xaml
    /// </summary>
    public partial class DocumentOutlinePane : DockableContent {
        public DocumentOutlinePane() {
            InitializeComponent();
            IsActiveContentChanged += OutlinePane_IsActiveContentChanged;
            outlineCtrl.GotFocus += OutlineCtrl_GotFocus;
        }

        private void OutlineCtrl_GotFocus(object sender, System.Windows.RoutedEventArgs e) {
            // The check keeps the pane from re-activating itself each time focus moves inside an
            // already active control.
            if (!IsActiveContent)
                SetAsActive();
        }

        public void SetSource(IOutlineSource source) {
            // The source is applied only when the pane has a parent, and then only if the pane is
            // visible or the source is null, so a hidden pane can still be cleared but is not
            // loaded with new content.
            if (Parent != null)
                //  or if not visible, we don't have to update the source
                if (this.Visibility == System.Windows.Visibility.Visible || source == null) {
                // Deferred to ContextIdle so the assignment runs after pending higher-priority
                // dispatcher work; outlineCtrl is checked again because that is a later moment.
                outlineCtrl.Dispatcher.BeginInvoke(new Action(() => {
                    if (outlineCtrl != null) outlineCtrl.Source= source;}), System.Windows.Threading.DispatcherPriority.ContextIdle);
            }
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e) {
            // Focus is taken on the tunneling preview event, before the base handler runs and
            // before any child sees the click.
            Focus();
            base.OnPreviewMouseDown(e);
        }

        private bool _commandsRegistered;

        private void OutlinePane_IsActiveContentChanged(object sender, EventArgs e) {
            // Invoke runs FocusTree synchronously on the control's dispatcher, so the tree has
            // focus before this handler returns.
            if (IsActiveContent && outlineCtrl != null)
                outlineCtrl.Dispatcher.Invoke(new Action(outlineCtrl.FocusTree));
        }

        private void OutlinePane_Loaded(object sender, System.Windows.RoutedEventArgs e) {
            if (!IsVisible) return;
            // The flag limits the manager lookup to the first Loaded event that finds a container
            // pane; later Loaded events skip it.
            if (ContainerPane != null && !_commandsRegistered) {
                ContainerPane.GetManager();
                _commandsRegistered = true;
            }
        }

        private void Find_Executed(object sender, ExecutedRoutedEventArgs e) {
            if (base.IsActiveContent) {
                outlineCtrl.searchBox.Open();
                e.Handled = true;
            }
        }

        private void FindNext_Executed(object sender, ExecutedRoutedEventArgs e) {
            if (base.IsActiveContent) {
                outlineCtrl.FindNextText();
                e.Handled = true;
            }
        }

        private void FindPrev_Executed(object sender, ExecutedRoutedEventArgs e) {
            if (base.IsActiveContent) {
                outlineCtrl.FindPrevText();
                e.Handled = true;
            }
        }


        private void DocumentRootAction_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            OutlineItem rootItem = outlineCtrl.RootItem;
            // Root actions are enabled only when there is a root item with at least one child; a
            // null root, null children or zero children disables them, and Handled stops the query
            // in every case.
            e.CanExecute = rootItem != null && rootItem.Children != null && rootItem.Children.Count > 0;
            e.Handled = true;
        }


    }
}
