/*
 * Registers five attached properties that a toggle button carries for a bullet style: the bullet's
 * width and height, and image strings for the unchecked, checked and indeterminate states. All are
 * registered in the static constructor, which runs before any Get or Set accessor can touch a
 * field. Each setter treats the property's default as "unset". A NaN size or a null image removes
 * the local value instead of storing it, so a later read falls back to the registered default.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Calrerix.Forms.Silverlight.Controls
{
    /// <summary>
	/// Attached properties for the Bullet Style supporting controls.
	/// </summary>
	public static class Bullet
    {
        #region Public Static Properties

        /// <summary>
		/// Gets the <see cref="DependencyProperty"/> Width
		/// </summary>
		public static readonly DependencyProperty WidthProperty;

		/// <summary>
		/// Gets the value of <b>Width</b> property for a given <see cref="ToggleButton"/>.
		/// </summary>
		public static double GetWidth(ToggleButton obj)
		{
			// Each accessor rejects a null target up front with ArgumentNullException rather than
			// failing later with a NullReferenceException inside GetValue or SetValue.
			if (obj == null)
				throw new ArgumentNullException("obj");

			// The unboxing cast holds because the property is registered as double with a NaN
			// default, so an unset width reads as NaN, never as 0.
			return (double)obj.GetValue(Bullet.WidthProperty);
		}

		/// <summary>
		/// Sets the value of <b>Width</b> property for a given <see cref="ToggleButton"/>.
		/// </summary>
		public static void SetWidth(ToggleButton obj, double value)
		{
			if (obj == null)
				throw new ArgumentNullException("obj");

			// NaN is the registered default, so clearing and storing NaN would read back the same.
			// Clearing keeps NaN out of the local value store, and since a local value outranks a
			// style setter, it also lets a style's value take effect.
			if(double.IsNaN(value))
				obj.ClearValue(WidthProperty);
			else
				obj.SetValue(Bullet.WidthProperty, value);
		}

		/// <summary>
		/// Gets the <see cref="DependencyProperty"/> Height
		/// </summary>
		public static readonly DependencyProperty HeightProperty;

		
		/// <summary>
		/// Gets the value of <b>Height</b> property for a given <see cref="ToggleButton"/>.
		/// </summary>
		public static double GetHeight(ToggleButton obj)
		{
			if (obj == null)
				throw new ArgumentNullException("obj");

			return (double)obj.GetValue(Bullet.HeightProperty);
		}

		/// <summary>
		/// Sets the value of <b>Height</b> property for a given <see cref="ToggleButton"/>.
		/// </summary>
		public static void SetHeight(ToggleButton obj, double value)
		{
			if (obj == null)
				throw new ArgumentNullException("obj");

			// Same rule as SetWidth: SetHeight(b, double.NaN) removes any local height, and
			// GetHeight then returns the NaN default.
			if(double.IsNaN(value))
				obj.ClearValue(HeightProperty);
			else
				obj.SetValue(Bullet.HeightProperty, value);
		}

		/// <summary>
		/// Gets the <see cref="DependencyProperty"/> UncheckedImage
		/// </summary>
		public static readonly DependencyProperty UncheckedImageProperty;

        /// <summary>
		/// Gets the value of <b>UncheckedImage</b> property for a given <see cref="ToggleButton"/>.
		/// </summary>
		public static string GetUncheckedImage(DependencyObject obj)
		{
			// The image getters take any DependencyObject while the setters require a
			// ToggleButton, so a value can be read from any element but only assigned through this
			// API on a toggle button.
			if (obj == null)
				throw new ArgumentNullException("obj");

			return (string)obj.GetValue(Bullet.UncheckedImageProperty);
		}

		/// <summary>
		/// Sets the value of <b>UncheckedImage</b> property for a given <see cref="ToggleButton"/>.
		/// </summary>
		public static void SetUncheckedImage(ToggleButton obj, string value)
		{
			if (obj == null)
				throw new ArgumentNullException("obj");

			// Null means no image: instead of storing null, the local value is removed and the
			// property reads back its null default.
			if(value == null)
				obj.ClearValue(UncheckedImageProperty);
			else
				obj.SetValue(Bullet.UncheckedImageProperty, value);
		}

		/// <summary>
		/// Gets the <see cref="DependencyProperty"/> CheckedImage
		/// </summary>
		public static readonly DependencyProperty CheckedImageProperty;

        /// <summary>
		/// Gets the value of <b>CheckedImage</b> property for a given <see cref="ToggleButton"/>.
		/// </summary>
		public static string GetCheckedImage(DependencyObject obj)
		{
			if (obj == null)
				throw new ArgumentNullException("obj");

			return (string)obj.GetValue(Bullet.CheckedImageProperty);
		}

		/// <summary>
		/// Sets the value of <b>CheckedImage</b> property for a given <see cref="ToggleButton"/>.
		/// </summary>
		public static void SetCheckedImage(ToggleButton obj, string value)
		{
			if (obj == null)
				throw new ArgumentNullException("obj");

			if(value == null)
				obj.ClearValue(CheckedImageProperty);
			else
				obj.SetValue(Bullet.CheckedImageProperty, value);
		}

		/// <summary>
		/// Gets the <see cref="DependencyProperty"/> IndeterminateImage
		/// </summary>
		public static readonly DependencyProperty IndeterminateImageProperty;

        /// <summary>
		/// Gets the value of <b>IndeterminateImage</b> property for a given <see cref="ToggleButton"/>.
		/// </summary>
		public static string GetIndeterminateImage(DependencyObject obj)
		{
			if (obj == null)
				throw new ArgumentNullException("obj");

			return (string)obj.GetValue(Bullet.IndeterminateImageProperty);
		}

		/// <summary>
		/// Sets the value of <b>IndeterminateImage</b> property for a given <see cref="ToggleButton"/>.
		/// </summary>
		public static void SetIndeterminateImage(ToggleButton obj, string value)
		{
			if (obj == null)
				throw new ArgumentNullException("obj");

			if(value == null)
				obj.ClearValue(IndeterminateImageProperty);
			else
				obj.SetValue(Bullet.IndeterminateImageProperty, value);
		}

        #endregion

        #region Constructor
        /// <summary>
        /// Initializes the <see cref="Bullet"/> class.
        /// </summary>
        static Bullet()
        {
            // Sizes default to double.NaN and image strings to null; these are the same values the
            // setters check for when they clear a property instead of storing it.
            Type stringValue_Type = typeof(string);

            WidthProperty = DependencyProperty.RegisterAttached("Width", typeof(double), typeof(Bullet), new PropertyMetadata(double.NaN));
            HeightProperty = DependencyProperty.RegisterAttached("Height", typeof(double), typeof(Bullet), new PropertyMetadata(double.NaN));
            UncheckedImageProperty = DependencyProperty.RegisterAttached("UncheckedImage", stringValue_Type, typeof(Bullet), new PropertyMetadata(null));
            CheckedImageProperty = DependencyProperty.RegisterAttached("CheckedImage", stringValue_Type, typeof(Bullet), new PropertyMetadata(null));
            IndeterminateImageProperty = DependencyProperty.RegisterAttached("IndeterminateImage", stringValue_Type, typeof(Bullet), new PropertyMetadata(null));
        }

        #endregion
	}
}
