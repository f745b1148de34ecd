/*
 * Radio button whose box size, checked and unchecked box images and text wrapping can be set in a
 * designer, then saved to and restored from a plain RadioButton. ConfigureForSave writes
 * non-default box settings and image resource keys onto that RadioButton as Bullet attached values
 * and bakes the wrapping into its content template; ConfigureFromLoad reads them back. Box images
 * are held as resource references through the form container. Until a pages container is present
 * they wait in a per-property cache, which the Loaded handler applies and empties.
 * ConfigureFromLoad calls the container to resolve saved image names, so InitDesign is expected to
 * run first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using System.Windows.Markup;
using System.IO;
using System.Windows.Media.Imaging;
using Calrerix.Controls.Design;
using System.Resources;

namespace Calrerix.Forms.Silverlight.Controls
{
	public class NDRadioButton : RadioButton, IDesignCustomControl
	{
		/// <summary>
		/// Set by InitDesign; image save and restore go through it.
		/// </summary>
		private IDesignFormContainer _formContainer = null;
		/// <summary>
		/// Images set while no pages container is available, keyed by the property they belong to.
		/// </summary>
		private Dictionary<DependencyProperty, BitmapImage> _loadedImageCache = null;

		public static readonly DependencyProperty TextWrappingProperty;
		public static readonly DependencyProperty BoxWidthProperty;
		public static readonly DependencyProperty BoxHeightProperty;
		public static readonly DependencyProperty UncheckedBoxImageProperty;
		public static readonly DependencyProperty CheckedBoxImageProperty;

		[Category("Box Appearance")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public double BoxWidth
		{
			get { return (double)GetValue(BoxWidthProperty); }
			set { SetValue(BoxWidthProperty, value); }
		}

		[Category("Box Appearance")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public double BoxHeight
		{
			get { return (double)GetValue(BoxHeightProperty); }
			set { SetValue(BoxHeightProperty, value); }
		}

		[Category("Box Appearance")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public BitmapImage CheckedBoxImage
		{
			get { return (BitmapImage)GetValue(CheckedBoxImageProperty); }
			set { SetValue(CheckedBoxImageProperty, value); }
		}

		[Category("Box Appearance")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public BitmapImage UncheckedBoxImage
		{
			get { return (BitmapImage)GetValue(UncheckedBoxImageProperty); }
			set { SetValue(UncheckedBoxImageProperty, value); }
		}

		[Category("Appearance")]
		public TextWrapping TextWrapping
		{
			get { return (TextWrapping)GetValue(TextWrappingProperty); }
			set { SetValue(TextWrappingProperty, value); }
		}

		/// <summary>
		/// The box defaults to 16 by 16; changes to either image property go through
		/// OnBoxImageChanged.
		/// </summary>
		static NDRadioButton()
		{
			Type contTyp = typeof(NDRadioButton);
			Type imgTyp = typeof(BitmapImage);

			TextWrappingProperty = DependencyProperty.Register("TextWrapping", typeof(TextWrapping), contTyp
						, new PropertyMetadata(TextWrapping.NoWrap));
			BoxWidthProperty = DependencyProperty.Register("BoxWidth", typeof(double), contTyp
						, new PropertyMetadata(16d));
			BoxHeightProperty = DependencyProperty.Register("BoxHeight", typeof(double), contTyp
						, new PropertyMetadata(16d));
			CheckedBoxImageProperty = DependencyProperty.Register("CheckedBoxImage", imgTyp, contTyp
						, new PropertyMetadata(null, OnBoxImageChanged));
			UncheckedBoxImageProperty = DependencyProperty.Register("UncheckedBoxImage", imgTyp, contTyp
						, new PropertyMetadata(null, OnBoxImageChanged));
		}

		public NDRadioButton()
		{
			Loaded += NDRadioButton_Loaded;
			_loadedImageCache = new Dictionary<DependencyProperty, BitmapImage>();
			//
			Html5.SetLabelClass(this, "");
		}

		#region IDesignCustomControl Members

		/// <summary>
		/// A plain RadioButton is what gets saved; this control's extra settings travel on it as
		/// Bullet attached values.
		/// </summary>
		public FrameworkElement CreateSerializedObject()
		{
			RadioButton rb = new RadioButton();
			return rb;
		}

		public void ConfigureForSave(FrameworkElement serializedObject)
		{
			// Box size is written only when it differs from the registered default, so a box 20
			// wide and 16 high saves only the width.
			RadioButton rb = serializedObject as RadioButton;
			//
			if (BoxWidth != (double)BoxWidthProperty.DefaultMetadata.DefaultValue)
				Bullet.SetWidth(rb, BoxWidth);
			if (BoxHeight != (double)BoxHeightProperty.DefaultMetadata.DefaultValue)
				Bullet.SetHeight(rb, BoxHeight);

			// Each image, taken from the property or else from the cache, is saved as a resource
			// key built from its source URI string, and only when it has a URI and a container
			// exists.
			BitmapImage img = GetResourceValue(CheckedBoxImageProperty);
			if(img != null && img.UriSource != null && _formContainer != null)
				Bullet.SetCheckedImage(rb, _formContainer.CreateImageResKey(img.UriSource.OriginalString));
			img = GetResourceValue(UncheckedBoxImageProperty);
			if (img != null && img.UriSource != null && _formContainer != null)
				Bullet.SetUncheckedImage(rb, _formContainer.CreateImageResKey(img.UriSource.OriginalString));
			//
			var ctx = new ParserContext();
			// The saved RadioButton has no TextWrapping property to bind to, so the template
			// carries the value as literal text, such as Wrap.
			ctx.XmlnsDictionary.Add("", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
			//
			rb.ContentTemplate = XamlReader.Parse(@"
				<DataTemplate>
					<TextBlock Text=""{Binding Path=Content, RelativeSource={RelativeSource TemplatedParent}}"" 
							TextWrapping=""" + TextWrapping.ToString() + @""" />
				</DataTemplate>", ctx) as DataTemplate;
		}

		public void ConfigureFromLoad(FrameworkElement loadedObject)
		{
			RadioButton rb = loadedObject as RadioButton;
			double val;
			//
			val = Bullet.GetWidth(rb);
			if (!double.IsNaN(val)) BoxWidth = val;
			val = Bullet.GetHeight(rb);
			if (!double.IsNaN(val)) BoxHeight = val;
			//
			string img = Bullet.GetCheckedImage(rb);
			if (!string.IsNullOrEmpty(img))
			{
				// The container maps the saved name to a resource key; if it finds none, the
				// property is left unset.
				var keyToResKey = _formContainer.TryFindImageResource(this, CheckedBoxImageProperty, img);
				if (keyToResKey != null) SetImageResourceRef(CheckedBoxImageProperty, keyToResKey);
			}
			img = Bullet.GetUncheckedImage(rb);
			if (!string.IsNullOrEmpty(img))
			{
				var keyToResKey = _formContainer.TryFindImageResource(this, UncheckedBoxImageProperty, img);
				if (keyToResKey != null) SetImageResourceRef(UncheckedBoxImageProperty, keyToResKey);
			}
			//
			if (rb.ContentTemplate != null)
			{
				// Instantiates the saved template once to read back the wrapping value that
				// ConfigureForSave wrote into it.
				var content = rb.ContentTemplate.LoadContent() as TextBlock;
				if (content != null) TextWrapping = content.TextWrapping;
			}
			//
			Content = rb.Content;
		}

		public void Undo(object actionKey, object[] undoData)
		{
		}

		public void Redo(object actionKey, object[] redoData)
		{
		}

		public void InitDesign(IDesignFormContainer formContainer)
		{
			_formContainer = formContainer;
		}

		#endregion

		#region Additional Methods

		/// <summary>
		/// Falls back to the cached image for this property when the property itself holds none.
		/// </summary>
		private BitmapImage GetResourceValue(DependencyProperty boxImageProperty)
		{
			BitmapImage value = GetValue(boxImageProperty) as BitmapImage;
			if (value == null) _loadedImageCache.TryGetValue(boxImageProperty, out value);
			//
			return value;
		}

		/// <summary>
		/// With a pages container, the old image's resource is removed, the new one is stored and
		/// referenced by key, and any cached copy is dropped; without one, the new image, even
		/// null, is only cached.
		/// </summary>
		private void SetResourceValue(DependencyProperty prop, BitmapImage oldImage, BitmapImage newImage)
		{
			NDFormPagesContainer page = _formContainer as NDFormPagesContainer;
			if (page != null)
			{
				if (oldImage != null) page.RemoveImageResource(this, prop, oldImage);
				if (newImage != null)
				{
					string key = page.StoreImageResource(this, prop, newImage);
					SetImageResourceRef(prop, key);
				}
				_loadedImageCache.Remove(prop);
			}
			else
			{
				_loadedImageCache[prop] = newImage;
			}
		}

		private void SetImageResourceRef(DependencyProperty prop, string key)
		{
			try
			{	// when trying to save the key to page, this will throw ArgumentNullException as the control is not in the visual tree
				//	nor it would simple work as the resource itself is not yet under the pages resources.  We'll save the key on Loaded
				SetResourceReference(prop, key);
			}
			catch (ArgumentException aex)
			{	// but if the key is not found otherwise, it's a valid exception to throw so ignore only the one we know about ...
				if (aex.ParamName != "context")
					throw;
			}
		}

		private static void OnBoxImageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var rb = d as NDRadioButton;
			// Returns early for NDBitmapSource values and when the local value is an expression,
			// such as the resource reference set by SetImageResourceRef, so resolving that
			// reference does not store the image again.
			if (e.NewValue is NDBitmapSource
				|| rb.ReadLocalValue(e.Property) is System.Windows.Expression) return;
			//
			string oldFile = ((BitmapImage)e.OldValue)?.UriSource?.OriginalString;
			string newFile = ((BitmapImage)e.NewValue)?.UriSource?.OriginalString;
			// Acts only when the source path changes: null to "a.png" stores the new image, two
			// images from the same path do nothing, and null to null is skipped.
			if (oldFile != null || newFile != null)
			{
				if (string.Compare(oldFile, newFile) != 0)
					rb.SetResourceValue(e.Property, e.OldValue as BitmapImage, e.NewValue as BitmapImage);
			}
		}

		#endregion

		#region Event Handler

		/// <summary>
		/// This template binds wrapping to the control's own TextWrapping, so changes show at once,
		/// unlike the fixed value in the saved template.
		/// </summary>
		private void NDRadioButton_Loaded(object sender, RoutedEventArgs e)
		{
			var ctx = new ParserContext();
			ctx.XmlnsDictionary.Add("", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
			//
			ContentTemplate = XamlReader.Parse(@"
				<DataTemplate>
					<TextBlock Text=""{Binding Path=Content, RelativeSource={RelativeSource TemplatedParent}}"" 
							TextWrapping=""{Binding Path=TextWrapping, RelativeSource={RelativeSource FindAncestor, AncestorType=RadioButton, AncestorLevel=1}}"" />
				</DataTemplate>", ctx) as DataTemplate;
			//
			foreach (var kv in _loadedImageCache)
				SetValue(kv.Key, kv.Value);
			// The cached images have just been applied as property values; emptying the cache
			// stops GetResourceValue from falling back to them.
			_loadedImageCache.Clear();
		}

		#endregion
	}
}
