/*
 * Loads the wait icon through the image cache on first access and reuses the stored image
 * afterwards.
 */
using System.Windows.Media;

namespace Calrerix.Studio.Core.Designers
{
	public static class Icons
	{
		static ImageSource _icoWait;
		public static ImageSource Wait
		{
			get
			{
				if (_icoWait == null)
					_icoWait = ImageCache.Load("Calrerix.Studio.Core;component/Resources/Wait.png", "icoWait");
				return _icoWait;
			}
		}
	}
}
