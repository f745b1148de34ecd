/*
 * Writes objects such as controls to indented XAML text and clones them by parsing that text back.
 * Before that, it registers type descriptor overrides that change how bindings, routed events,
 * sort directions and text decorations are written.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.ComponentModel;
using System.Windows.Controls;
namespace Calrerix.Studio.Core.XAML
{
	public class XamlSerializer
	{
		static XamlSerializer()
		{
			// The static constructor runs before Write or Clone is first used, so the overrides
			// are in place for every serialization.
			RegisterWriterOverrides();
		}
		public static string Write(object obj)
		{
			var sb = new StringBuilder();
			var wrSett = new XmlWriterSettings();
			wrSett.Indent = true;
			wrSett.OmitXmlDeclaration = true;
			wrSett.NewLineHandling = NewLineHandling.Entitize;
			wrSett.NamespaceHandling = NamespaceHandling.OmitDuplicates;
			var writer = new XamlDesignerSerializationManager(XmlWriter.Create(sb, wrSett));
			// Expression mode lets the BindingExpression converter registered below write bindings
			// as markup extensions instead of their current values.
			writer.XamlWriterMode = XamlWriterMode.Expression;
			XamlWriter.Save(obj, writer);
			return sb.ToString();
		}
		public static object Clone(object obj)
		{
			// The copy holds only what XamlWriter writes; properties marked hidden, such as
			// SortDirection, are not carried over.
			return XamlReader.Parse(Write(obj));
		}
		private static void RegisterWriterOverrides()
		{
			TypeDescriptor.AddAttributes(typeof(BindingExpression),
				new TypeConverterAttribute(typeof(BindingConverter)));
			TypeDescriptor.AddAttributes(DataGridColumn.SortDirectionProperty.PropertyType,
				new DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden));
			TypeDescriptor.AddAttributes(TextBlock.TextDecorationsProperty.PropertyType, new DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Content));
			TypeDescriptor.AddAttributes(typeof(RoutedEvent), new TypeConverterAttribute(typeof(NDRoutedEventConverter)));
		}
	}
}
