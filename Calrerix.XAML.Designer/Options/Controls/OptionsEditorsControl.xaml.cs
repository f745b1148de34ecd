/*
 * Copies three forms designer settings between FormsDesignerOptions and the check boxes and units
 * combo box: LoadOptions fills the controls, and SaveOptions writes them back only when the
 * validator reports no errors.
 */
using System.Windows.Controls;
using Calrerix.Studio.Core;
using Calrerix.Studio.Core.Designers;
using Calrerix.Studio.Core.Options;

namespace Calrerix.XAML.Designer.Options.Controls
{
    /// <summary>
    /// Interaction logic for OptionsEditorsControl.xaml
    /// </summary>
    public partial class OptionsEditorsControl : UserControl, IStudioOptions
    {
        public OptionsEditorsControl()
        {
            InitializeComponent();
            this.Background = null;
        }

        public void SaveOptions(MultiValidator validator)
        {
            // If there is any validation error, nothing is written and the stored values stay as
            // they were.
            if (!validator.HasErrors)
            {
                FormsDesignerOptions.CodeEditorMaximizeWindow = chkMaximize.IsChecked;
                FormsDesignerOptions.DesignerDefaultFontSizeUnits = (FontSizeUnit)cmbUnits.SelectedValue;
                // An unchecked or indeterminate box both store false here, while the maximize
                // setting above keeps a null state as is.
                FormsDesignerOptions.DesignerUseGridOnFormOpen = chkUseGrid.IsChecked == true;
            }
        }

        public void LoadOptions()
        {
            chkMaximize.IsChecked = FormsDesignerOptions.CodeEditorMaximizeWindow;
            cmbUnits.SelectedValue = FormsDesignerOptions.DesignerDefaultFontSizeUnits;
            chkUseGrid.IsChecked = FormsDesignerOptions.DesignerUseGridOnFormOpen;
        }
    }
}
