/*
 * Code-behind for a user control whose constructor only loads its XAML content.
 */
using System.Windows.Controls;

namespace Calrerix.Studio.Controls
{
	public partial class ZoomControl : UserControl
	{
		public ZoomControl()
		{
			InitializeComponent();
		}
	}
}
