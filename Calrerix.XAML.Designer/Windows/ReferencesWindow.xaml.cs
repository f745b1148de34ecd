/*
 * Edits a list of referenced assembly file names held directly in a list box. The caller fills
 * References, Add picks files and stores only their file names, and Remove deletes the selected
 * entries. OK returns a true dialog result, and the caller reads References back. The intro label
 * names the code framework passed to the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Calrerix.Controls.Design;
using Calrerix.XAML.Designer.Data;

namespace Calrerix.XAML.Designer.Windows
{
    /// <summary>
    /// Edits the list of assemblies (file names, e.g. "MyControls.dll") the form refers to besides
    /// the ones its XAML namespaces name.
    /// </summary>
    public partial class ReferencesWindow : Window
    {
        /// <param name="codeFramework">Framework the form is written for (the assemblies must target it).</param>
        public ReferencesWindow(ECodeFramework codeFramework)
        {
            InitializeComponent();
            lblInfo.Text = string.Format("Assemblies referenced by the form (they must be built for {0}):", codeFramework);
        }

        /// <summary>
        /// The referenced assemblies.
        /// </summary>
        public List<string> References
        {
            // The list box items are the only store; each read builds a new list from them.
            get { return lstReferences.Items.OfType<string>().ToList(); }
            set
            {
                lstReferences.Items.Clear();
                if (value != null)
                {
                    foreach (var reference in value)
                        lstReferences.Items.Add(reference);
                }
            }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog
            {
                Filter = Properties.Resources.FilterAssembly,
                Title = Properties.Resources.CaptionAssembly,
                Multiselect = true,
                CheckFileExists = true,
                CheckPathExists = true
            };
            // Cancel or closing the dialog gives false or null, and nothing is added.
            if (dlg.ShowDialog(this) != true)
                return;

            foreach (var fileName in dlg.FileNames)
            {
                // Each file that AssemblyItem.FromFileName returns null for is reported and
                // skipped; the other picked files are still added.
                if (AssemblyItem.FromFileName(fileName) == null)
                {
                    MessageBox.Show(this, string.Format(Properties.Resources.ErrReferenceNotAssembly, fileName),
                        Properties.Resources.CaptionWarning, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    continue;
                }

                // Only the file name is kept, so C:\a\X.dll and D:\b\x.dll count as the same
                // reference under the case-insensitive check below.
                var reference = Path.GetFileName(fileName);
                if (lstReferences.Items.OfType<string>().Any(r => string.Equals(r, reference, StringComparison.OrdinalIgnoreCase)))
                {
                    MessageBox.Show(this, Properties.Resources.ErrReferenceExists, Properties.Resources.CaptionWarning,
                        MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    continue;
                }
                lstReferences.Items.Add(reference);
            }
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            // Copied to an array first, because removing items changes SelectedItems while it is
            // being enumerated.
            foreach (var reference in lstReferences.SelectedItems.OfType<string>().ToArray())
                lstReferences.Items.Remove(reference);
        }

        private void lstReferences_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Remove is usable only while at least one entry is selected.
            btnRemove.IsEnabled = lstReferences.SelectedItems.Count > 0;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
