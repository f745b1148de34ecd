/*
 * Shows an exception chain in a dialog: the message of each exception level, with MultiException
 * members listed under their parent, optionally followed by one stack trace. Exception must be set
 * before the window loads, because Window_Loaded copies the saved word-wrap and details
 * preferences into the two checkboxes and then renders the text once. Toggling the details
 * checkbox re-renders the text; toggling wrap only changes TextWrapping. On close the checkbox
 * states are written back to StudioConfig, so the next window opens with them.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;

using Calrerix.Studio.Core;
using Calrerix.Studio.Core.Configuration;
using Calrerix.Studio.Core.Exceptions;

namespace Calrerix.Studio.Windows
{
	public class ExceptionWindow : Window, IComponentConnector
	{
		/// <summary>
		/// Exception being displayed; ShowErrorMessage renders nothing while it is null.
		/// </summary>
		private Exception _ex;

		public ExceptionWindow()
		{
			this.InitializeComponent();
		}

		public Exception Exception
		{
			get { return _ex; }
			set { _ex = value; }
		}

		public bool ErrorTextWrap
		{
			get { return txtError.TextWrapping == TextWrapping.Wrap; }
		}

		public bool IsWarning
		{
			get;
			set;
		}

		/// <summary>
		/// Persists both checkbox states after base close handling; Window_Loaded reads them back.
		/// </summary>
		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);

			StudioConfig.WordWrapExceptions = (chkWrap.IsChecked == true);
			StudioConfig.ShowErrorDetails = (chkTrace.IsChecked == true);
		}

		/// <summary>
		/// Walks the InnerException chain, writing each message followed by a blank line. A
		/// MultiException also lists each inner exception's message, indented two spaces, under a
		/// dash rule. For A wrapping B the result is "A", blank, "B", blank.
		/// </summary>
		private string BuildExceptionMessage(Exception ex)
		{
			StringBuilder sb = new StringBuilder();

			while (ex != null)
			{
				sb.AppendLine(ex.Message);

				if (ex is MultiException)
				{
					sb.AppendLine(@"----------------------------------------");

					foreach (Exception innerEx in ((MultiException)ex).InnerExceptions)
					{
						sb.Append(@"  ");
						sb.AppendLine(innerEx.Message);
					}
				}

				sb.AppendLine();
				ex = ex.InnerException;
			}

			return sb.ToString();
		}

		#region Control Events

		/// <summary>
		/// The trace handlers are attached only after IsChecked is set from config, so that
		/// assignment cannot render before the explicit ShowErrorMessage call. The wrap checkbox is
		/// already wired in Connect, so setting it applies wrapping through chkWrap_Checked.
		/// </summary>
		void Window_Loaded(object sender, RoutedEventArgs e)
		{
			chkWrap.IsChecked = (StudioConfig.WordWrapExceptions == true);
			chkTrace.IsChecked = (StudioConfig.ShowErrorDetails == true);
			chkTrace.Checked += chkTrace_Checked;
			chkTrace.Unchecked += chkTrace_Unchecked;
			ShowErrorMessage(chkTrace.IsChecked == true);
			Activate();
		}

		/// <summary>
		/// Trailing blank lines of the message block are trimmed before the details rule. With
		/// details on, only the first stack trace found down the chain is appended, stepping into
		/// the first member of a MultiException. If _ex is null the text box keeps its current
		/// text.
		/// </summary>
		private void ShowErrorMessage(bool showDetails)
		{
			if (_ex != null)
			{
				StringBuilder sb = new StringBuilder();
				sb.AppendLine(BuildExceptionMessage(_ex).TrimEnd());

				if (showDetails)
				{
					sb.AppendLine(@"-------------------------------");

					Exception ex = _ex;

					while (ex != null)
					{
						if (ex is MultiException)
							ex = ((MultiException)ex).InnerExceptions[0];

						if (ex.StackTrace != null)
						{
							sb.AppendLine(ex.StackTrace);
							break;
						}

						ex = ex.InnerException;
					}
				}

				txtError.Text = sb.ToString();
			}

			// Swaps the error icon for the warning icon; when IsWarning is false neither icon is
			// touched.
			if (IsWarning)
			{
				icoError.Visibility = Visibility.Collapsed;
				icoWarning.Visibility = Visibility.Visible;
			}
		}

		private void btnCopy_Click(object sender, RoutedEventArgs e)
		{
			if (!string.IsNullOrEmpty(txtError.Text))
				Clipboard.SetText(txtError.Text);
		}

		private void chkWrap_Checked(object sender, RoutedEventArgs e)
		{
			txtError.TextWrapping = TextWrapping.Wrap;
		}

		private void chkWrap_Unchecked(object sender, RoutedEventArgs e)
		{
			txtError.TextWrapping = TextWrapping.NoWrap;
		}

		private void chkTrace_Checked(object sender, RoutedEventArgs e)
		{
			ShowErrorMessage(true);
		}

		private void chkTrace_Unchecked(object sender, RoutedEventArgs e)
		{
			ShowErrorMessage(false);
		}

		#endregion Control Events

		/// <summary>
		/// Loads the markup once; the _contentLoaded flag turns later calls into no-ops, and
		/// loading calls Connect for each named element.
		/// </summary>
		[DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (this._contentLoaded)
			{
				return;
			}
			this._contentLoaded = true;
			Uri resourceLocator = new Uri("/Forms.Designer;component/windows/exceptionwindow.xaml", UriKind.Relative);
			Application.LoadComponent(this, resourceLocator);
		}

		/// <summary>
		/// Binds each connection id to its element; chkTrace (id 8) gets no handlers here because
		/// Window_Loaded attaches them.
		/// </summary>
		[DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0"), EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
				case 1:
					((ExceptionWindow)target).Loaded += new RoutedEventHandler(this.Window_Loaded);
					return;

				case 2:
					this.icoError = (Image)target;
					return;

				case 3:
					this.icoWarning = (Image)target;
					return;

				case 4:
					this.txtError = (TextBox)target;
					return;

				case 5:
					this.btnCopy = (Button)target;
					this.btnCopy.Click += new RoutedEventHandler(this.btnCopy_Click);
					return;

				case 6:
					this.btnOK = (Button)target;
					return;

				case 7:
					this.chkWrap = (CheckBox)target;
					this.chkWrap.Checked += new RoutedEventHandler(this.chkWrap_Checked);
					this.chkWrap.Unchecked += new RoutedEventHandler(this.chkWrap_Unchecked);
					return;

				case 8:
					this.chkTrace = (CheckBox)target;
					return;
			}
			this._contentLoaded = true;
		}

		internal Image icoError;
		internal Image icoWarning;
		internal TextBox txtError;
		internal Button btnCopy;
		internal Button btnOK;
		internal CheckBox chkWrap;
		internal CheckBox chkTrace;
		private bool _contentLoaded;
	}
}
