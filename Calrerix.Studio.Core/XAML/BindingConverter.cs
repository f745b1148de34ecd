/*
 * Converts a BindingExpression into its parent Binding, so XamlSerializer writes the binding
 * itself as a markup extension.
 */
using System;
using System.Globalization;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
namespace Calrerix.Studio.Core.XAML
{
	class BindingConverter : ExpressionConverter
	{
		public BindingConverter()
			: base()
		{
		}
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			// Only MarkupExtension is offered as a target type.
			return destinationType == typeof(MarkupExtension);
		}
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(MarkupExtension))
			{
				BindingExpression be = value as BindingExpression;
				// Any value other than a BindingExpression throws a plain Exception.
				if (be == null)
					throw new Exception();
				return be.ParentBinding;
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
