/*
 * A ComboBox for picking or typing a percentage held in Percent, clamped to Minimum and Maximum (0
 * and 100 by default). Every item must be a double, and the default presets 20–400 are shown as "N
 * %". Picking an item or pressing Enter on typed text sets Percent, whose change callback runs
 * ApplyPercent to clamp the value and write the displayed text.
 */
using Calrerix.Studio.Core.Properties;
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Calrerix.Studio.Core.Controls
{
	public class PercentComboBox : ComboBox
	{
		public static double[] DefaultItemsSource = new double[] { 20, 50, 75, 100, 150, 200, 300, 400 };

		public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(PercentComboBox), new PropertyMetadata(100.0));
		public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(PercentComboBox), new PropertyMetadata(0.0));
		public static readonly DependencyProperty PercentProperty = DependencyProperty.Register("Percent", typeof(double), typeof(PercentComboBox), new PropertyMetadata(100.0, OnPercentChanged));

		public double Maximum
		{
			get { return (double) GetValue(MaximumProperty); }
			set { SetValue(MaximumProperty, value); }
		}

		public double Minimum
		{
			get { return (double)GetValue(MinimumProperty); }
			set { SetValue(MinimumProperty, value); }
		}

		public double Percent
		{
			get { return (double)GetValue(PercentProperty); }
			set { SetValue(PercentProperty, value); }
		}

		private static void OnPercentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as PercentComboBox).ApplyPercent((double)e.NewValue);
		}

		public PercentComboBox()
		{
			// Default
			this.ItemsSource = DefaultItemsSource;
			this.ItemStringFormat = "{0} %";
		}

		/// <summary>
		/// Items added or replaced directly must be doubles, or an exception is thrown.
		/// </summary>
		protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
		{
			base.OnItemsChanged(e);

			// Check type
			if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
			{
				foreach (object item in e.NewItems)
				{
					if (!(item is double))
					{
						throw new Exception(string.Format(Calrerix.Studio.Core.Properties.Resources.ErrItemTypeAdd, "double"));
					}
				}
			}
		}

		/// <summary>
		/// A null source is accepted; any non-double item in a new source throws.
		/// </summary>
		protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
		{
			base.OnItemsSourceChanged(oldValue, newValue);

			if (newValue == null)
			{
				return;
			}
			foreach (object item in newValue)
			{
				if(!(item is double))
				{
					throw new Exception(string.Format(Calrerix.Studio.Core.Properties.Resources.ErrItemTypeAdd, "double"));
				}
			}
		}

		/// <summary>
		/// Both "." and "," become the culture's decimal separator, and a "%" at either end is
		/// trimmed. So "75,5 %" parses as 75.5. Unparsable text restores the display from the
		/// current Percent.
		/// </summary>
		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			base.OnPreviewKeyDown(e);
			if (e.Key == Key.Return)
			{
				double result;
				// Double point or double comma
				string decimalSep = CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator;
				if (double.TryParse(Text.Replace(".", decimalSep).Replace(",", decimalSep).Trim(new char[] { '%' }).Trim(), out result))
				{
					Percent = result;
				}
				else
				{
					ApplyPercent(Percent);
				}
				e.Handled = true;
			}
		}

		/// <summary>
		/// Picking a preset outside Minimum or Maximum still ends up clamped, through the Percent
		/// change callback.
		/// </summary>
		protected override void OnSelectionChanged(SelectionChangedEventArgs e)
		{
			base.OnSelectionChanged(e);
			if (this.SelectedItem != null)
			{
				Percent = (double)this.SelectedItem;
			}
		}

		/// <summary>
		/// Clamping works in two passes. Example: with Maximum 100, Percent is set to 200. The
		/// callback clamps it to 100 and sets Percent, which calls back again, and that second pass
		/// writes "100 %". Text is only written once the value is already in range.
		/// </summary>
		private void ApplyPercent(double percent)
		{
			// check minimum maximum
			if (percent < Minimum)
			{
				percent = Minimum;
			}
			else if (percent > Maximum)
			{
				percent = Maximum;
			}
			if (percent != Percent)
			{
				Percent = percent;
				return;
			}
			// Rounds to three decimals with banker's rounding, so 12.34567 shows as "12.346 %".
			percent = Math.Round(percent, 3, MidpointRounding.ToEven);
			Text = string.Format("{0} %", percent);
		}
	}
}
