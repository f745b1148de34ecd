/*
 * A button that stands for one designer element in a list. It shows the element's Name as its
 * content, takes its icon from the toolbox entry for the element's type, and carries selection and
 * focus flags as dependency properties so styles and the owning panel can react to them. The name
 * is kept current through a shared property-change subscription that is added on construction,
 * renewed on Loaded and dropped on Unloaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using Calrerix.Studio.Core.Toolbox;

namespace Calrerix.XAML.Designer.Controls
{
public class ComponentItem : Button
	{
		#region Static fields

		/// <summary>
		/// One descriptor for the Name property, shared by all items; each subscription through it
		/// is tied to one element and one handler.
		/// </summary>
		private static DependencyPropertyDescriptor _dpd = DependencyPropertyDescriptor.FromProperty(FrameworkElement.NameProperty, typeof(FrameworkElement));
		public static DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected",
			typeof(bool), typeof(ComponentItem), null);
		public static readonly DependencyProperty IsFocusedItemProperty = DependencyProperty.Register("IsFocusedItem",
			typeof(bool), typeof(ComponentItem), null);
		public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon",
			typeof(ImageSource), typeof(ComponentItem), null);

		#endregion

		#region Properties

		public readonly FrameworkElement Element;

		/// <summary>
		/// True if this item is part of the selection.
		/// </summary>
		public bool IsSelected
		{
			get { return (bool)GetValue(IsSelectedProperty); }
			set { SetValue(IsSelectedProperty, value); }
		}

		/// <summary>
		/// True if this item represents the element that is currently focused.
		/// </summary>
		public bool IsFocusedItem
		{
			get { return (bool)GetValue(IsFocusedItemProperty); }
			set { SetValue(IsFocusedItemProperty, value); }
		}

		/// <summary>
		/// Icon of component.
		/// </summary>
		public ImageSource Icon
		{
			get { return (ImageSource)GetValue(IconProperty); }
			set { SetValue(IconProperty, value); }
		}

		#endregion

		#region Constructors

		public ComponentItem()
			: base()
		{

		}

		public ComponentItem(FrameworkElement element)
			: this()
		{
			if (element == null)
			{
				throw new ArgumentNullException("control");
			}

			Content = element.Name;
			Element = element;
			// Subscribes before the item is ever loaded, so renames are tracked from construction
			// on.
			_dpd.AddValueChanged(element, OnElementNameChanged);
			Loaded += OnItemLoaded;
			Unloaded += OnItemUnloaded;

			ToolboxItem item = XamlProjectAddin.StudioSandbox.GetToolboxItem(element.GetType());
			if (item != null)
			{
				Icon = item.Icon;
			}
		}

		#endregion

		#region Methods

		private void OnElementNameChanged(object sender, EventArgs e)
		{
			Content = Element.Name;
		}

		private void OnItemLoaded(object sender, RoutedEventArgs e)
		{
			// Removing before adding keeps a single handler attached even though the constructor
			// already subscribed and Loaded can fire more than once.
			_dpd.RemoveValueChanged(Element, OnElementNameChanged);
			_dpd.AddValueChanged(Element, OnElementNameChanged);
			// Refreshes the text in case the name changed while the item was unloaded and
			// unsubscribed.
			Content = Element.Name;
		}

		private void OnItemUnloaded(object sender, RoutedEventArgs e)
		{
			_dpd.RemoveValueChanged(Element, OnElementNameChanged);
		}

		#endregion
	}
}
