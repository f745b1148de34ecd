/*
 * Wraps a library item for an upload list, marking whether it is a satellite and whether it is
 * chosen for upload.
 */
using System.ComponentModel;

namespace Calrerix.XAML.Designer.Data
{
	public class AssemblyItemWrap : INotifyPropertyChanged
	{
		/// <summary>
		/// One event args object is shared by every instance for the IsUpload notice.
		/// </summary>
		private static PropertyChangedEventArgs _e =
			new PropertyChangedEventArgs("IsUpload");

		private bool _isUpload;

		public event PropertyChangedEventHandler PropertyChanged;

		public bool IsUpload
		{
			get => _isUpload;
			set
			{
				if (_isUpload != value)
				{
					_isUpload = value;
					PropertyChanged?.Invoke(this, _e);
				}
			}
		}

		public bool IsSatellite { get; set; }

		public AssemblyItem Item { get; set; }

		public AssemblyItemWrap(AssemblyItem item, bool isSatellite)
		{
			// New wraps start chosen for upload.
			IsUpload = true;
			Item = item;
			IsSatellite = isSatellite;
		}
	}
}
