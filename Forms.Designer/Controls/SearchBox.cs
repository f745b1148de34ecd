/*
 * A templated find bar whose template supplies a text box and previous, next and close buttons,
 * located by name in OnApplyTemplate. Their clicks are raised again as the Previous, Next and
 * Closed events, with this control as sender. Return raises Next, and Escape closes. Closing
 * collapses the control, clears IsInvalid and raises Closed. Text and HasText read the template's
 * text box, so before the template is applied Text returns null and setting it does nothing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Calrerix.Studio.Controls
{
	public class SearchBox : System.Windows.Controls.Control
	{
		private TextBox _txtText;
		static SearchBox()
		{
			IsInvalidProperty = DependencyProperty.Register(nameof(IsInvalid), typeof(bool), typeof(SearchBox), new PropertyMetadata(false));
			DefaultStyleKeyProperty.OverrideMetadata(typeof(SearchBox), new FrameworkPropertyMetadata(typeof(SearchBox)));
		}
		public bool HasText
		{
			get { return _txtText != null && !string.IsNullOrEmpty(_txtText.Text); }
		}
		public string Text
		{
			get { return _txtText == null ? null : _txtText.Text; }
			set
			{
				if (_txtText != null)
					_txtText.Text = value;
			}
		}
		public static readonly DependencyProperty IsInvalidProperty;
		public bool IsInvalid
		{
			get { return (bool)GetValue(IsInvalidProperty); }
			set { SetValue(IsInvalidProperty, value); }
		}

		public event RoutedEventHandler Previous;
		public event RoutedEventHandler Next;
		public event RoutedEventHandler Closed;

		public void Open()
		{
			Visibility = Visibility.Visible;

			Focus();
			if (_txtText != null)
			{
				_txtText.Focus();
				_txtText.SelectAll();
			}
		}
		
		public void Close()
		{
			Visibility = Visibility.Collapsed;

			OnClosed(new RoutedEventArgs());
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			var btnPrev = Template.FindName("btnPrev", this) as Button;
			if (btnPrev != null)
				btnPrev.Click += btnPrev_Click;

			// The same local is reused for each button, and a part that is not found is simply
			// left unwired.
			btnPrev = Template.FindName("btnNext", this) as Button;
			if (btnPrev != null)
				btnPrev.Click += btnNext_Click;

			btnPrev = Template.FindName("btnClose", this) as Button;
			if (btnPrev != null)
				btnPrev.Click += btnClose_Click;

			_txtText = Template.FindName("txtText", this) as TextBox;
			if (_txtText != null)
			{
				_txtText.Focus();
				_txtText.SelectAll();
			}
		}

		private void btnPrev_Click(object sender, RoutedEventArgs e)
		{
			if (Previous != null)
				Previous(this, e);
		}

		private void btnNext_Click(object sender, RoutedEventArgs e)
		{
			if (Next != null)
				Next(this, e);
		}

		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Runs in the preview phase, so Return and Escape are acted on before the inner text box
		/// receives them, and both keys are marked handled.
		/// </summary>
		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			base.OnPreviewKeyDown(e);

			if (e.Key == Key.Return)
			{
				if (Next != null)
					Next(this, e);
				_txtText.Focus();
				e.Handled = true;
			}
			else if (e.Key == Key.Escape)
			{
				Close();
				e.Handled = true;
			}
		}

		protected void OnClosed(RoutedEventArgs e)
		{
			// Cleared before subscribers run, so a Closed handler already sees the reset state.
			IsInvalid = false;
			if (Closed != null)
				Closed(this, e);
		}
	}
}
