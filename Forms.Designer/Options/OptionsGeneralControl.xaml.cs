/*
 * Copies the stored recycle-bin flag into the chkRecycle checkbox in LoadOptions and writes the
 * checkbox state back in SaveOptions.
 */
namespace Calrerix.Studio.Options {
    using System.Windows;
    using System.Windows.Controls;
    using Calrerix.Studio.Core;
    using Calrerix.Studio.Core.Options;
    using Calrerix.Studio.Core.Configuration;

    /// <summary>
    /// Interaction logic for OptionsGeneralControl.xaml
    /// </summary>
    public partial class OptionsGeneralControl : UserControl, IStudioOptions {

        public OptionsGeneralControl() {
            InitializeComponent();
        }

        public void SaveOptions(MultiValidator validator) {
            // IsChecked is a nullable bool, so comparing with true stores false for both unchecked
            // and indeterminate (null).
            StudioConfig.UseRecycleBin = chkRecycle.IsChecked == true;
        }

        public void LoadOptions() {
            // chkRecycle exists only after InitializeComponent has run in the constructor.
            chkRecycle.IsChecked = StudioConfig.UseRecycleBin;
        }
    }
}
