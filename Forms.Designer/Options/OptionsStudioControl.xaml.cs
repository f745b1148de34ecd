/*
 * Edits the studio's recycle-bin and update settings: LoadOptions copies StudioConfig values into
 * the check boxes, SaveOptions writes them back, and a button runs an update check.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Calrerix.Studio.Core;
using Calrerix.Studio.Core.Options;
using Calrerix.Studio.Core.Configuration;

namespace Calrerix.Studio.Options
{
	/// <summary>
	/// Interaction logic for OptionsStudioControl.xaml
	/// </summary>
	public partial class OptionsStudioControl : UserControl, IStudioOptions
    {
        /// <summary>
        /// Sandbox
        /// </summary>
        private IStudioSandbox _sandbox;


        /// <summary>
        /// Конструктор. Инициализация компонентов.
        /// </summary>
        public OptionsStudioControl(IStudioSandbox sandbox)
		{
			InitializeComponent();
            _sandbox = sandbox;
        }

        /// <summary>
        /// Сохранить настройки.
        /// </summary>
        public void SaveOptions(MultiValidator validator)
        {
            // The three writes sit between BeginUpdate and FinishUpdate so they are applied to
            // StudioConfig as one update; a check box left null is saved as false.
            StudioConfig.BeginUpdate();

            // general
            StudioConfig.UseRecycleBin = chkRecycle.IsChecked == true;

            // updates
            StudioConfig.VersionUpdateEnabled = chkUpdate.IsChecked == true;
            StudioConfig.VersionUpdateAllowPrerelease = chkPrerelease.IsChecked == true;

            StudioConfig.FinishUpdate();
        }

        /// <summary>
        /// Load settings.
        /// </summary>
        public void LoadOptions()
        {
            chkRecycle.IsChecked = StudioConfig.UseRecycleBin;

            chkUpdate.IsChecked = StudioConfig.VersionUpdateEnabled;
            chkPrerelease.IsChecked = StudioConfig.VersionUpdateAllowPrerelease;
        }

        /// <summary>
        /// Check updates
        /// </summary>
        private void CheckUpdates_Click(object sender, RoutedEventArgs e)
        {
            // The owning window is looked up once and passed to whichever UpdateManager call runs.
            var window = Window.GetWindow(this);
            try
            {
                // The wait cursor is set inside try so that finally resets it even when the check
                // or update throws.
                this.Cursor = System.Windows.Input.Cursors.Wait;
                // проверяем обновление
                if (UpdateManager.CheckVersion(chkPrerelease.IsChecked == true))
                {
                    // обновляемся
                    UpdateManager.Update(window);
                }
                else
                {
                    UpdateManager.ShowUptodate(window);
                }
            }
            catch (Exception ex)
            {
                // When a sandbox was supplied, the error is shown through it; otherwise the
                // exception is thrown on to the caller.
                if(_sandbox != null)
                {
                    _sandbox.ShowException(ex);
                }
                else
                {
                    throw ex;
                }
            }
            finally
            {
                // Null clears the local cursor, so the control goes back to the cursor it
                // inherits.
                this.Cursor = null;
            }
        }
    }
}
