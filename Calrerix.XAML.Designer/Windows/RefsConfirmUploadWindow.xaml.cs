/*
 * Shows a confirmation list of assemblies, each dictionary key followed by the items in its list.
 * Every row wraps an item with an upload flag, and one check box sets that flag on all rows at
 * once. After OK sets DialogResult, the caller reads the rows still flagged through
 * GetSelectedItems.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Calrerix.XAML.Designer.Data;

namespace Calrerix.XAML.Designer.Windows
{
    /// <summary>
    /// Interaction logic for RefsConfirmUploadWindow.xaml
    /// </summary>
    public partial class RefsConfirmUploadWindow
    {
        public RefsConfirmUploadWindow(IDictionary<AssemblyItem, IList<AssemblyItem>> items)
        {
            InitializeComponent();
            // The window icon comes from the image resource keyed "IcoRefs" in this window's
            // resources.
            Image image = this.Resources["IcoRefs"] as Image;
            Icon = image.Source;

            // Rows are flattened in dictionary order: each key row is created with false, and the
            // items listed under it are created with true.
            foreach (var dem in items)
            {
                lstItems.Items.Add(new AssemblyItemWrap(dem.Key, false));

                foreach (AssemblyItem it in dem.Value)
                {
                    lstItems.Items.Add(new AssemblyItemWrap(it, true));
                }
            }
        }


        /// <summary>
        /// Получить выделенные (не игнорируемые) элементы из окна
        /// </summary>
        /// <returns></returns>
        public IList<AssemblyItem> GetSelectedItems()
        {
            // read after the dialog has closed: the list keeps its items
            return lstItems.Items.OfType<AssemblyItemWrap>().Where(aiw => aiw.IsUpload).Select(aiw => aiw.Item).ToList();
        }

        private void SetCheckedAllItems(bool check)
        {
            // Key rows and item rows are all set to the same value, whichever one the check box
            // reports.
            foreach (AssemblyItemWrap aiw in lstItems.Items)
            {
                aiw.IsUpload = check;
            }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            SetCheckedAllItems(true);
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            SetCheckedAllItems(false);
        }

        /// <summary>
        /// ОК
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
