/*
 * Moves the designer options between the stored settings and this page's controls. LoadOptions
 * fills the controls from the stored settings. SaveOptions writes them back only after every URL
 * and number box passes validation, then reloads the grid settings and updates the status bar. The
 * test button uses the shared _testCTS field to switch between starting an asynchronous connection
 * test and cancelling it. The resource-group button replaces the placeholder group list with the
 * groups the central server returns.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Calrerix.Forms.Render.FormServer;
using Calrerix.Forms.Render.FormServer.Data;
using Calrerix.Studio.Core;
using Calrerix.Studio.Core.Controls;
using Calrerix.Studio.Core.Designers;
using Calrerix.Studio.Core.Options;

namespace Calrerix.XAML.Designer.Options.Controls
{
    /// <summary>
    /// The designer's General options page: the form server connection (service kind, URLs with
    /// their history, login, resource group, certificate check) with a connection test, and the
    /// layout grid and coordinate settings of the designers.
    /// </summary>
    public partial class OptionsGeneralControl : UserControl, IStudioOptions
    {
        /// <summary>
        /// Cancels the running connection test; null when no test runs.
        /// </summary>
        private CancellationTokenSource _testCTS;

        public OptionsGeneralControl()
        {
            InitializeComponent();
            // Clearing the local brush makes the control paint no background of its own, so
            // whatever lies behind it shows through.
            this.Background = null;
            // The button starts with the test label; btnTest_Click switches it to the stop label
            // while a test runs and restores it in its finally block.
            btnTest.Content = Properties.Resources.BtnTestConnTest;
        }

        /// <summary>
        /// Gets the Uid of the chosen resource group.
        /// </summary>
        private string SelectedResourceGroup
        {
            // Yields null when nothing is selected; that null is both saved as the group and
            // passed to the design service.
            get { return cmbResGroup.SelectedValue as string; }
        }

        public void SaveOptions(MultiValidator validator)
        {
            // All checks run before anything is written, so one bad field leaves every stored
            // option unchanged.
            CheckUrl(validator, cmbUrlCentral.Text);
            CheckUrl(validator, cmbUrl.Text);
            CheckNumber(validator, numGridSize, Properties.Resources.ValNameGridSize);
            CheckNumber(validator, numSnapProximity, Properties.Resources.ValNameSkipSqrs);
            CheckNumber(validator, numSuperSquares, "Every n-th line");
            CheckNumber(validator, numDecimals, "Decimals");

            if (!validator.HasErrors)
            {
                FormsDesignerOptions.BeginUpdate();

                // IsChecked is a nullable bool; comparing with true turns an undetermined state
                // into false.
                FormsDesignerOptions.LegacyFormServerService = radWcf.IsChecked == true;
                // The entered text goes into the history first, so the history XML saved next
                // already contains that URL.
                cmbUrlCentral.SaveCurrentTextToHistory(null);
                FormsDesignerOptions.FormsServerUrlCentral = cmbUrlCentral.Text;
                FormsDesignerOptions.FormsServerUrlHistoryCentral = cmbUrlCentral.GetHistoryXml().OuterXml;
                FormsDesignerOptions.FormServerResourceGroup = SelectedResourceGroup;
                cmbUrl.SaveCurrentTextToHistory(null);
                FormsDesignerOptions.FormsServerUrl = cmbUrl.Text;
                FormsDesignerOptions.FormsServerUrlHistory = cmbUrl.GetHistoryXml().OuterXml;
                FormsDesignerOptions.FormServerLogin = txtLogin.Text;
                FormsDesignerOptions.FormServerPassword = pwdPassword.Password;
                FormsDesignerOptions.SslCertTrustOverride = chkSslOverride.IsChecked == true;

                FormsDesignerOptions.GridSize = numGridSize.Value;
                FormsDesignerOptions.GridSnapProximity = numSnapProximity.Value;
                FormsDesignerOptions.GridLineStyle = (LineStyle)cmbGridLine.SelectedValue;
                FormsDesignerOptions.GridColor = clrGrid.SelectedColor;
                FormsDesignerOptions.GridUseSupergrid = chkSuperGrid.IsChecked == true;
                FormsDesignerOptions.GridSuperSquares = numSuperSquares.Value;
                FormsDesignerOptions.GridSuperColor = clrSuperGrid.SelectedColor;

                FormsDesignerOptions.UseCoordinatesRounding = chkRounding.IsChecked == true;
                FormsDesignerOptions.ControlsCoordsDecimals = numDecimals.Value;

                FormsDesignerOptions.FinishUpdate();
                // open and new designers draw the grid with the saved settings
                Editors.GridLayer.LoadSettings();

                // the status bar shows the server in use; the studio sandbox exists once the add-in is initialized
                if (XamlProjectAddin.StudioSandbox != null)
                    XamlProjectAddin.ShowServerUrl();
            }
        }

        public void LoadOptions()
        {
            bool legacy = FormsDesignerOptions.LegacyFormServerService;
            // Both radio buttons come from one flag, so exactly one of them ends up checked.
            radWcf.IsChecked = legacy;
            radRest.IsChecked = !legacy;
            cmbUrlCentral.SetHistoryXml(FormsDesignerOptions.FormsServerUrlHistoryCentral, FormsDesignerOptions.FormsServerUrlCentral);
            cmbUrl.SetHistoryXml(FormsDesignerOptions.FormsServerUrlHistory, FormsDesignerOptions.FormsServerUrl);

            // the group names come from the server (Load); until then the stored group shows by its Uid
            string group = FormsDesignerOptions.FormServerResourceGroup;
            // A single placeholder group, using the stored Uid as its name, lets the combo show
            // and keep the stored selection before any server list exists; an empty Uid leaves the
            // list empty.
            cmbResGroup.ItemsSource = string.IsNullOrEmpty(group)
                ? null
                : new[] { new UserResourceGroup { Uid = group, Name = group } };
            cmbResGroup.SelectedValue = group;

            txtLogin.Text = FormsDesignerOptions.FormServerLogin;
            pwdPassword.Password = FormsDesignerOptions.FormServerPassword;
            chkSslOverride.IsChecked = FormsDesignerOptions.SslCertTrustOverride;

            // The int cast drops any fractional part, so a stored 7.9 shows as 7.
            numGridSize.Value = (int)FormsDesignerOptions.GridSize;
            numSnapProximity.Value = (int)FormsDesignerOptions.GridSnapProximity;
            cmbGridLine.SelectedValue = FormsDesignerOptions.GridLineStyle;
            clrGrid.SelectedColor = FormsDesignerOptions.GridColor;
            chkSuperGrid.IsChecked = FormsDesignerOptions.GridUseSupergrid;
            numSuperSquares.Value = FormsDesignerOptions.GridSuperSquares;
            clrSuperGrid.SelectedColor = FormsDesignerOptions.GridSuperColor;

            chkRounding.IsChecked = FormsDesignerOptions.UseCoordinatesRounding;
            numDecimals.Value = FormsDesignerOptions.ControlsCoordsDecimals;
        }

        /// <summary>
        /// An URL may be left empty; otherwise it must be absolute.
        /// </summary>
        private static void CheckUrl(MultiValidator validator, string url)
        {
            if (!string.IsNullOrWhiteSpace(url) && !Uri.TryCreate(url, UriKind.Absolute, out _))
                validator.AddError(Properties.Resources.ErrInvalidSvcUri);
        }

        private static void CheckNumber(MultiValidator validator, NumericTextBox box, string valueName)
        {
            // The range check runs only when the box is not empty, so an empty box is never also
            // checked against its interval.
            if (!validator.CheckIsEmpty(box.Text, valueName))
                validator.CheckInterval(box, valueName);
        }

        /// <summary>
        /// Starts the connection test of the central server entered, or stops the running one.
        /// </summary>
        private async void btnTest_Click(object sender, RoutedEventArgs e)
        {
            // A click during a running test only requests cancellation; the running call's finally
            // block clears the field and restores the button label.
            if (_testCTS != null)
            {
                _testCTS.Cancel();
                return;
            }

            // The URL is checked before any test starts, and a bad URL is reported in the result
            // text instead of a dialog.
            if (!Uri.TryCreate(cmbUrlCentral.Text, UriKind.Absolute, out _))
            {
                txtTestResult.Text = Properties.Resources.ErrInvalidSvcUri;
                return;
            }

            // The field is set before the first await, so a click during the test finds it set and
            // cancels instead of starting a second test.
            _testCTS = new CancellationTokenSource();
            btnTest.Content = Properties.Resources.BtnTestConnStop;
            txtTestResult.Text = null;
            try
            {
                // The service is disposed as soon as the test finishes, whether it succeeds or
                // throws.
                using (IFSDesignService service = FormServerServices.CreateDesignService(cmbUrlCentral.Text, SelectedResourceGroup))
                {
                    await service.TestConnectionAsync(_testCTS.Token);
                }
                txtTestResult.Text = Properties.Resources.MsgOptsTestOK;
            }
            catch (OperationCanceledException) when (_testCTS.IsCancellationRequested)
            {
                // The filter keeps this message for cancellations the user asked for; any other
                // OperationCanceledException falls to the general handler and shows its message.
                txtTestResult.Text = Properties.Resources.MsgOptsTestAborted;
            }
            catch (Exception ex)
            {
                txtTestResult.Text = string.Format(Properties.Resources.ErrOptsTest, ex.Message);
            }
            finally
            {
                // Disposing and clearing the source returns the button to its idle state, so the
                // next click starts a fresh test.
                _testCTS.Dispose();
                _testCTS = null;
                btnTest.Content = Properties.Resources.BtnTestConnTest;
            }
        }

        /// <summary>
        /// Lists the resource groups the user may publish under on the central server entered.
        /// </summary>
        private async void btnResGroups_Click(object sender, RoutedEventArgs e)
        {
            // The owner window is looked up before the await, so the dialogs below have a parent.
            Window owner = Window.GetWindow(this);
            // Disabling the button blocks overlapping requests; the finally block enables it again
            // on every path.
            btnResGroups.IsEnabled = false;
            try
            {
                UserResourceGroup[] groups;
                // No group is passed, because the group being chosen here is not yet known.
                using (IFSDesignService service = FormServerServices.CreateDesignService(cmbUrlCentral.Text, null))
                {
                    groups = await service.GetUserResourceGroupsAsync();
                }

                // A null or empty answer shows a warning and leaves the current list and selection
                // untouched.
                if (groups == null || groups.Length == 0)
                {
                    MessageBox.Show(owner, Properties.Resources.MsgUserNoGroupsDetail, Properties.Resources.MsgUserNoResGroups,
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // The selection is read before the items are replaced, because replacing
                // ItemsSource resets it. If the old value is not among the new groups, nothing is
                // selected afterwards.
                string selected = SelectedResourceGroup;
                cmbResGroup.ItemsSource = groups;
                cmbResGroup.SelectedValue = selected;
            }
            catch (Exception ex)
            {
                // On failure the error text goes into a dialog, and the existing list stays as it
                // was.
                MessageBox.Show(owner, string.Format(Properties.Resources.ErrGetResGroups, ex.Message), Properties.Resources.CaptionError,
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                btnResGroups.IsEnabled = true;
            }
        }
    }
}
