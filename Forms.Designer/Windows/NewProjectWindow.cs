/*
 * Dialog that collects a project type, a project name and a target folder. The tree is bound to
 * ProjectTypeManager.ProjectTypes in the constructor, and its first entry is selected once the
 * window has loaded and item containers exist. OK validates all three inputs together, listing
 * every problem in one message box, and sets the dialog result to true or null; Cancel sets false.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;

using Calrerix.Studio.Core.Project;
using Calrerix.Studio.Projects;
using Calrerix.Studio.Properties;

namespace Calrerix.Studio.Windows
{
	public class NewProjectWindow : Window, IComponentConnector
	{
		#region Constructors

		public NewProjectWindow()
		{
			this.InitializeComponent();
			txtName.Focus();
			InitializeProjectTypes();
		}

		public NewProjectWindow(Window owner)
			: this()
		{
			Owner = owner;
		}

		#endregion Constructors

		#region Properties

		public string ProjectPath
		{
			get { return txtPath.Text; }
			set { txtPath.Text = value; }
		}

		/// <summary>
		/// Empty unless a type is selected and a name is typed; "demo" with a type extension of
		/// ".ext" gives "demo.ext".
		/// </summary>
		public string ProjectName
		{
			get
			{
				ProjectType projectType = treeProjectType.SelectedItem as ProjectType;

				if ((projectType != null) && !string.IsNullOrEmpty(txtName.Text))
					return System.IO.Path.ChangeExtension(txtName.Text, projectType.FileExtension);

				return string.Empty;
			}
		}

		public ProjectType SelectedProjectType
		{
			get { return treeProjectType.SelectedItem as ProjectType; }
		}

		#endregion Properties

		/// <summary>
		/// Items is cleared before ItemsSource is assigned because WPF refuses an ItemsSource while
		/// Items holds entries.
		/// </summary>
		private void InitializeProjectTypes()
		{
			treeProjectType.BeginInit();
			treeProjectType.Items.Clear();
			treeProjectType.ItemsSource = ProjectTypeManager.ProjectTypes;
			treeProjectType.EndInit();
		}

		/// <summary>
		/// The folder is checked against Path.GetInvalidPathChars, which allows separators, and the
		/// name against GetInvalidFileNameChars, which does not. invalidNameChars keeps the set
		/// from the last check that ran, so it holds the file-name set whenever a name is typed,
		/// even if only the path failed.
		/// </summary>
		private bool ValidateData()
		{
			StringBuilder sb = new StringBuilder();
			bool isValidPathName = true;
			char[] invalidNameChars = null;

			if (treeProjectType.SelectedItem == null)
			{
				sb.AppendLine(Properties.Resources.ErrNoProjectType);
			}

			if (txtPath.Text.Length == 0)
			{
				sb.AppendLine(Properties.Resources.ErrNoProjectPath);
			}
			else
			{
				invalidNameChars = System.IO.Path.GetInvalidPathChars();

				if (!InvalidItemNames.Validate(ProjectPath, invalidNameChars))
				{
					isValidPathName = false;
					sb.AppendLine(Properties.Resources.ErrInvalidProjPath);
				}
			}

			if (txtName.Text.Length == 0)
			{
				sb.AppendLine(Properties.Resources.ErrNoProjectName);
			}
			else
			{
				invalidNameChars = System.IO.Path.GetInvalidFileNameChars();

				if (!InvalidItemNames.Validate(ProjectName, invalidNameChars))
				{
					isValidPathName = false;
					sb.AppendLine(Properties.Resources.ErrInvalidProjName);
				}
			}

			// One shared bad-character line follows the specific path and name errors.
			if (!isValidPathName)
			{
				sb.AppendLine(InvalidItemNames.BuildMessage(Properties.Resources.ErrBadItemName, invalidNameChars));
			}

			if (sb.Length > 0)
			{
				MessageBox.Show(this, sb.ToString(), Properties.Resources.CaptionTrouble, MessageBoxButton.OK, MessageBoxImage.Stop, MessageBoxResult.OK);
				return false;
			}

			return true;
		}

		#region Control Events

		/// <summary>
		/// Opens the WinForms folder browser at the current text and copies the choice back only on
		/// OK.
		/// </summary>
		private void btnBrowse_Click(object sender, RoutedEventArgs e)
		{
			System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();

			dlg.SelectedPath = txtPath.Text;
			dlg.Description = Properties.Resources.StrNewProject;
			dlg.ShowNewFolderButton = true;

			if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				txtPath.Text = dlg.SelectedPath;
			}
		}

		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			if (ValidateData())
			{
				DialogResult = true;
			}
			else
			{
				DialogResult = null;
			}
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}

		/// <summary>
		/// ContainerFromIndex yields the TreeViewItem for the first bound project type; selecting
		/// it sets SelectedItem, which ProjectName and validation read.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			if (treeProjectType.Items.Count > 0)
			{
				((TreeViewItem)treeProjectType.ItemContainerGenerator.ContainerFromIndex(0)).IsSelected = true;
			}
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
			Uri resourceLocator = new Uri("/Forms.Designer;component/windows/newprojectwindow.xaml", UriKind.Relative);
			Application.LoadComponent(this, resourceLocator);
		}

		[DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0"), EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
				case 1:
					((NewProjectWindow)target).Loaded += new RoutedEventHandler(this.Window_Loaded);
					return;

				case 2:
					this.treeProjectType = (TreeView)target;
					return;

				case 3:
					this.txtName = (TextBox)target;
					return;

				case 4:
					this.txtPath = (TextBox)target;
					return;

				case 5:
					this.btnBrowse = (Button)target;
					this.btnBrowse.Click += new RoutedEventHandler(this.btnBrowse_Click);
					return;

				case 6:
					this.btnOK = (Button)target;
					this.btnOK.Click += new RoutedEventHandler(this.btnOK_Click);
					return;

				case 7:
					this.btnCancel = (Button)target;
					this.btnCancel.Click += new RoutedEventHandler(this.btnCancel_Click);
					return;
			}
			this._contentLoaded = true;
		}

		internal TreeView treeProjectType;
		internal TextBox txtName;
		internal TextBox txtPath;
		internal Button btnBrowse;
		internal Button btnOK;
		internal Button btnCancel;
		private bool _contentLoaded;
	}
}
