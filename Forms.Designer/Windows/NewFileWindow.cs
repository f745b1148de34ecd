/*
 * Dialog that asks for a file name and one document type of a given project type, then exposes the
 * name with that type's extension applied. The owner-and-project-type constructor fills the type
 * list and selects the first entry; the parameterless constructor leaves the list empty. OK runs
 * validation through MultiValidator and sets DialogResult to true only when no errors are
 * reported.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;

using Calrerix.Studio.Core;
using Calrerix.Studio.Core.Project;
using Calrerix.Studio.Properties;

namespace Calrerix.Studio.Windows
{
	public class NewFileWindow : Window, IComponentConnector
	{
		/// <summary>
		/// Source of the offered document types; null when the parameterless constructor is used.
		/// </summary>
		private ProjectType _projectType;

		public NewFileWindow()
		{
			this.InitializeComponent();
			txtName.Focus();
		}

		public NewFileWindow(Window owner, ProjectType projectType)
			: this()
		{
			if (projectType == null)
				throw new ArgumentNullException(@"projectType");

			_projectType = projectType;
			Owner = owner;

			InitializeDocumentTypes();
		}

		/// <summary>
		/// Path.ChangeExtension replaces or appends the extension, so "report.txt" with a type
		/// extension of ".ext" gives "report.ext"; an empty name gives an empty string.
		/// </summary>
		public string FileName
		{
			get
			{
				if (!string.IsNullOrEmpty(txtName.Text))
					return System.IO.Path.ChangeExtension(txtName.Text, SelectedFileType.FileExtension);

				return string.Empty;
			}
		}

		public DocumentType SelectedFileType
		{
			get { return (lstFileType == null) ? null : lstFileType.SelectedItem as DocumentType; }
		}

		/// <summary>
		/// Offers only non-virtual types that have an editor type, with BeginInit and EndInit
		/// around the rebuild.
		/// </summary>
		private void InitializeDocumentTypes()
		{
			lstFileType.BeginInit();
			lstFileType.Items.Clear();

			foreach (DocumentType docType in _projectType.DocumentTypes.Values.Where(dt => !dt.IsVirtual && (dt.EditorType != null)))
			{
				AddDocumentType(docType);
			}

			if (lstFileType.Items.Count > 0)
				lstFileType.SelectedIndex = 0;

			lstFileType.EndInit();
		}

		private void AddDocumentType(DocumentType docType)
		{
			if (docType == null)
				throw new ArgumentNullException(@"docType");

			lstFileType.Items.Add(docType);
		}

		/// <summary>
		/// The file name check runs only when CheckIsEmpty returns false and a type is selected,
		/// because FileName dereferences SelectedFileType. Returns null on errors rather than
		/// false, which Cancel uses.
		/// </summary>
		private bool? ValidateData()
		{
			MultiValidator validator = new MultiValidator();

			validator.CheckIsNull(lstFileType.SelectedItem, Properties.Resources.ErrNoFileType);

			if (!validator.CheckIsEmpty(txtName.Text, "File Name") && (SelectedFileType != null))
			{
				validator.CheckFileName("File Name", FileName);
			}

			if (validator.HasErrors)
			{
				validator.ShowErrors(this);
				return null;
			}

			return true;
		}

		#region Control Events

		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = ValidateData();
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}

		#endregion Control Events

		[DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (this._contentLoaded)
			{
				return;
			}
			this._contentLoaded = true;
			Uri resourceLocator = new Uri("/Forms.Designer;component/windows/newfilewindow.xaml", UriKind.Relative);
			Application.LoadComponent(this, resourceLocator);
		}

		[DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0"), EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
				case 1:
					this.lstFileType = (ListView)target;
					return;

				case 2:
					this.txtDetails = (TextBox)target;
					return;

				case 3:
					this.txtName = (TextBox)target;
					return;

				case 4:
					this.btnOK = (Button)target;
					this.btnOK.Click += new RoutedEventHandler(this.btnOK_Click);
					return;

				case 5:
					this.btnCancel = (Button)target;
					this.btnCancel.Click += new RoutedEventHandler(this.btnCancel_Click);
					return;
			}
			this._contentLoaded = true;
		}

		internal ListView lstFileType;
		internal TextBox txtDetails;
		internal TextBox txtName;
		internal Button btnOK;
		internal Button btnCancel;
		private bool _contentLoaded;
	}
}
