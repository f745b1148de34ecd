/*
 * Converts both ways between WPF template columns whose editing template is a ComboBox and this
 * combo-box column type. FromTemplate loads the ComboBox from a DataGridTemplateColumn's
 * CellEditingTemplate and copies its items, paths, fonts and SelectedValue binding onto a new
 * column. CreateTemplate does the reverse: it rebuilds a template column with an editing ComboBox
 * and a display cell that shows the selected item's text. The five font and foreground dependency
 * properties are the shared state that FromTemplate fills and that CreateTemplate and the
 * generated cell elements read.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace Calrerix.Forms.Silverlight.Controls
{
	/// <summary>
	/// DataGridComboBoxColumn with its own font and foreground properties, which are applied to
	/// both the display and the editing element of each cell.
	/// </summary>
	public class NDDataGridComboBoxColumn : DataGridComboBoxColumn
	{
		#region Static Properties

		/// <summary>
		/// Determines whether the object can be created as a NDDataGridComboBoxColumn from a WPF column.
		/// </summary>
		/// 
		/// <param name="column">A WPF column.</param>
		/// 
		/// <returns><c>True</c> if the object can be created from the WPF column; otherwise, <c>False</c>.</returns>
		public static bool CanCreateFrom(DataGridColumn column)
		{
			// Only a template column qualifies, and only when its editing template has content
			// whose root element loads as a ComboBox; anything else gives false.
			DataGridTemplateColumn tplCol = column as DataGridTemplateColumn;
			if (tplCol == null) return false;
			if (tplCol != null)
			{
				var tpl = tplCol.CellEditingTemplate;
				if (tpl != null && tpl.HasContent)
				{
					// LoadContent builds a fresh copy of the template's tree, so this test leaves
					// the column itself untouched.
					var cc = tpl.LoadContent() as ComboBox;
					if (cc != null) return true;
				}
			}
			//
			return false;
		}

		/// <summary>
		/// Creates a NDDataGridComboBoxColumn instance from the specified data grid column.
		/// </summary>
		/// 
		/// <param name="origColumn">A WPF column.</param>
		/// 
		/// <returns>An NDDataGridComboBoxColumn object, or a copy of the original column.</returns>
		public static DataGridColumn FromTemplate(DataGridColumn origColumn)
		{
			// Uses the same test as CanCreateFrom, so a column that passes becomes an
			// NDDataGridComboBoxColumn; any other column is returned as a copy made by saving it
			// to XAML and parsing it back.
			DataGridTemplateColumn tplCol = origColumn as DataGridTemplateColumn;
			if (tplCol != null)
			{
				var tpl = tplCol.CellEditingTemplate;
				if (tpl != null && tpl.HasContent)
				{
					var cc = tpl.LoadContent() as ComboBox;
					if (cc != null)
					{
						NDDataGridComboBoxColumn ndTplCol = new NDDataGridComboBoxColumn();
						// Common column properties are copied first; the rest comes from the
						// loaded ComboBox instance, whose Items collection is wrapped in an
						// ObjectList to serve as the items source.
						NDDataGridColumns.CopyCommonProperties(tplCol, ndTplCol);
						//
						ndTplCol.ItemsSource = new ObjectList(cc.Items);
						ndTplCol.DisplayMemberPath = cc.DisplayMemberPath;
						ndTplCol.SelectedValuePath = cc.SelectedValuePath;
						ndTplCol.FontFamily = cc.FontFamily;
						ndTplCol.FontSize = cc.FontSize;
						ndTplCol.FontStyle = cc.FontStyle;
						ndTplCol.FontWeight = cc.FontWeight;
						ndTplCol.Foreground = cc.Foreground;
						//
						Binding colBinding = BindingOperations.GetBinding(cc, ComboBox.SelectedValueProperty);
						// The ComboBox's own SelectedValue binding becomes the column's value
						// binding; if the ComboBox had none, GetBinding returns null and the
						// column stays unbound.
						ndTplCol.SelectedValueBinding = colBinding;
						//
						return ndTplCol;
					}
				}
			}
			//
			return XamlReader.Parse(XamlWriter.Save(origColumn)) as DataGridColumn;
		}

		#endregion

		#region Static Fields

		/// <summary>
		/// Identifies the FontFamily dependency property.
		/// </summary>
		public static readonly DependencyProperty FontFamilyProperty;

		/// <summary>
		/// Identifies the FontSize dependency property.
		/// </summary>
		public static readonly DependencyProperty FontSizeProperty;

		/// <summary>
		/// Identifies the FontWeight dependency property.
		/// </summary>
		public static readonly DependencyProperty FontWeightProperty;

		/// <summary>
		/// Identifies the FontStyle dependency property.
		/// </summary>
		public static readonly DependencyProperty FontStyleProperty;

		/// <summary>
		/// Identifies the Foreground dependency property.
		/// </summary>
		public static readonly DependencyProperty ForegroundProperty;

		#endregion

		/// <summary>
		/// Each default is taken from the matching DataGridTextColumn property, so an unset
		/// FontSize here reads the same as on a text column.
		/// </summary>
		static NDDataGridComboBoxColumn()
		{
			FontFamilyProperty = DependencyProperty.Register("FontFamily", typeof(FontFamily), typeof(NDDataGridComboBoxColumn), new PropertyMetadata(DataGridTextColumn.FontFamilyProperty.DefaultMetadata.DefaultValue));
			FontSizeProperty = DependencyProperty.Register("FontSize", typeof(double), typeof(NDDataGridComboBoxColumn), new PropertyMetadata(DataGridTextColumn.FontSizeProperty.DefaultMetadata.DefaultValue));
			FontWeightProperty = DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(NDDataGridComboBoxColumn), new PropertyMetadata(DataGridTextColumn.FontWeightProperty.DefaultMetadata.DefaultValue));
			FontStyleProperty = DependencyProperty.Register("FontStyle", typeof(FontStyle), typeof(NDDataGridComboBoxColumn), new PropertyMetadata(DataGridTextColumn.FontStyleProperty.DefaultMetadata.DefaultValue));
			ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Brush), typeof(NDDataGridComboBoxColumn), new PropertyMetadata(DataGridTextColumn.ForegroundProperty.DefaultMetadata.DefaultValue));
		}

		#region Properties

		public FontFamily FontFamily
		{
			get { return (FontFamily)GetValue(FontFamilyProperty); }
			set { SetValue(FontFamilyProperty, value); }
		}

		public double FontSize
		{
			get { return (double)GetValue(FontSizeProperty); }
			set { SetValue(FontSizeProperty, value); }
		}

		public FontWeight FontWeight
		{
			get { return (FontWeight)GetValue(FontWeightProperty); }
			set { SetValue(FontWeightProperty, value); }
		}

		public FontStyle FontStyle
		{
			get { return (FontStyle)GetValue(FontStyleProperty); }
			set { SetValue(FontStyleProperty, value); }
		}

		public Brush Foreground
		{
			get { return (Brush)GetValue(ForegroundProperty); }
			set { SetValue(ForegroundProperty, value); }
		}
		
		#endregion

		/// <summary>
		/// Creates a WPF DataGridColumn object based on this instance.
		/// </summary>
		/// <returns>A WPF DataGrid column.</returns>
		public DataGridTemplateColumn CreateTemplate()
		{
			// Editing uses a visible ComboBox; display uses a TextBlock fed by a collapsed
			// ComboBox, so the cell shows the item's display text rather than the raw selected
			// value.
			DataGridTemplateColumn outCol = new DataGridTemplateColumn();
			NDDataGridColumns.CopyCommonProperties(this, outCol);
			//
			Binding binding = new Binding("Data");
			// This single binding object serves both ComboBoxes: it reads the row's Data through
			// RowIndexConverter with SortMemberPath as parameter, writes edits back two-way, and
			// turns exceptions on write into validation errors.
			binding.Converter = new RowIndexConverter();
			binding.ConverterParameter = SortMemberPath;
			binding.Mode = BindingMode.TwoWay;
			binding.ValidatesOnExceptions = true;
			//
			DataTemplate tmpl = new DataTemplate();
			//
			FrameworkElementFactory cbFac = new FrameworkElementFactory(typeof(ComboBox));
			cbFac.SetBinding(ComboBox.SelectedValueProperty, binding);
			// Both ComboBoxes share this name, but each sits in its own DataTemplate and therefore
			// in its own name scope.
			cbFac.SetValue(ComboBox.NameProperty, "___GridComboCol_Hidden");
			cbFac.SetValue(ComboBox.ItemsSourceProperty, ItemsSource);
			cbFac.SetValue(ComboBox.DisplayMemberPathProperty, DisplayMemberPath);
			cbFac.SetValue(ComboBox.SelectedValuePathProperty, SelectedValuePath);
			cbFac.SetValue(ComboBox.FontFamilyProperty, FontFamily);
			cbFac.SetValue(ComboBox.FontSizeProperty, FontSize);
			cbFac.SetValue(ComboBox.FontStyleProperty, FontStyle);
			cbFac.SetValue(ComboBox.FontWeightProperty, FontWeight);
			cbFac.SetValue(ComboBox.ForegroundProperty, Foreground);
			//
			tmpl.VisualTree = cbFac;
			//
			outCol.CellEditingTemplate = tmpl;
			//
			FrameworkElementFactory spFac = new FrameworkElementFactory(typeof(Grid));
			FrameworkElementFactory txtblFac = new FrameworkElementFactory(typeof(TextBlock));
			txtblFac.SetValue(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center);
			txtblFac.SetValue(TextBlock.MarginProperty, new Thickness(2));
			// The text comes by ElementName from the collapsed ComboBox's SelectedItem: with
			// DisplayMemberPath "Name" the path is SelectedItem.Name, and with an empty
			// DisplayMemberPath it becomes SelectedItem.Text.
			txtblFac.SetBinding(TextBlock.TextProperty, new Binding(string.IsNullOrEmpty(DisplayMemberPath) ? "SelectedItem.Text" : "SelectedItem." + DisplayMemberPath) { ElementName = "___GridComboCol_Hidden" });
			txtblFac.SetValue(TextBlock.FontFamilyProperty, FontFamily);
			txtblFac.SetValue(TextBlock.FontSizeProperty, FontSize);
			txtblFac.SetValue(TextBlock.FontStyleProperty, FontStyle);
			txtblFac.SetValue(TextBlock.FontWeightProperty, FontWeight);
			txtblFac.SetValue(TextBlock.ForegroundProperty, Foreground);
			// This ComboBox matches the bound value to an item in ItemsSource, giving the
			// TextBlock above a SelectedItem to read.
			cbFac = new FrameworkElementFactory(typeof(ComboBox));
			cbFac.SetValue(ComboBox.NameProperty, "___GridComboCol_Hidden");
			cbFac.SetValue(ComboBox.DisplayMemberPathProperty, DisplayMemberPath);
			cbFac.SetValue(ComboBox.SelectedValuePathProperty, SelectedValuePath);
			// Collapsed, so it takes no space and only the TextBlock is seen, while its selection
			// still follows the binding.
			cbFac.SetValue(ComboBox.VisibilityProperty, Visibility.Collapsed);
			cbFac.SetBinding(ComboBox.SelectedValueProperty, binding);
			cbFac.SetValue(ComboBox.ItemsSourceProperty, ItemsSource);
			cbFac.SetValue(ComboBox.FontFamilyProperty, FontFamily);
			cbFac.SetValue(ComboBox.FontSizeProperty, FontSize);
			cbFac.SetValue(ComboBox.FontStyleProperty, FontStyle);
			cbFac.SetValue(ComboBox.FontWeightProperty, FontWeight);
			cbFac.SetValue(ComboBox.ForegroundProperty, Foreground);
			//
			spFac.AppendChild(txtblFac);
			// The TextBlock goes in first and the ComboBox second; both share the Grid's single
			// cell.
			spFac.AppendChild(cbFac);
			//
			tmpl = new DataTemplate();
			tmpl.VisualTree = spFac;
			//
			outCol.CellTemplate = tmpl;
			//
			return outCol;
		}
		
		#region Additional Methods

		/// <summary>
		/// Sets the column's font and foreground as local values on a generated element, where they
		/// outrank values inherited from the grid.
		/// </summary>
		private void ApplyCellProperties(UIElement element)
		{
			element.SetValue(Control.FontFamilyProperty, FontFamily);
			element.SetValue(Control.FontSizeProperty, FontSize);
			element.SetValue(Control.FontStyleProperty, FontStyle);
			element.SetValue(Control.FontWeightProperty, FontWeight);
			element.SetValue(Control.ForegroundProperty, Foreground);
		}

		#endregion

		#region Overriden Methods

		protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
		{
			// The base class builds the editing element; the column's font settings are laid over
			// it.
			FrameworkElement output = base.GenerateEditingElement(cell, dataItem);
			//
			ApplyCellProperties(output);
			//
			return output;
		}

		protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
		{
			// Likewise, the display element from the base class gets the column's font settings.
			FrameworkElement output = base.GenerateElement(cell, dataItem);
			//
			ApplyCellProperties(output);
			//
			return output;
		}

		#endregion
	}
}
