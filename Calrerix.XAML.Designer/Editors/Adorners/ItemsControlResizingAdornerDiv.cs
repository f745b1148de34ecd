using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Reflection;
using Calrerix.Forms.Silverlight.Controls;
using Calrerix.Controls.Design;
using Calrerix.XAML.Designer.Properties;

namespace Calrerix.XAML.Designer.Editors.Adorners
{
	/// <summary>
	/// Represents Div adorner tailored for items controls.
	/// </summary>
	internal class ItemsControlResizingAdornerDiv : ResizingAdornerDiv
	{
		Control _control;

		/// <summary>
		/// Initializes a new instance of the <see cref="ItemsControlResizingAdornerDiv"/> class.
		/// </summary>
		/// <param name="adornedElement">The adorned element.</param>
		/// <param name="client">The client.</param>
		public ItemsControlResizingAdornerDiv(UIElement adornedElement, IDesignFormContainer client)
			: base(adornedElement, client)
		{
			_control = adornedElement as Control;
			if (_control == null)
			{
				throw new ArgumentException("Invalid element type (expected ItemsControl)!");
			}

			if (_control.GetType().GetProperty("Items", BindingFlags.Instance | BindingFlags.Public) != null)
			{
				var edit = BuildAdornerTool("DataGridEditItemsThumbStyle", Properties.Resources.TTAdornerBtnEditItems);
				edit.PreviewMouseUp += editItems_PreviewMouseUp;
			}
		}

		void editItems_PreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			XamlProjectAddin.StudioSandbox.EditCollection(_control, "Items");
		}
	}

	/// <summary>
	/// Represents adorner tailored for items controls.
	/// </summary>
	internal class ItemsControlResizingAdorner : ResizingAdorner
	{
		Control _control;

		/// <summary>
		/// Initializes a new instance of the <see cref="ItemsControlResizingAdorner"/> class.
		/// </summary>
		/// <param name="adornedElement">The adorned element.</param>
		/// <param name="client">The client.</param>
		public ItemsControlResizingAdorner(UIElement adornedElement, IDesignFormContainer client)
			: base(adornedElement, client)
		{
			_control = adornedElement as Control;
			if (_control == null)
			{
				throw new ArgumentException("Invalid element type (expected Control)!");
			}

			if (_control.GetType().GetProperty("Items", BindingFlags.Instance | BindingFlags.Public) != null)
			{
				UIElement edit = BuildAdornerButton("DataGridEditItemsThumbStyle", Properties.Resources.TTAdornerBtnEditItems);
				edit.PreviewMouseUp += editItems_PreviewMouseUp;
			}
		}

		void editItems_PreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			XamlProjectAddin.StudioSandbox.EditCollection(_control, "Items");
		}
	}
}
