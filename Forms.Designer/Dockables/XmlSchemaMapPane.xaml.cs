/*
 * Hosts a schema mapping control in a dockable pane and activates the pane when the control gets
 * focus. On the first load that finds a container pane, it registers find, search, mass-mapping
 * and new-root commands for this pane with the docking manager, and routes their execution to the
 * control. Find acts only when the pane is active, and can-execute queries are answered by the
 * control itself.
 */
using System.Windows.Input;
using System.Xml.XPath;

using Adospace.AvalonDock;

using Calrerix.Studio.Controls;

namespace Calrerix.Studio.Dockables {
    /// <summary>
    /// Interaction logic for XmlSchemaMapPane.xaml
    /// </summary>
    public partial class XmlSchemaMapPane : DockableContent {
        public XmlSchemaMapPane() {
            InitializeComponent();
            schemaCtrl.GotFocus += SchemaCtrl_GotFocus;
        }

        private void SchemaCtrl_GotFocus(object sender, System.Windows.RoutedEventArgs e) {
            if (!IsActiveContent)
                SetAsActive();
        }


        private bool _commandsRegistered;
        private void XmlSchemaMapPane_Loaded(object sender, System.Windows.RoutedEventArgs e) {
            // The flag makes the four registrations happen once even if Loaded fires again; with
            // no container pane yet, registration waits for a later load.
            if (ContainerPane != null && !_commandsRegistered) {
                var manager = ContainerPane.GetManager();
                manager.RegisterCommand(this, ApplicationCommands.Find);
                manager.RegisterCommand(this, NavigationCommands.Search);
                manager.RegisterCommand(this, XmlSchemaControl.CmdMassMapping);
                manager.RegisterCommand(this, XmlSchemaControl.CmdNewRoot);
                _commandsRegistered = true;
            }
        }


        private void Find_Executed(object sender, ExecutedRoutedEventArgs e) {
            if (base.IsActiveContent) {
                schemaCtrl.FindText();
                e.Handled = true;
            }
        }

        private void FindNext_Executed(object sender, ExecutedRoutedEventArgs e) {
            // Unlike Find, Handled is set even when the pane is inactive, so the command stops
            // routing here in both cases.
            if (base.IsActiveContent)
                schemaCtrl.FindNextText();
            e.Handled = true;
        }
        private void MassMapping_Executed(object sender, ExecutedRoutedEventArgs e) {
            schemaCtrl.MassMap();
            e.Handled = true;
        }

        private void NewRoot_Executed(object sender, ExecutedRoutedEventArgs e) {
            schemaCtrl.NewRoot();
            e.Handled = true;
        }

        private void SchemaAction_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            // The control sets CanExecute; Handled is then forced so the query ends here whatever
            // the control decided.
            schemaCtrl.SchemaAction_CanExecute(sender, e);
            e.Handled = true;
        }
    }
}
