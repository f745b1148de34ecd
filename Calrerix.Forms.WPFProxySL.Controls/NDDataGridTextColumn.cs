/*
 * A text column that adds separate text-wrapping settings for display and for editing.
 * FromTemplate turns a plain DataGridTextColumn into this type by reading the TextWrapping setters
 * from its ElementStyle and EditingElementStyle into the two properties. CreateTemplate goes the
 * other way and builds a plain DataGridTextColumn whose styles carry a Wrap setter. While the grid
 * runs, GenerateElement and GenerateEditingElement set the wrapping value on each element they
 * create. Both conversions share NDDataGridColumns.CopyCommonProperties and CopySpecificProperties
 * for the other settings.
 */
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Calrerix.Studio.Core;

namespace Calrerix.Forms.Silverlight.Controls
{
    public class NDDataGridTextColumn : DataGridTextColumn
    {
        public static readonly DependencyProperty EditingTextWrappingProperty;
        public static readonly DependencyProperty TextWrappingProperty;

        static NDDataGridTextColumn() 
        {
            // Both properties default to NoWrap. Elsewhere in this class NoWrap means no wrap
            // style is needed.
            EditingTextWrappingProperty = DependencyProperty.Register(
                "EditingTextWrapping", typeof(TextWrapping), typeof(NDDataGridTextColumn), 
                new PropertyMetadata(TextWrapping.NoWrap));
            TextWrappingProperty = DependencyProperty.Register(
                "TextWrapping", typeof(TextWrapping), typeof(NDDataGridTextColumn), 
                new PropertyMetadata(TextWrapping.NoWrap));
        }

        public TextWrapping EditingTextWrapping
        {
            get { return (TextWrapping)GetValue(EditingTextWrappingProperty); }
            set { SetValue(EditingTextWrappingProperty, value); }
        }

        public TextWrapping TextWrapping
        {
            get { return (TextWrapping)GetValue(TextWrappingProperty); }
            set { SetValue(TextWrappingProperty, value); }
        }

        public DataGridTextColumn CreateTemplate()
        {
            DataGridTextColumn template = new DataGridTextColumn();
            NDDataGridColumns.CopyCommonProperties(this, template);
            CopySpecificProperties(this, template);

            Style cloneStyle;
            // Any value other than NoWrap becomes a plain Wrap setter. For example,
            // WrapWithOverflow is written out as Wrap.
            if (EditingTextWrapping != TextWrapping.NoWrap)
            {
                // The new style takes its TargetType from this column's current
                // EditingElementStyle, so the setter targets the same element type.
                cloneStyle = new Style(EditingElementStyle.TargetType);
                cloneStyle.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                template.EditingElementStyle = cloneStyle;
            }
            else
            {
                // With wrapping off, the template is left with no local editing style of its own.
                template.ClearValue(DataGridTextColumn.EditingElementStyleProperty);
            }

            if (TextWrapping != TextWrapping.NoWrap)
            {
                cloneStyle = new Style(ElementStyle.TargetType);
                cloneStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                template.ElementStyle = cloneStyle;
            }
            else
            {
                template.ClearValue(DataGridTextColumn.ElementStyleProperty);
            }
            // The template is returned with both bindings cleared, so the Binding that
            // CopySpecificProperties copied is not kept.
            template.Binding = null;
            template.ClipboardContentBinding = null;
            return template;
        }

        public static bool CanCreateFrom(DataGridColumn column)
        {
            // Only text columns can be converted. FromTemplate returns any other column unchanged.
            return column is DataGridTextColumn;
        }

        public static DataGridColumn FromTemplate(DataGridColumn origColumn)
        {
            DataGridTextColumn column = origColumn as DataGridTextColumn;
            if (column != null)
            {
                NDDataGridTextColumn template = new NDDataGridTextColumn();
                NDDataGridColumns.CopyCommonProperties(origColumn, template);
                CopySpecificProperties(column, template);
                TextWrapping textWrap;
                // The editing wrap is read only when an editing style exists. A style with no
                // TextBox.TextWrapping setter counts as NoWrap.
                if (column.EditingElementStyle != null)
                {
                    textWrap = TextWrapping.NoWrap;
                    var setter = column.EditingElementStyle.Setters.OfType<Setter>().FirstOrDefault(s => s.Property == TextBox.TextWrappingProperty);
                    if (setter != null)
                    {
                        textWrap = (TextWrapping)setter.Value;
                    }
                    template.EditingTextWrapping = textWrap;
                    // The style is removed from the new column so that wrapping is kept only in
                    // EditingTextWrapping and is applied when the element is generated.
                    template.ClearValue(DataGridBoundColumn.EditingElementStyleProperty);
                }
                // This is reset because the editing branch may have left another value in
                // textWrap.
                textWrap = TextWrapping.NoWrap;
                // Display wrapping follows the same pattern: it is read only when an ElementStyle
                // exists and uses the TextBlock.TextWrapping setter.
                if (column.ElementStyle != null)
                {
                    var setter = column.ElementStyle.Setters.OfType<Setter>().FirstOrDefault(s => s.Property == TextBlock.TextWrappingProperty);
                    if (setter != null)
                    {
                        textWrap = (TextWrapping)setter.Value;
                    }
                    template.TextWrapping = textWrap;
                    template.ClearValue(DataGridBoundColumn.ElementStyleProperty);
                }
                return template;
            }
            return origColumn;
        }

        private static void CopySpecificProperties(DataGridTextColumn source, DataGridTextColumn target)
        {
            // Only the binding and font and foreground settings are copied here. Styles are
            // handled by the callers.
            target.Binding = source.Binding;
            target.FontFamily = source.FontFamily;
            target.FontSize = source.FontSize;
            target.FontStyle = source.FontStyle;
            target.FontWeight = source.FontWeight;
            target.Foreground = source.Foreground;
        }

        // Summary:
        //     Creates an editing element that is bound to the System.Windows.Controls.DataGridBoundColumn.Binding
        //     property value.
        //
        // Parameters:
        //   cell:
        //     The cell that the editing element is placed in, which is also the System.Windows.Controls.DataGridBoundColumn's
        //     owner.
        //
        //   dataItem:
        //     The data item that is represented by the row that contains the intended cell.
        //
        // Returns:
        //     A new editing element that is bound to the column's System.Windows.Controls.DataGridBoundColumn.Binding
        //     property value.
        protected override System.Windows.FrameworkElement GenerateEditingElement(
            DataGridCell cell, object dataItem)
        {
            FrameworkElement element = base.GenerateEditingElement(cell, dataItem);
            // The editing element is set on each generation, so a change to EditingTextWrapping
            // affects cells that are edited after the change.
            element.SetValue(TextBox.TextWrappingProperty, this.EditingTextWrapping);
            return element;
        }

        // Summary:
        //     Creates the visual element that is used to represent a cell in the column that
        //     is not in editing mode.
        //
        // Parameters:
        //   cell:
        //     The cell that will contain the generated element.
        //
        //   dataItem:
        //     The data item that is represented by the row that contains the intended cell.
        //
        // Returns:
        //     The read-only element that is bound to the System.Windows.Controls.DataGridBoundColumn.Binding
        //     property value.
        protected override System.Windows.FrameworkElement GenerateElement(
            DataGridCell cell, object dataItem)
        {
            FrameworkElement element = base.GenerateElement(cell, dataItem);
            // The display element gets TextWrapping the same way, each time a cell element is
            // generated.
            element.SetValue(TextBlock.TextWrappingProperty, this.TextWrapping);
            return element;
        }

    }
}
