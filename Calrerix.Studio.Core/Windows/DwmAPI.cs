/*
 * P/Invoke declarations for the Windows Desktop Window Manager: testing whether composition is
 * enabled and extending the window frame into the client area by the given margins.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;

namespace Calrerix.Studio.Core.Windows
{
	public static class DwmAPI
	{
		/// <summary>
		/// Returns the raw HRESULT as an int; zero means success.
		/// </summary>
		[DllImport("DwmApi.dll")]
		public static extern int DwmExtendFrameIntoClientArea(IntPtr hwnd, ref MARGINS pMarInset);

		/// <summary>
		/// PreserveSig false turns a failing HRESULT into an exception and returns the out value as
		/// the bool result.
		/// </summary>
		[DllImport("DwmApi.dll", PreserveSig = false)]
		public static extern bool DwmIsCompositionEnabled();

		public struct MARGINS
		{
			public int cxLeftWidth;
			public int cxRightWidth;
			public int cyTopHeight;
			public int cyBottomHeight;
		}
	}
}
