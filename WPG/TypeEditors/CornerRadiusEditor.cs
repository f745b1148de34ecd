/*
 * Edits a CornerRadius as four separate corner values in a ComboBox-derived control. Setting
 * CornerRadius, from a binding or in code, runs OnCornerRadiusChanged, which copies its corners
 * into the TopLeft, TopRight, BottomRight and BottomLeft dependency properties. When the popup
 * opens or closes, EditorApplyValue rebuilds a CornerRadius from those four doubles and writes it
 * back. Changes to a single corner therefore reach CornerRadius only at those two moments.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace WPG.TypeEditors
{
    /// <summary>
    /// Provides a TypeEditor for CornerRadius-Property
    /// </summary>
    public partial class CornerRadiusEditor : ComboBox
    {
	    public CornerRadiusEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Defaults to a uniform radius of 0. The change callback fires only when a new value
        /// differs from the old one, so writing back an unchanged radius does not split it again.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(CornerRadiusEditor), new FrameworkPropertyMetadata(new CornerRadius(0), OnCornerRadiusChanged));

		public CornerRadius CornerRadius
		{
			get { return (CornerRadius)GetValue(CornerRadiusProperty); }
			set { SetValue(CornerRadiusProperty, value); }
		}

		private static void OnCornerRadiusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as CornerRadiusEditor).SetCornerRadiusValues((CornerRadius)e.NewValue);
		}

		private static readonly DependencyProperty TopLeftProperty = DependencyProperty.Register("TopLeft", typeof(double), typeof(CornerRadiusEditor));
		private double TopLeft
		{
			get { return (double)GetValue( TopLeftProperty ); }
			set { SetValue( TopLeftProperty, value ); }
		}

		public static readonly DependencyProperty TopRightProperty = DependencyProperty.Register("TopRight", typeof(double), typeof(CornerRadiusEditor));
		public double TopRight
		{
			get { return (double)GetValue( TopRightProperty ); }
			set { SetValue( TopRightProperty, value ); }
		}

      	public static readonly DependencyProperty BottomRightProperty = DependencyProperty.Register("BottomRight", typeof(double), typeof(CornerRadiusEditor));
		public double BottomRight
		{
			get { return (double)GetValue( BottomRightProperty ); }
			set { SetValue( BottomRightProperty, value ); }
		}

		public static readonly DependencyProperty BottomLeftProperty = DependencyProperty.Register("BottomLeft", typeof(double), typeof(CornerRadiusEditor));
		public double BottomLeft
		{
			get { return (double)GetValue( BottomLeftProperty ); }
			set { SetValue( BottomLeftProperty, value ); }
		}
		
		/// <summary>
		/// Splitting CornerRadius(2, 4, 6, 8) gives TopLeft 2, TopRight 4, BottomRight 6 and
		/// BottomLeft 8. EditorApplyValue passes them back in the same constructor order, so a
		/// round trip keeps every corner in place.
		/// </summary>
		protected void SetCornerRadiusValues( CornerRadius value )
		{
			TopLeft = value.TopLeft;
			TopRight = value.TopRight;
			BottomRight = value.BottomRight;
			BottomLeft = value.BottomLeft;
		}

		private void EditorApplyValue()
		{
			CornerRadius = new CornerRadius( TopLeft, TopRight, BottomRight, BottomLeft );
		}

		private void Popup_Closed( object sender, EventArgs e )
		{
			EditorApplyValue();
		}

		private void Popup_Opened( object sender, EventArgs e )
		{
			EditorApplyValue();
		}
    }
}
