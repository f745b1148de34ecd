/*
 * A modal list picker: the constructor fills a sorted view of the given items, and OK or a
 * double-click ends the dialog only when a selection exists.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
namespace Calrerix.Studio.Core.Windows
{
	public partial class SelectWindow : BaseWindow
	{
		public String CustomPrompt
		{
			get
			{
				return txtDesc?.Text;
			}
			set
			{
				txtDesc.Text = value;
			}
		}
		public Object SelectedItem
		{
			get
			{
				return lstItems?.SelectedItem;
			}
		}
		public Object SelectedValue
		{
			get
			{
				return lstItems?.SelectedValue;
			}
		}
		public SelectWindow(String displayMemberPath, String selectedValuePath, IList itemsSource)
		{
			this.InitializeComponent();
			// Items are shown through a ListCollectionView sorted ascending by the display member
			// path; without one, a default SortDescription is added.
			ListCollectionView lcw = new ListCollectionView(itemsSource);
			if (!String.IsNullOrEmpty(displayMemberPath))
			{
				lcw.SortDescriptions.Add(new SortDescription(displayMemberPath,
					ListSortDirection.Ascending));
			}
			else
			{
				lcw.SortDescriptions.Add(new SortDescription());
			}
			lstItems.SelectedValuePath = selectedValuePath;
			lstItems.DisplayMemberPath = displayMemberPath;
			lstItems.ItemsSource = lcw;
			lstItems.Focus();
		}
		private bool ValidateData()
		{
			var validator = new MultiValidator();
			validator.CheckIsNull(lstItems.SelectedItem, "SelectedItem");
			if (validator.HasErrors)
			{
				validator.ShowErrors(this);
				return false;
			}
			return true;
		}
		private void TryFinishSelect()
		{
			if (ValidateData())
			{
				// A valid selection sets DialogResult to true, which closes the dialog. On failure
				// it stays null, so the dialog remains open after the errors are shown.
				this.DialogResult = true;
			}
			else
			{
				this.DialogResult = null;
			}
		}
		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			TryFinishSelect();
		}
		private void lstItems_DoubleClick(object sender, MouseButtonEventArgs e)
		{
			// Only a double-click on an element that carries a data context tries to finish.
			if ((e.OriginalSource as FrameworkElement).DataContext != null)
			{
				TryFinishSelect();
			}
		}
	}
}
