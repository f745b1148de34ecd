/*
 * Builds a dialog for naming a new form view, checking that name and optionally picking an
 * existing view whose pages container is copied. The constructor fills the copy list, and OK
 * closes the dialog only after ValidateData accepts the entered name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Calrerix.Forms.Silverlight.Controls;
using Calrerix.Studio.Core;
using Calrerix.XAML.Designer.Data;

namespace Calrerix.XAML.Designer.Windows
{
    /// <summary>
    /// Interaction logic for NewFormViewWindow.xaml
    /// </summary>
    public partial class NewFormViewWindow
    {
        private IList<FormViewItem> _existingViews;

        public string ViewName
        {
            get { return txtName.Text; }
            set { txtName.Text = value; }
        }

        public string ViewDescription
        {
            get { return txtDesc.Text; }
            set { txtDesc.Text = value; }
        }

        public NDFormPagesContainer ViewToCopy
        {
            // The "<do not copy>" placeholder carries null data, so choosing it makes this
            // property return null through the null-conditional access.
            get { return (cmbCopy.SelectedItem as FormViewItem).Data?.Container; }
        }

        public NewFormViewWindow()
        {
            InitializeComponent();
        }

        public NewFormViewWindow(IEnumerable<FormViewItem> existingViews)
            :this()
        {
            _existingViews = new List<FormViewItem>(existingViews.OrderBy(v => v.Name));
            // The placeholder is inserted after sorting so it always stays first, and index 0 is
            // the fallback selection below.
            _existingViews.Insert(0, new FormViewItem("<do not copy>", null, false));
            cmbCopy.ItemsSource = _existingViews;

            // Preselects the view named exactly "BaseView" when present; otherwise the placeholder
            // is selected.
            var item = _existingViews.FirstOrDefault(v => v.Name == "BaseView");
            if (item != null)
                cmbCopy.SelectedItem = item;
            else
                cmbCopy.SelectedIndex = 0;
        }

        private bool ValidateData()
        {
            var validator = new MultiValidator();
            validator.CheckIsEmpty(txtName.Text, "Name");
            validator.CheckFileName(txtName.Text, "Name");
            validator.CheckIsValidName(txtName.Text, "Name");
            // The name comparison ignores case, so "baseview" clashes with "BaseView"; with the
            // parameterless constructor the list is null and this check is skipped.
            if (_existingViews != null && _existingViews.Any(v => string.Compare(v.Name, this.ViewName, true) == 0))
                validator.AddError(Properties.Resources.ErrFormViewNameExists);

            if (validator.HasErrors)
            {
                validator.ShowErrors(this, this.Title);
                return false;
            }

            return true;
        }

        /// <summary>
        /// ОК
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult is set only when the name is valid, so an invalid name leaves the
            // dialog open with its errors shown.
            if (ValidateData())
                this.DialogResult = true;

            e.Handled = true;
        }
    }
}
