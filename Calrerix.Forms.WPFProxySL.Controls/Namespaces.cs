/*
 * Supplies XAML namespace mapping strings: constants for the platform schemas and known
 * assemblies, plus three "clr-namespace:…;assembly=…" strings built at runtime from loaded types.
 * Each built string is computed on its first read and then cached in a private field.
 */
using System;


namespace Calrerix.Forms.Silverlight.Controls
{
	public static class Namespaces
	{
		#region Fields


		/// <summary>
		/// Null means the string has not been built yet.
		/// </summary>
		private static string _WPFcontrolsNS = null;
		private static string _WPFrenderNS = null;
		private static string _WPFrenderNDcodeNS = null;


		#endregion


		#region Constants


		public const string NDRadioGroup = "clr-namespace:Calrerix.Forms.CustomControls.RadioGroup;"
			+ "assembly=Calrerix.Forms.CustomControls.RadioGroup";

		public const string SLControls = "clr-namespace:Calrerix.Forms.Silverlight.Controls;assembly=Calrerix.Forms.Silverlight.Controls";
		public const string SLRender = "clr-namespace:Calrerix.Forms.Silverlight.Render;" + 
			"assembly=Calrerix.Forms.Silverlight.Render";
		public const string WPFBase = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
		public const string Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";
		public const string SLsdk = "http://schemas.microsoft.com/winfx/2006/xaml/presentation/sdk";
		public const string System = "clr-namespace:System;assembly=mscorlib";

		#endregion


		public static string WPFControls
		{
			get
			{
				if( _WPFcontrolsNS == null)
				{
					var ctrlType = typeof( Namespaces);
					// Splitting the assembly's full name on commas and keeping the first piece
					// leaves only the simple assembly name, without version, culture or key token.
					_WPFcontrolsNS = string.Format("clr-namespace:{0};assembly={1}", 
						ctrlType.Namespace, ctrlType.Assembly.FullName.Split( ',' )[0] );
				}
				return _WPFcontrolsNS;
			}
		}
		
		public static string WPFRenderNDCode
		{
			get
			{
				if( _WPFrenderNDcodeNS == null)
				{
					// The namespace and the assembly are both read from NDCode, so this string
					// follows that type if it moves.
					var clsType = typeof( Calrerix.Forms.Silverlight.Render.NDCode);
					_WPFrenderNDcodeNS = string.Format("clr-namespace:{0};assembly={1}", 
						clsType.Namespace, clsType.Assembly.FullName.Split( ',' )[0] );
				}
				return _WPFrenderNDcodeNS;
			}
		}
		
		public static string WPFRender
		{
			get
			{
				if( _WPFrenderNS == null)
				{
					// Only the assembly name is derived here, from ExplorerControl's assembly. The
					// namespace part stays fixed text.
					_WPFrenderNS = string.Format("clr-namespace:Calrerix.Forms.Silverlight.Render;assembly={0}", 
						typeof( Calrerix.Forms.Silverlight.Render.FormsExplorer.ExplorerControl).Assembly.FullName.Split( ',' )[0] );
				}
				return _WPFrenderNS;
			}
		}
	}
}
