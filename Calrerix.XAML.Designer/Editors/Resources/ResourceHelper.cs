using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Calrerix.XAML.Designer.Editors.Resources
{
	/// <summary>
	/// Class responsible for loading specified <see cref="ResourceDictionary"/> and
	/// provides some static methods for convenient retrieving of different
	/// application resources.
	/// </summary>
	internal class ResourceHelper
	{
		/// <summary>
		/// Default helper loaded from the standard resource dictionary file.
		/// </summary>
		private static ResourceHelper _defaultHelper =
			new ResourceHelper("/Editors/Resources/Resources.xaml");

		private ResourceDictionary _resources;

		/// <summary>
		/// Initializes a new instance of the <see cref="ResourceHelper"/> class.
		/// </summary>
		/// <param name="resourcesUri">The resources file Uri in format "/Editors/Resources/Resources.xaml".</param>
		public ResourceHelper(string resourcesUri)
		{
			if (_resources == null)
			{
				_resources = Load(resourcesUri);
			}
		}

		/// <summary>
		/// Loads specified resource dictionary using the specified resource file uri.
		/// </summary>
		/// <param name="resourcesUri">The uri path to the resource dictionary file.</param>
		/// <returns></returns>
		public static ResourceDictionary Load(string resourcesUri)
		{
			ResourceDictionary resources = new ResourceDictionary();
			resources.Source = new Uri(
				typeof(ResourceHelper).Assembly.FullName.Split(',')[0] +
				";component" + resourcesUri, UriKind.Relative);
			return resources;
		}

		#region properties

		/// <summary>
		/// Default resources.
		/// </summary>
		public static ResourceHelper Default
		{
			get { return _defaultHelper; }
		}

		/// <summary>
		/// Gets the <see cref="ResourceDictionary"/> object loaded for current assembly.
		/// </summary>
		/// <value>The resource dictionary.</value>
		public ResourceDictionary Dictionary
		{
			get { return _resources; }
		}

		#endregion properties

		#region methods

		/// <summary>
		/// Gets the brush.
		/// </summary>
		/// <param name="brushKey">The brush key.</param>
		/// <returns>Brush according to the obtained key.</returns>
		public Brush GetBrush(object brushKey)
		{
			return _resources[brushKey] as Brush;
		}

		/// <summary>
		/// Gets the style.
		/// </summary>
		/// <param name="styleKey">The style key.</param>
		/// <returns>Style according to the obtained key.</returns>
		public Style GetStyle(object styleKey)
		{
			return _resources[styleKey] as Style;
		}

		/// <summary>
		/// Gets the tool bar.
		/// </summary>
		/// <param name="toolbarKey">The toolbar key.</param>
		/// <returns>Tool bar according to the obtained key.</returns>
		public ToolBar GetToolBar(object toolbarKey)
		{
			return _resources[toolbarKey] as ToolBar;
		}

		/// <summary>
		/// Gets the context menu.
		/// </summary>
		/// <param name="ctxMenuKey">The context menu key.</param>
		/// <returns>Context menu according to the obtained key.</returns>
		public ContextMenu GetContextMenu(object ctxMenuKey)
		{
			return _resources[ctxMenuKey] as ContextMenu;
		}

		/// <summary>
		/// Gets the resource.
		/// </summary>
		/// <typeparam name="T">Type of the resource.</typeparam>
		/// <param name="key">The resource key.</param>
		/// <returns>Resource according to the obtained key.</returns>
		public T Get<T>(object key) where T : DependencyObject
		{
			return _resources[key] as T;
		}

		#endregion methods
	}
}
