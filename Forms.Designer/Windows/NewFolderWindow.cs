/*
 * Dialog that asks for a folder name and exposes it through FolderName. OK checks that the name is
 * non-empty and has none of the characters from Path.GetInvalidFileNameChars, showing any problem
 * in a message box. The dialog result becomes true on success and null otherwise, while Cancel
 * sets false.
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
using Calrerix.Studio.Properties;

namespace Calrerix.Studio.Windows
{
	public class NewFolderWindow : Window, IComponentConnector
	{
		public NewFolderWindow()
		{
			this.InitializeComponent();
			txtName.Focus();
		}

		public NewFolderWindow(Window owner)
			: this()
		{
			Owner = owner;
		}

		public string FolderName
		{
			get { return txtName.Text; }
		}

		/// <summary>
		/// Messages collect in a StringBuilder and a non-empty builder means failure. File-name
		/// characters are used instead of path characters, so directory separators are rejected and
		/// the name stays a single folder.
		/// </summary>
		private bool ValidateData()
		{
			StringBuilder sb = new StringBuilder();

			if (txtName.Text.Length == 0)
			{
				sb.AppendLine(Properties.Resources.ErrNoFolderName);
			}
			else
			{
				char[] invalidNameChars = Path.GetInvalidFileNameChars();

				if (!InvalidItemNames.Validate(FolderName, invalidNameChars))
				{
					sb.AppendLine(InvalidItemNames.BuildMessage(Properties.Resources.ErrBadItemName, invalidNameChars));
				}
			}

			if (sb.Length > 0)
			{
				MessageBox.Show(this, sb.ToString(), Properties.Resources.CaptionTrouble, MessageBoxButton.OK, MessageBoxImage.Stop, MessageBoxResult.OK);
				return false;
			}

			return true;
		}

		#region Control Events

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

		#endregion Control Events

		[DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (this._contentLoaded)
			{
				return;
			}
			this._contentLoaded = true;
			Uri resourceLocator = new Uri("/Forms.Designer;component/windows/newfolderwindow.xaml", UriKind.Relative);
			Application.LoadComponent(this, resourceLocator);
		}

		/// <summary>
		/// Maps connection ids to the name box and the two buttons, attaching the click handlers.
		/// </summary>
		[DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0"), EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
				case 1:
					this.txtName = (TextBox)target;
					return;

				case 2:
					this.btnOK = (Button)target;
					this.btnOK.Click += new RoutedEventHandler(this.btnOK_Click);
					return;

				case 3:
					this.btnCancel = (Button)target;
					this.btnCancel.Click += new RoutedEventHandler(this.btnCancel_Click);
					return;
			}
			this._contentLoaded = true;
		}

		internal TextBox txtName;
		internal Button btnOK;
		internal Button btnCancel;
		private bool _contentLoaded;
	}
}
