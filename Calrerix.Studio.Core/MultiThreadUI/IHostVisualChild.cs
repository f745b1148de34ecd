/*
 * Lets a hosted visual child be sized; the parent size is nullable.
 */
using System.Windows;

namespace Calrerix.Studio.Core.MultiThreadUI
{
	public interface IHostVisualChild
	{
		void SetSize(Size? parentSize);
	}
}
