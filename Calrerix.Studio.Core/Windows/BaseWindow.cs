/*
 * A WPF window base whose ApplyGlassMargins hook does nothing unless a derived window overrides
 * it.
 */
using System.Windows;
using System.Windows.Interop;
namespace Calrerix.Studio.Core.Windows
{
	#pragma warning disable 618
	public class BaseWindow : Window
	{
		public BaseWindow()
		{
		}
		protected virtual void ApplyGlassMargins(Thickness glassMargins)
		{
		}
	}
}
