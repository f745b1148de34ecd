/*
 * A Border that shows a single TextBlock and exposes the text and font settings as its own
 * dependency properties, so a designer can edit them on the bordered element. Every mirrored
 * property is registered with the matching TextBlock or FrameworkElement default and a shared
 * change callback that copies each new value into the child TextBlock. For saving,
 * CreateSerializedObject builds a plain Border holding a TextBlock, and ConfigureForSave copies
 * the current settings, inner size and canvas position onto that TextBlock. ConfigureFromLoad
 * reads such a Border back through ConfigureFromTextBlock, with LabelFor carried as the Html5 For
 * property of the saved TextBlock.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Documents;
using Calrerix.Controls.Design;

namespace Calrerix.Forms.Silverlight.Controls
{
    public class TextBlockBorder : Border, IDesignCustomControl
    {
        public static readonly DependencyProperty HorizontalContentAlignmentProperty;
        public static readonly DependencyProperty VerticalContentAlignmentProperty;
        public static readonly DependencyProperty FontFamilyProperty;
        public static readonly DependencyProperty FontSizeProperty;
        public static readonly DependencyProperty FontStretchProperty;
        public static readonly DependencyProperty FontStyleProperty;
        public static readonly DependencyProperty FontWeightProperty;
        public static readonly DependencyProperty ForegroundProperty;
        public static readonly DependencyProperty TextDecorationsProperty;
        public static readonly DependencyProperty TextAlignmentProperty;
        public static readonly DependencyProperty TextProperty;
        public static readonly DependencyProperty TextTrimmingProperty;
        public static readonly DependencyProperty TextWrappingProperty;
        /// <summary>
        /// LabelFor, LinkUrl and LinkTarget are registered with no change callback, so they never
        /// reach the child TextBlock; only LabelFor is written and read during save and load,
        /// through Html5.For.
        /// </summary>
        public static readonly DependencyProperty LabelForProperty;
        public static readonly DependencyProperty LinkUrlProperty;
        public static readonly DependencyProperty LinkTargetProperty;

        static TextBlockBorder() 
        {
            Type typeTextBlockBorder = typeof(TextBlockBorder);

            // HorizontalAlignmentProperty here is the inherited FrameworkElement property, so
            // content alignment starts at the same default the child TextBlock's own alignment
            // has. Starting from the child's defaults keeps the two in step before any callback
            // has fired.
            HorizontalContentAlignmentProperty = DependencyProperty.Register("HorizontalContentAlignment",
                typeof(HorizontalAlignment),
                typeTextBlockBorder,
                new PropertyMetadata(HorizontalAlignmentProperty.DefaultMetadata.DefaultValue, OnTextBlockPropertyChanged));

            VerticalContentAlignmentProperty = DependencyProperty.Register("VerticalContentAlignment",
                typeof(VerticalAlignment),
                typeTextBlockBorder,
                new PropertyMetadata(VerticalAlignmentProperty.DefaultMetadata.DefaultValue, OnTextBlockPropertyChanged));

            FontFamilyProperty = DependencyProperty.Register("FontFamily",
                typeof(FontFamily),
                typeTextBlockBorder,
                new PropertyMetadata(TextBlock.FontFamilyProperty.DefaultMetadata.DefaultValue, OnTextBlockPropertyChanged));

            FontSizeProperty = DependencyProperty.Register("FontSize",
                typeof(Double),
                typeTextBlockBorder,
                new PropertyMetadata(TextBlock.FontSizeProperty.DefaultMetadata.DefaultValue, OnTextBlockPropertyChanged));

            FontStretchProperty = DependencyProperty.Register("FontStretch",
                typeof(FontStretch),
                typeTextBlockBorder,
                new PropertyMetadata(TextBlock.FontStretchProperty.DefaultMetadata.DefaultValue, OnTextBlockPropertyChanged));

            FontStyleProperty = DependencyProperty.Register("FontStyle",
                typeof(FontStyle),
                typeTextBlockBorder,
                new PropertyMetadata(TextBlock.FontStyleProperty.DefaultMetadata.DefaultValue, OnTextBlockPropertyChanged));

            FontWeightProperty = DependencyProperty.Register("FontWeight",
                typeof(FontWeight),
                typeTextBlockBorder,
                new PropertyMetadata(TextBlock.FontWeightProperty.DefaultMetadata.DefaultValue, OnTextBlockPropertyChanged));

            ForegroundProperty = DependencyProperty.Register("Foreground",
                typeof(Brush),
                typeTextBlockBorder,
                new PropertyMetadata(TextBlock.ForegroundProperty.DefaultMetadata.DefaultValue, OnTextBlockPropertyChanged));

            TextAlignmentProperty = DependencyProperty.Register("TextAlignment",
                typeof(TextAlignment),
                typeTextBlockBorder,
                new PropertyMetadata(TextBlock.TextAlignmentProperty.DefaultMetadata.DefaultValue, OnTextBlockPropertyChanged));

            TextDecorationsProperty = DependencyProperty.Register("TextDecorations",
                typeof(TextDecorationCollection),
                typeTextBlockBorder,
                new PropertyMetadata(TextBlock.TextDecorationsProperty.DefaultMetadata.DefaultValue, OnTextBlockPropertyChanged));

            // Text defaults to null rather than TextBlock's empty-string default, and the callback
            // fires only on a change, so the child's text stays as created until Text is first
            // assigned.
            TextProperty = DependencyProperty.Register("Text",
                typeof(String),
                typeTextBlockBorder,
                new PropertyMetadata(null, OnTextBlockPropertyChanged));

            TextTrimmingProperty = DependencyProperty.Register("TextTrimming",
                typeof(TextTrimming),
                typeTextBlockBorder,
                new PropertyMetadata(TextBlock.TextTrimmingProperty.DefaultMetadata.DefaultValue, OnTextBlockPropertyChanged));

            TextWrappingProperty = DependencyProperty.Register("TextWrapping",
                typeof(TextWrapping),
                typeTextBlockBorder,
                new PropertyMetadata(TextBlock.TextWrappingProperty.DefaultMetadata.DefaultValue, OnTextBlockPropertyChanged));

            // Registered as attached although this class reads it through an instance wrapper, so
            // it can also be set on other elements with SetValue.
            LabelForProperty = DependencyProperty.RegisterAttached(
                "LabelFor",
                typeof(string),
                typeTextBlockBorder,
                new PropertyMetadata(null));

            LinkUrlProperty = DependencyProperty.RegisterAttached(
                "LinkUrl",
                typeof(string),
                typeTextBlockBorder,
                new PropertyMetadata(null));

            LinkTargetProperty = DependencyProperty.RegisterAttached(
                "LinkTarget",
                typeof(string),
                typeTextBlockBorder,
                new PropertyMetadata(null));
        }

        #region CLR Properties
        /// <summary>
        /// The wrappers only forward to GetValue and SetValue; changes reach the child through the
        /// registered callback, so calling SetValue directly has the same effect.
        /// </summary>
        public HorizontalAlignment HorizontalContentAlignment
        {
            get { return (HorizontalAlignment)GetValue(TextBlockBorder.HorizontalContentAlignmentProperty); }
            set { SetValue(TextBlockBorder.HorizontalContentAlignmentProperty, value); }
        }
        public VerticalAlignment VerticalContentAlignment
        {
            get { return (VerticalAlignment)GetValue(TextBlockBorder.VerticalContentAlignmentProperty); }
            set { SetValue(TextBlockBorder.VerticalContentAlignmentProperty, value); }
        }

        public FontFamily FontFamily
        {
            get { return (FontFamily)GetValue(TextBlockBorder.FontFamilyProperty); }
            set { SetValue(TextBlockBorder.FontFamilyProperty, value); }
        }
        public double FontSize
        {
            get { return (double)GetValue(TextBlockBorder.FontSizeProperty); }
            set { SetValue(TextBlockBorder.FontSizeProperty, value); }
        }
        public FontStretch FontStretch
        {
            get { return (FontStretch)GetValue(TextBlockBorder.FontStretchProperty); }
            set { SetValue(TextBlockBorder.FontStretchProperty, value); }
        }
        public FontStyle FontStyle
        {
            get { return (FontStyle)GetValue(TextBlockBorder.FontStyleProperty); }
            set { SetValue(TextBlockBorder.FontStyleProperty, value); }
        }
        public FontWeight FontWeight
        {
            get { return (FontWeight)GetValue(TextBlockBorder.FontWeightProperty); }
            set { SetValue(TextBlockBorder.FontWeightProperty, value); }
        }
        public Brush Foreground
        {
            get { return (Brush)GetValue(TextBlockBorder.ForegroundProperty); }
            set { SetValue(TextBlockBorder.ForegroundProperty, value); }
        }

        public string LabelFor
        {
            get { return (string)GetValue(TextBlockBorder.LabelForProperty); }
            set { SetValue(TextBlockBorder.LabelForProperty, value); }
        }

        /// <summary>
        /// Content visibility tells designer serialization to write the decorations inside the
        /// collection rather than the collection reference.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public TextDecorationCollection TextDecorations
        {
            get { return (TextDecorationCollection)GetValue(TextBlockBorder.TextDecorationsProperty); }
            set { SetValue(TextBlockBorder.TextDecorationsProperty, value); }
        }

        public String Text
        {
            get { return (string)GetValue(TextBlockBorder.TextProperty); }
            set { SetValue(TextBlockBorder.TextProperty, value); }
        }
        public TextAlignment TextAlignment
        {
            get { return (TextAlignment)GetValue(TextBlockBorder.TextAlignmentProperty); }
            set { SetValue(TextBlockBorder.TextAlignmentProperty, value); }
        }
        public TextTrimming TextTrimming
        {
            get { return (TextTrimming)GetValue(TextBlockBorder.TextTrimmingProperty); }
            set { SetValue(TextBlockBorder.TextTrimmingProperty, value); }
        }
        public TextWrapping TextWrapping
        {
            get { return (TextWrapping)GetValue(TextBlockBorder.TextWrappingProperty); }
            set { SetValue(TextBlockBorder.TextWrappingProperty, value); }
        }

        /// <summary>
        /// Hidden from designer serialization; the constructor creates the TextBlock, and the
        /// mirrored properties carry its settings.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override UIElement Child
        {
            get { return base.Child; }
            set { base.Child = value; }
        }

        #endregion

        #region CTOR

        public TextBlockBorder()
        {
            // The child must exist before any mirrored property changes, since
            // ApplyTextBlockPropertyValue writes to it. BorderBrush starts black, but
            // BorderThickness keeps Border's zero default, so no line shows until a thickness is
            // set.
            Child = new TextBlock();
            BorderBrush = Brushes.Black;
        }
        #endregion

        /// <summary>
        /// Returns the empty shape the saver fills in: a plain Border whose child is a TextBlock,
        /// matching what ConfigureForSave and ConfigureFromLoad expect.
        /// </summary>
        public FrameworkElement CreateSerializedObject()
        {
            return new Border
            {
                Child = new TextBlock()
            };
        }

        public void ConfigureForSave(FrameworkElement serializedObject)
        {
            Border b = serializedObject as Border;
            if (b != null)
            {
                // Configure the serialized TextBlock
                TextBlock tb = b.Child as TextBlock;
                // The TextBlock's name is derived from the Border's; for example, a Border named
                // Title yields TitleLabel.
                tb.Name = b.Name + "Label";

                // Values are read from this control's mirrored properties, not from its child,
                // although the callbacks keep the two equal.
                tb.HorizontalAlignment = this.HorizontalContentAlignment;
                tb.VerticalAlignment = this.VerticalContentAlignment;
                tb.FontFamily = this.FontFamily;
                tb.FontSize = this.FontSize;
                tb.FontStretch = this.FontStretch;
                tb.FontStyle = this.FontStyle;
                tb.FontWeight = this.FontWeight;
                tb.Foreground = this.Foreground;
                tb.Padding = this.Padding;
                // Clone gives the saved TextBlock its own decoration collection, so later edits
                // here do not change it.
                tb.TextDecorations = this.TextDecorations.Clone();
                tb.Text = this.Text;
                tb.TextAlignment = this.TextAlignment;
                tb.TextTrimming = this.TextTrimming;
                tb.TextWrapping = this.TextWrapping;
                tb.ToolTip = this.ToolTip;
                tb.Tag = this.Tag;

                // LabelFor is stored as the Html5 For attached property on the TextBlock, and
                // ConfigureFromTextBlock reads it back from there.
                Html5.SetFor(tb, this.LabelFor);

                // then set the dimensions
                Thickness saveBorderThickness = BorderThickness;
                Thickness savePadding = Padding;
                // The TextBlock gets the inner size: the outer size minus border and padding on
                // both sides. With Width 200, BorderThickness 1 and Padding 4, the width is 200 -
                // 1 - 1 - 4 - 4 = 190. A NaN (auto) Width or Height stays NaN.
                tb.Width = Width - saveBorderThickness.Left - saveBorderThickness.Right - savePadding.Left - savePadding.Right; 
                tb.Height = Height - saveBorderThickness.Top - saveBorderThickness.Bottom - savePadding.Top - savePadding.Bottom;

                // Make sure new border is in proper position
                if (this.Parent is Canvas)
                {
                    // On a Canvas the TextBlock is placed at the border's inner corner. With
                    // Canvas.Top 50, a top thickness of 1 and a top padding of 4, it goes to 55;
                    // Left is shifted the same way.
                    Canvas.SetTop(tb, Canvas.GetTop(this) + saveBorderThickness.Top + savePadding.Top);
                    Canvas.SetLeft(tb, Canvas.GetLeft(this) + saveBorderThickness.Left + savePadding.Left);
                }
            }
        }

        /// <summary>
        /// Accepts only a Border whose child is a TextBlock; anything else leaves this control
        /// unchanged. Size and position are not read back here, only the settings that
        /// ConfigureFromTextBlock copies.
        /// </summary>
        public void ConfigureFromLoad(FrameworkElement loadedObject)
        {
            Border b = loadedObject as Border;
            if (b != null)
            {
                // Configure the serialized TextBlock
                TextBlock tb = b.Child as TextBlock;
                if (tb != null)
                {
                    ConfigureFromTextBlock(tb);
                }
            }
        }

        /// <summary>
        /// This control keeps no design-time or undo state, so InitDesign, Undo and Redo have no
        /// work to do.
        /// </summary>
        public void InitDesign(IDesignFormContainer formContainer)
        {
            // Do nothing
        }

        public void Redo(object actionKey, object[] redoData)
        {
            // Do nothing
        }

        public void Undo(object actionKey, object[] undoData)
        {
            // Do nothing
        }

        /// <summary>
        /// Each assignment goes through a mirrored property, so its change callback also updates
        /// this control's own child TextBlock. Padding, ToolTip and Tag are the Border's own
        /// properties and are not passed on to the child.
        /// </summary>
        public void ConfigureFromTextBlock(TextBlock tb)
        {
            this.HorizontalContentAlignment = tb.HorizontalAlignment;
            this.VerticalContentAlignment = tb.VerticalAlignment;
            this.FontFamily = tb.FontFamily;
            this.FontSize = tb.FontSize;
            this.FontStretch = tb.FontStretch;
            this.FontStyle = tb.FontStyle;
            this.FontWeight = tb.FontWeight;
            this.Foreground = tb.Foreground;
            this.LabelFor = Html5.GetFor(tb);
            this.Padding = tb.Padding;
            // The decorations are cloned so this control and the loaded TextBlock do not share one
            // collection.
            this.TextDecorations = tb.TextDecorations.Clone();
            this.Text = tb.Text;
            this.TextAlignment = tb.TextAlignment;
            this.TextTrimming = tb.TextTrimming;
            this.TextWrapping = tb.TextWrapping;
            this.ToolTip = tb.ToolTip;
            this.Tag = tb.Tag;
        }

        /// <summary>
        /// Dispatches on the property's identity and copies the new value to the matching TextBlock
        /// property; a property not listed here changes nothing on the child.
        /// </summary>
        private void ApplyTextBlockPropertyValue(DependencyProperty dp, object newValue)
        {
            TextBlock tb = Child as TextBlock;
            if (dp == TextBlockBorder.HorizontalContentAlignmentProperty)
    		{
                tb.HorizontalAlignment = (HorizontalAlignment)newValue;
    		}
    		else if (dp == TextBlockBorder.VerticalContentAlignmentProperty)
    		{
                tb.VerticalAlignment = (VerticalAlignment)newValue;
    		}
    		else if (dp == TextBlockBorder.FontFamilyProperty)
    		{
                tb.FontFamily = (FontFamily)newValue;
    		}
    		else if (dp == TextBlockBorder.FontSizeProperty)
    		{
                tb.FontSize = (double)newValue;
    		}
    		else if (dp == TextBlockBorder.FontStretchProperty)
    		{
                tb.FontStretch = (FontStretch)newValue;
    		}
    		else if (dp == TextBlockBorder.FontStyleProperty)
    		{
                tb.FontStyle = (FontStyle)newValue;
    		}
    		else if (dp == TextBlockBorder.FontWeightProperty)
    		{
                tb.FontWeight = (FontWeight)newValue;
    		}
    		else if (dp == TextBlockBorder.ForegroundProperty)
    		{
                tb.Foreground = (Brush)newValue;
    		}
    		else if (dp == TextBlockBorder.TextDecorationsProperty)
    		{
    		    TextDecorationCollection td = (TextDecorationCollection)newValue;
    		    // An empty collection is stored as null on the TextBlock, so "no decorations" and
    		    // "none set" read the same. A non-empty collection is cloned, so the TextBlock
    		    // never shares the collection assigned here.
    		    if (td == null || td.Count == 0)
    		    {
                    tb.TextDecorations = null;
    		    }
                else
                {
                    tb.TextDecorations = td.Clone();
                }
    		}
    		else if (dp == TextBlockBorder.TextProperty)
    		{
                tb.Text = (string)newValue;
    		}
    		else if (dp == TextBlockBorder.TextAlignmentProperty)
    		{
                tb.TextAlignment = (TextAlignment)newValue;
    		}
    		else if (dp == TextBlockBorder.TextTrimmingProperty)
    		{
                tb.TextTrimming = (TextTrimming)newValue;
    		}
    		else if (dp == TextBlockBorder.TextWrappingProperty)
    		{
                tb.TextWrapping = (TextWrapping)newValue;
    		}
        }

        /// <summary>
        /// Shared callback for every mirrored property. It fires only when the effective value
        /// changes, so assigning the same value twice does not touch the child.
        /// </summary>
        private static void OnTextBlockPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TextBlockBorder).ApplyTextBlockPropertyValue(e.Property, e.NewValue);
        }

    }
}
