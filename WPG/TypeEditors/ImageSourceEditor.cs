/*
 * Shows and replaces an image-valued property through a text box that displays the original file
 * name and path of the image. When Source changes, OnSourceChanged works out which file the image
 * came from, and SetSourcePath turns that into the SourceFileName and SourcePath texts. The edit
 * button reads the current image URI from the bound Property, or the URI shared by a
 * MultiProperty, and seeds a file dialog with it. On confirmation it builds a new image value from
 * the chosen file and writes it back. One static dialog serves every editor, while each editor
 * keeps its own last-used folder.
 */
using Microsoft.Win32;
using Calrerix.Forms.Silverlight.Controls;
using Calrerix.Studio.Core;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WPG.Data;
using Property = WPG.Data.Property;

namespace WPG.TypeEditors
{
	/// <summary>
	/// Provides a TypeEditor for ImageSource
	/// </summary>
	public partial class ImageSourceEditor : TextBox
	{
		/// <summary>
		/// Created once in the static constructor, so the filter and title are set only there. Only
		/// FileName and InitialDirectory change per call.
		/// </summary>
		static readonly OpenFileDialog _dlg;
		/// <summary>
		/// Folder of the last confirmed file. The dialog falls back to it when the current image
		/// has no usable folder.
		/// </summary>
		string _lastOpenDir;

		#region Dependency properties and its .ctor

		static ImageSourceEditor()
		{		  
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata( typeof( ImageSourceEditor ), new FrameworkPropertyMetadata( typeof( ImageSourceEditor ) ) );

			_dlg = new OpenFileDialog();

			_dlg.Filter = "All supported formats (*.bmp;*.png;*.jpg;*.gif;*.ico)|*.bmp;*.png;*.jpg;*.jpeg;*.gif;*.ico|BMP images (*.bmp)|*.bmp|PNG images (*.png)|*.png|JPEG images (*.jpg)|*.jpg;*.jpeg|GIF images (*.gif)|*.gif|Icons (*.ico)|*.ico";
			_dlg.Title = "Select an image file";
		}

		public static readonly DependencyProperty SourceProperty = DependencyProperty.Register( "Source", typeof( ImageSource ), typeof( ImageSourceEditor ), new PropertyMetadata( null, new PropertyChangedCallback( OnSourceChanged ) ) );
		public static readonly DependencyProperty SourcePathProperty = DependencyProperty.Register( "SourcePath", typeof( string ), typeof( ImageSourceEditor ) );
		public static readonly DependencyProperty SourceFileNameProperty = DependencyProperty.Register( "SourceFileName", typeof( string ), typeof( ImageSourceEditor ) );

		public ImageSourceEditor()
		{
			InitializeComponent();
		}

		#endregion

		/// <summary>
		/// Picks the path to show in this order: the OriginalUri of an NDBitmapSource value, then
		/// the OriginalUri of the NDImage that owns the bound property, then the absolute UriSource
		/// of a plain BitmapImage. Anything else clears both texts.
		/// </summary>
		private static void OnSourceChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
		{
			var editor = (ImageSourceEditor)d;
			var prop = editor.DataContext as Property;

			var imgSrc = e.NewValue as NDBitmapSource;
			var img = prop?.OwnerInstance as NDImage;
			if ( imgSrc != null )
			{
				editor.SetSourcePath( imgSrc.OriginalUri?.OriginalString );
			}
			else if ( img != null )
			{
				editor.SetSourcePath( img.OriginalUri?.OriginalString );
			}
			else
			{            
				var bmpImg = e.NewValue as BitmapImage;
				if ( bmpImg != null )
				{
					editor.SetSourcePath( bmpImg.UriSource?.AbsoluteUri );
				}
				else
				{
					editor.SetSourcePath( null );
				}
			}
		}

		private void OnTargetUpdated( object sender, DataTransferEventArgs args )
		{
		}	

		/// <summary>
		/// Gets or sets the current value (the image)
		/// </summary>
		public ImageSource Source
		{
			get { return (ImageSource)GetValue( SourceProperty ); }
			set { SetValue( SourceProperty, value ); }
		}

		/// <summary>
		/// Gets or sets the text describing the original image file path
		/// </summary>
		public string SourcePath
		{
			get { return (string)GetValue( SourcePathProperty ); }
			set { SetValue( SourcePathProperty, value ); }
		}

		/// <summary>
		/// Gets or sets the image file name
		/// </summary>
      	public string SourceFileName
		{
		  	get { return (string)GetValue( SourceFileNameProperty ); }
			set { SetValue( SourceFileNameProperty, value ); }
		}

		private static Uri GetImageSourceUri( Property prop )
		{
		  	var img = prop.OwnerInstance as NDImage;
			if ( img != null )
			{
				return img.OriginalUri;
			}

			var src = prop.Value as BitmapImage;
			if (src != null)
			{          
				return src.UriSource;
			}
		
			return null;
		}

		/// <summary>
		/// Returns a URI only when all selected properties agree, comparing absolute URIs
		/// case-insensitively. For URIs a, a, b the loop finds a equal to a, then a different from
		/// b, and returns null, so the dialog opens in the last-used folder.
		/// </summary>
		private static Uri GetMultiImageSourceUri( MultiProperty mp )
		{
			Uri uri = GetImageSourceUri( mp.GetProperties()[ 0 ] );
			
			for (int i = 1; i < mp.GetProperties().Length; ++i)
			{
				Uri test = GetImageSourceUri( mp.GetProperties()[ i ] );
				if ( Uri.Compare( uri, test, UriComponents.AbsoluteUri, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase ) != 0 )
				{
					uri = null;
					break;
				}
			}

			return uri;
		}

		/// <summary>
		/// For a path ending in pics\logo.png, SourceFileName becomes logo.png and SourcePath
		/// becomes Orig. path: followed by the quoted full path. A null or empty path clears both.
		/// </summary>
		private void SetSourcePath( string filePath )
		{
			if ( string.IsNullOrEmpty( filePath ) )
			{
            	SourceFileName = null;
			  	SourcePath = null;
				return;
            }

			SourceFileName = System.IO.Path.GetFileName( filePath );
			SourcePath = string.Format( "Orig. path: \"{0}\"", filePath );
		}

		/// <summary>
		/// The BitmapImage test comes first. A property declared as BitmapImage or a subclass gets
		/// the loaded bitmap itself. One declared as ImageSource fails that test and gets a frozen
		/// NDBitmapSource carrying the image as Base64 plus its original URI. Properties of any
		/// other type are left unchanged.
		/// </summary>
		private static void SetImageSource( Property p, Uri uri )
		{
		    var src = new BitmapImage( uri );
			if ( typeof( BitmapImage ).IsAssignableFrom( p.PropertyType ) )
			{
				p.Value = src;
			}	
			else if ( typeof ( ImageSource ).IsAssignableFrom( p.PropertyType ) )
			{
				var imgSrc = new NDBitmapSource() { Base64Source = NDImage.ImageToBase64( src ), OriginalUri = uri };
				imgSrc.Freeze();
				p.Value = imgSrc;
			}        
		}

		private static void SetMultiImageSource( MultiProperty mp, Uri uri )
		{
			var src = new BitmapImage( uri );
			if ( typeof( BitmapImage ).IsAssignableFrom( mp.PropertyType ) )
			{
				mp.Value = src;
			}
			else if ( typeof( ImageSource ).IsAssignableFrom( mp.PropertyType ) )
			{
				mp.Value = new NDBitmapSource() { Base64Source = NDImage.ImageToBase64( src ), OriginalUri = uri };
			}
		}

		/// <summary>
		/// Opens a dialog box for selecting the image file
		/// </summary>
		private void btnEdit_Click(object sender, RoutedEventArgs e)
		{
      		var prop = DataContext as Property;
			var mp = prop as MultiProperty;

			Uri uri = null;			
			if (mp != null)
			{
				uri = GetMultiImageSourceUri( mp );
			}
			else if ( prop != null )
			{
				uri = GetImageSourceUri( prop );
			}

			 if ( uri == null )
			 {
				 _dlg.FileName = null;
				 _dlg.InitialDirectory = _lastOpenDir;
			 }
		     else
			 {
				 // The dialog starts in the folder of the current image, with its file
				 // preselected, only when that folder exists. Otherwise it starts in the last-used
				 // folder.
				 string dir = Path.GetDirectoryName( uri.OriginalString );
			   	 if ( Directory.Exists( dir ) )
			  	 {
				 	_dlg.InitialDirectory = dir;
				 	_dlg.FileName = Path.GetFileName( uri.OriginalString );               
			  	 }
			  	 else
			  	 {
				 	_dlg.InitialDirectory = _lastOpenDir;
			  	 }
			 }

             bool? dresult = _dlg.ShowDialog( Window.GetWindow( this ) );
		 	 // ShowDialog returns false or null when the dialog is cancelled. Only a true result
		 	 // changes the property.
		 	 if ( ( dresult != null ) && ( (bool)dresult ) )
			 {
				 uri = new Uri( _dlg.FileName );

  				if (mp == null)
				{
					SetImageSource( prop, uri );
				}
  				else
				{
					SetMultiImageSource( mp, uri );
				}

  				_lastOpenDir = Path.GetDirectoryName( _dlg.FileName );
			 }

             e.Handled = true;
		}
	}
}
