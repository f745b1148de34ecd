using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using WPG.Data;

namespace WPG
{
    /// <summary>
    /// Picks the value editor of a Property: a DataTemplate found with FindResource (so the
    /// application's resources come before this assembly's theme) under the key
    /// ComponentResourceKey(typeof(PropertyGrid), T), for T = the property type, its base types,
    /// its interfaces, then object. Without one: the theme's "EnumEditor" (ComboBox) for enums,
    /// "BoolEditor" (CheckBox) for bool, else "TextEditor" (TextBox, text converted with the
    /// property's TypeConverter). The template's DataContext is the Property (bind to Value).
    /// </summary>
    public class EditorTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var prop = item as Property;
            var element = container as FrameworkElement;
            if (prop == null || element == null)
                return base.SelectTemplate(item, container);

            Type type = prop.PropertyType;
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                DataTemplate found = Find(element, t);
                if (found != null)
                    return found;
            }
            foreach (Type t in type.GetInterfaces())
            {
                DataTemplate found = Find(element, t);
                if (found != null)
                    return found;
            }
            DataTemplate template = Find(element, typeof(object));
            if (template != null)
                return template;

            Type valueType = Nullable.GetUnderlyingType(type) ?? type;
            string id = valueType.IsEnum ? "EnumEditor" : valueType == typeof(bool) ? "BoolEditor" : "TextEditor";
            // never null: the row template itself is the implicit template of a Property
            return Find(element, id) ?? new DataTemplate();
        }

        private static DataTemplate Find(FrameworkElement element, object resourceId)
        {
            return element.TryFindResource(new ComponentResourceKey(typeof(PropertyGrid), resourceId)) as DataTemplate;
        }
    }

    /// <summary>
    /// Value (0) of a Property (1) -> the text the default editor shows.
    /// </summary>
    public class ValueTextConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var prop = values.Length > 1 ? values[1] as Property : null;
            if (prop == null || values[0] == DependencyProperty.UnsetValue)
                return string.Empty;
            return prop.ConvertToText(values[0]);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// An enum type (or nullable enum) -> its values.
    /// </summary>
    public class EnumValuesConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var type = value as Type;
            if (type == null)
                return null;
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsEnum ? Enum.GetValues(type) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// A value that can be previewed (brush, color, image) -> a brush showing it; else null.
    /// </summary>
    public class PreviewBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Brush)
                return value;
            if (value is Color)
                return new SolidColorBrush((Color)value);
            var image = value as ImageSource;
            if (image != null)
                return new ImageBrush(image) { Stretch = Stretch.Uniform };
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// True when both values are the same object (a row's Property and the grid's SelectedProp).
    /// </summary>
    public class SameObjectConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values.Length == 2 && values[0] != null && ReferenceEquals(values[0], values[1]);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
