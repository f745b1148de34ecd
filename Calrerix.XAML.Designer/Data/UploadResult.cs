/*
 * Result of one upload to the form server as a result list shows it: a progress or success text,
 * or an error caption whose details open from a link. Changes are notified, because a worker
 * thread writes them while the list shows the item.
 */
using System.ComponentModel;

namespace Calrerix.XAML.Designer.Data
{
	public class UploadResult : INotifyPropertyChanged
	{
		private string _text;
		private string _error;
		private string _details;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Progress or success text, e.g. "Uploading..." or "Success"; null when the upload failed.
		/// </summary>
		public string Text
		{
			get => _text;
			set
			{
				if (_text != value)
				{
					_text = value;
					OnPropertyChanged(nameof(Text));
				}
			}
		}

		/// <summary>
		/// Short error caption shown as a link; null when there was no error.
		/// </summary>
		public string Error
		{
			get => _error;
			set
			{
				if (_error != value)
				{
					_error = value;
					OnPropertyChanged(nameof(Error));
				}
			}
		}

		/// <summary>
		/// Full error text shown when the error link is clicked.
		/// </summary>
		public string Details
		{
			get => _details;
			set
			{
				if (_details != value)
				{
					_details = value;
					OnPropertyChanged(nameof(Details));
				}
			}
		}

		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
