/*
 * A type converter for RoutedEvent values that forwards string conversion to one shared
 * RoutedEventConverter and leaves writing to the base TypeConverter.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Markup;
namespace Calrerix.Studio.Core.XAML
{
	class NDRoutedEventConverter : System.ComponentModel.TypeConverter
	{
		private static RoutedEventConverter _origConverter = new RoutedEventConverter();
		public NDRoutedEventConverter()
			: base()
		{
		}
		public override Boolean CanConvertFrom(System.ComponentModel.ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(String);
		}
		public override Object ConvertFrom(System.ComponentModel.ITypeDescriptorContext context, CultureInfo culture, Object value)
		{
			// The shared static converter is used under a lock, so concurrent conversions run one
			// at a time.
			lock (_origConverter)
			{
				return _origConverter.ConvertFrom(context, culture, value);
			}
		}
		public override bool CanConvertTo(System.ComponentModel.ITypeDescriptorContext context, Type destinationType)
		{
			// Reports only string as a supported target type; ConvertTo then falls back to the base
			// TypeConverter behavior.
			return destinationType == typeof(String);
		}
		public override Object ConvertTo(System.ComponentModel.ITypeDescriptorContext context, CultureInfo culture, Object value, Type destinationType)
		{
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
