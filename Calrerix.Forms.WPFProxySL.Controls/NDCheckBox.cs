/*
 * A WPF check box for a form designer that adds text wrapping, box width and height, and checked,
 * unchecked and indeterminate box images as dependency properties. A change to any box image runs
 * OnBoxImageChanged, which passes it to SetResourceValue. With an NDFormPagesContainer set by
 * InitDesign, the image is stored as a container resource and the property is rebound by resource
 * reference. Without one, the image waits in _loadedImageCache until the Loaded handler replays
 * it. ConfigureForSave copies non-default settings onto a plain CheckBox through Bullet attached
 * properties and a generated content template, and ConfigureFromLoad reads them back.
 */
using Calrerix.Controls.Design;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;


namespace Calrerix.Forms.Silverlight.Controls
{
	public class NDCheckBox : CheckBox, IDesignCustomControl
	{
		#region Properties
		
		/// <summary>
		/// Assigned only by InitDesign; while it is null or not an NDFormPagesContainer, box images
		/// are held in _loadedImageCache rather than stored as resources.
		/// </summary>
		private IDesignFormContainer _formContainer;
		/// <summary>
		/// Holds box images set without a container, keyed by their property; GetResourceValue
		/// falls back to it, and NDCheckBox_Loaded replays and empties it.
		/// </summary>
		private Dictionary<DependencyProperty, BitmapImage> _loadedImageCache;

		public static readonly DependencyProperty TextWrappingProperty;

		[System.ComponentModel.Category("Appearance")]
		public TextWrapping TextWrapping
		{
			get { return (TextWrapping)GetValue( TextWrappingProperty); }
			set { SetValue( TextWrappingProperty, value); }
		}


		public static readonly DependencyProperty BoxWidthProperty;

		[System.ComponentModel.Category("Box Appearance")]
		[System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Visible )]
		public double BoxWidth
		{
			get { return (double)GetValue( BoxWidthProperty); }
			set { SetValue( BoxWidthProperty, value); }
		}


		public static readonly DependencyProperty BoxHeightProperty;

		[System.ComponentModel.Category("Box Appearance")]
		[System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Visible )]
		public double BoxHeight
		{
			get { return (double)GetValue( BoxHeightProperty); }
			set { SetValue( BoxHeightProperty, value); }
		}


		public static readonly DependencyProperty CheckedBoxImageProperty;

		[System.ComponentModel.Category("Box Appearance")]
		[System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Visible )]
		public BitmapImage CheckedBoxImage
		{
			get { return (BitmapImage)GetValue( CheckedBoxImageProperty); }
			set { SetValue( CheckedBoxImageProperty, value); }
		}


		public static readonly DependencyProperty UncheckedBoxImageProperty;

		[System.ComponentModel.Category("Box Appearance")]
		[System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Visible )]
		public BitmapImage UncheckedBoxImage
		{
			get { return (BitmapImage)GetValue( UncheckedBoxImageProperty); }
			set { SetValue( UncheckedBoxImageProperty, value); }
		}

		
		public static readonly DependencyProperty IndeterminateBoxImageProperty;

		[System.ComponentModel.Category("Box Appearance")]
		[System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Visible )]
		public BitmapImage IndeterminateBoxImage
		{
			get { return (BitmapImage)GetValue( IndeterminateBoxImageProperty); }
			set { SetValue( IndeterminateBoxImageProperty, value); }
		}


		/// <summary>
		/// Returns early for NDBitmapSource values and when the local value is an Expression, such
		/// as the resource reference SetImageResourceRef installs, so rebinding does not loop back
		/// here. Otherwise it acts only when the two UriSource paths differ and at least one
		/// exists: old null and new "a.png" compare nonzero and are stored, while two nulls are
		/// skipped.
		/// </summary>
		private static void OnBoxImageChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
		{
			var ctrl = d as NDCheckBox;
			if( e.NewValue is NDBitmapSource || ctrl.ReadLocalValue( e.Property) is Expression )
				return;

			string oldPath = ( e.OldValue as BitmapImage)?.UriSource?.OriginalString;
			string newPath = (e.NewValue as BitmapImage)?.UriSource?.OriginalString;
				
			if( oldPath != null || newPath != null )
			{
				if( string.Compare( oldPath, newPath ) != 0 )
				{
					ctrl.SetResourceValue( e.Property, e.OldValue as BitmapImage, 
						e.NewValue as BitmapImage );
				}
			}	
		}


		/// <summary>
		/// Reads the property's current value first and uses the cached image only when that is
		/// null, so a resolved resource takes precedence over a pending one.
		/// </summary>
		private BitmapImage GetResourceValue( DependencyProperty boxImageProperty )
		{
			var resImage = (GetValue(boxImageProperty) as BitmapImage);
			if( resImage == null )
				_loadedImageCache.TryGetValue( boxImageProperty, out resImage);
			return resImage;
		}


		/// <summary>
		/// With a container, the old image's resource is removed, the new one is stored under the
		/// key the container returns, and the property is bound to that key. Without a container,
		/// the new image, even a null one, is cached and applied on Loaded.
		/// </summary>
		private void SetResourceValue( DependencyProperty prop, BitmapImage oldImage, BitmapImage newImage )
		{
			var ctnr = _formContainer as NDFormPagesContainer;

			if( ctnr != null)
			{
				if( oldImage != null)
				{
					ctnr.RemoveImageResource( this, prop, oldImage);
				}

				if( newImage != null)
				{
					string key = ctnr.StoreImageResource( this, prop, newImage);
					SetImageResourceRef(prop, key);
				}
				_loadedImageCache.Remove( prop);
			}
			else
			{
				_loadedImageCache[ prop] = newImage;
			}
		}


		/// <summary>
		/// An ArgumentException whose ParamName is "context" is swallowed; any other
		/// ArgumentException is rethrown.
		/// </summary>
		private void SetImageResourceRef( DependencyProperty prop, string key )
		{
			try
			{
				SetResourceReference( prop, key);
			}
			catch( ArgumentException ex )
			{
				if( ex.ParamName != "context")
					throw ex;
			}
		}		


		#endregion


		#region Initialization


		/// <summary>
		/// Box width and height default to 16.0 and wrapping to NoWrap; all three image properties
		/// start null and share OnBoxImageChanged.
		/// </summary>
		static NDCheckBox()
		{
			var thisType = typeof(NDCheckBox);
			var imgType = typeof( BitmapImage );

			TextWrappingProperty = DependencyProperty.Register( "TextWrapping",
				typeof( TextWrapping ), thisType,
				new PropertyMetadata( TextWrapping.NoWrap ) );

			BoxWidthProperty = DependencyProperty.Register( "BoxWidth",
				typeof( double ), thisType,
				new PropertyMetadata( 16.0 ) );

			BoxHeightProperty = DependencyProperty.Register( "BoxHeight",
				typeof( double ), thisType,
				new PropertyMetadata( 16.0 ) );

			CheckedBoxImageProperty = DependencyProperty.Register( "CheckedBoxImage",
				imgType, thisType,
				new PropertyMetadata( null, OnBoxImageChanged ) );


			UncheckedBoxImageProperty = DependencyProperty.Register( "UncheckedBoxImage",
				imgType, thisType,
				new PropertyMetadata( null, OnBoxImageChanged ) );


			IndeterminateBoxImageProperty = DependencyProperty.Register( "IndeterminateBoxImage",
				imgType, thisType,
				new PropertyMetadata( null, OnBoxImageChanged ) );
		}


		/// <summary>
		/// The cache is created here so the image callbacks and GetResourceValue can use it before
		/// the control loads.
		/// </summary>
		public NDCheckBox()
			: base()
		{
			Loaded += NDCheckBox_Loaded;
			_loadedImageCache = new Dictionary<DependencyProperty, BitmapImage>();

			Html5.SetLabelClass( this, "");
		}


		#endregion


		#region IDesignCustomControl Methods
		
		/// <summary>
		/// The saved form is a plain CheckBox; the extra settings travel on it as Bullet attached
		/// properties and a content template.
		/// </summary>
		public FrameworkElement CreateSerializedObject()
		{
			return new System.Windows.Controls.CheckBox();
		}

		public void ConfigureForSave( FrameworkElement serializedObject )
		{
			var obj = serializedObject as System.Windows.Controls.CheckBox;

			// Size is written only when it differs from the 16.0 default, so an unchanged box
			// leaves the attached values unset; ConfigureFromLoad treats NaN as unset.
			if( BoxWidth != (double)BoxWidthProperty.DefaultMetadata.DefaultValue )
				Bullet.SetWidth( obj, BoxWidth);
			if( BoxHeight != (double)BoxHeightProperty.DefaultMetadata.DefaultValue )
				Bullet.SetHeight( obj, BoxHeight);

			var container = _formContainer as NDFormPagesContainer;
			BitmapImage resImg = GetResourceValue( UncheckedBoxImageProperty);
			// An image is saved only when it has a UriSource and a container exists to turn that
			// path into a resource key.
			if( resImg != null && resImg.UriSource != null && container != null)
			{
				var key = container.CreateImageResKey( resImg.UriSource.OriginalString);
				Bullet.SetUncheckedImage( obj, key);
			}
			resImg = GetResourceValue( CheckedBoxImageProperty);
			if( resImg != null && resImg.UriSource != null && container != null)
			{
				var key = container.CreateImageResKey( resImg.UriSource.OriginalString);
				Bullet.SetCheckedImage( obj, key);
			}
			resImg = GetResourceValue( IndeterminateBoxImageProperty);
			if( resImg != null && resImg.UriSource != null && container != null)
			{
				var key = container.CreateImageResKey( resImg.UriSource.OriginalString);
				Bullet.SetIndeterminateImage( obj, key);
			}

			var context = new ParserContext();
			context.XmlnsDictionary.Add( "", Namespaces.WPFBase);

			// The plain CheckBox has no TextWrapping property, so the current value is written
			// into the template as a literal, for example TextWrapping="Wrap"; the doubled braces
			// keep the binding braces out of the string interpolation.
			string tplXaml = $@"
				<DataTemplate>
					<TextBlock Text=""{{Binding Path=Content, RelativeSource={{RelativeSource TemplatedParent}}}}"" 
							TextWrapping=""{TextWrapping.ToString()}"" />
				</DataTemplate>";

			obj.ContentTemplate = XamlReader.Parse( tplXaml, context ) as DataTemplate;
		}

		public void ConfigureFromLoad( FrameworkElement loadedObject )
		{
			var obj = loadedObject as System.Windows.Controls.CheckBox;

			// A NaN width or height means the saved form carried no value, so the 16.0 default
			// stays.
			double width = (double)Bullet.GetWidth(obj);
			if( !double.IsNaN( width) )
				BoxWidth = width;
			
			width = (double)Bullet.GetHeight(obj);
			if( !double.IsNaN( width) )
				BoxHeight = width;

			string resKey;
			var ctnr = _formContainer as NDFormPagesContainer;

			resKey = Bullet.GetCheckedImage(obj);
			if( !string.IsNullOrEmpty(resKey) )
			{
				// A null result means the container has no matching resource, and the property is
				// left unset.
				var imgPath = ctnr.TryFindImageResource( this, CheckedBoxImageProperty, resKey);
				if( imgPath != null)
				{
					SetImageResourceRef( CheckedBoxImageProperty, imgPath);
				}
			}

			resKey = Bullet.GetUncheckedImage(obj);
			if( !string.IsNullOrEmpty(resKey) )
			{
				var imgPath = ctnr.TryFindImageResource( this, UncheckedBoxImageProperty, resKey);
				if( imgPath != null)
				{
					SetImageResourceRef( UncheckedBoxImageProperty, imgPath);
				}
			}

			resKey = Bullet.GetIndeterminateImage(obj);
			if( !string.IsNullOrEmpty(resKey) )
			{
				var imgPath = ctnr.TryFindImageResource( this, IndeterminateBoxImageProperty, resKey);
				if( imgPath != null)
				{
					SetImageResourceRef( IndeterminateBoxImageProperty, imgPath);
				}
			}

			// Wrapping is recovered by instantiating the saved template and reading its TextBlock;
			// any other root element is ignored.
			if( obj.ContentTemplate != null)
			{
				var decorated = obj.ContentTemplate.LoadContent() as TextBlock;
				if( decorated != null)
				{
					TextWrapping = decorated.TextWrapping;
				}
			}
		}
	

		public void Undo( object actionKey, object[] undoData )
		{

		}

		public void Redo( object actionKey, object[] redoData )
		{

		}

		public void InitDesign( IDesignFormContainer formContainer)
		{
			_formContainer = formContainer;
		}

		#endregion

		
		#region Events
		
		private void NDCheckBox_Loaded( object sender, RoutedEventArgs e)
		{
			var context = new ParserContext();
			context.XmlnsDictionary.Add( "", Namespaces.WPFBase);

			// Unlike the saved template, this one binds TextWrapping to the nearest CheckBox
			// ancestor, which is this control, so later changes to TextWrapping appear in the
			// displayed text.
			ContentTemplate = System.Windows.Markup.XamlReader.Parse(
				@"<DataTemplate>" +
					@"<TextBlock Text=""{Binding Path=Content, RelativeSource={RelativeSource TemplatedParent}}"" " +
					@"TextWrapping=""{Binding Path=TextWrapping, RelativeSource={RelativeSource FindAncestor, AncestorType=CheckBox, AncestorLevel=1}}"" />" +
				@"</DataTemplate>", context ) as DataTemplate;

			// Applies each image that was set before a container was available, then clears the
			// cache so the images are not applied again.
			foreach( var kvp in _loadedImageCache)
				SetValue( kvp.Key, kvp.Value);
			_loadedImageCache.Clear();
		}
		

		#endregion
	}
}
