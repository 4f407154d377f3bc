using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using System.Xml.Serialization;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Property.ViewModels;
using Zenlelio.WELVIREL.NGPS.UI;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.IO;
using Zenlelio.WELVIREL.PiWeb.Common.IO.Compression;
using Zenlelio.WELVIREL.PiWeb.Common.Security.Cryptography;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.PiWeb.UI.Util;
using Brushes = System.Windows.Media.Brushes;

namespace Zenlelio.WELVIREL.NGPS.Element
{
	[EditorProperty( EntryType = EditorPropertyEntryType.Content, PresenterType = typeof(MemoryEfficientImagePropertyViewModel) )]
	public sealed class MemoryEfficientImage
	{
		private Func<BitmapSource> _DeferredImage;
		private WeakThreadReference _ImageSource = new WeakThreadReference(null);
		private ReportRenderOptions _ImageSourceRenderOptions;
		private SELRITRA _Selritra;
		private bool _SelritraLoaded;

		/// <summary>
		/// Shared store for interned instances. Its comparer requires equal length, equal Name and
		/// equal MD5.
		/// </summary>
		private static readonly InternList<MemoryEfficientImage> InternedData =
			new InternList<MemoryEfficientImage>( MemoryEfficientImageComparer.Default );

		private Matrix3D _ProjMatrix;
		private ChunkedMemoryBuffer _SerializedImage;

		private MemoryEfficientImage( Func<BitmapSource> deferredImage, string name )
		{
			_DeferredImage = deferredImage;
			Name = name ?? "";
		}

		private MemoryEfficientImage( Image img, string name )
		{
			if( img == null )
				throw new ArgumentNullException( "img" );

			_SerializedImage = Serialize( img );
			
			// Only JPEG sources parse the embedded matrix at construction; other sources parse it
			// on first access to Selritra or SelritraMatrix.
			if( img.RawFormat.Guid == ImageFormat.Jpeg.Guid )
				LoadMatrix();

			Name = name ?? "";
		}

		private MemoryEfficientImage( BitmapSource bitmap, string name )
		{
			if( bitmap == null )
				throw new ArgumentNullException( "bitmap" );

			_SerializedImage = bitmap.EncodeBitmap( new PngBitmapEncoder() );
			Name = name ?? "";
		}

		private MemoryEfficientImage( ChunkedMemoryBuffer data, Guid? md5 = null, string name = null )
		{
			_SerializedImage = data ?? throw new ArgumentNullException( nameof( data ) );
			Name = name ?? "";
			MD5 = md5;

			// This is relevant for the HPGL Report-Tool where PLTB-files are generated on the fly (outside the database).
			// We don't recognize such files as zip, because the extension is missing.
			if( !string.IsNullOrEmpty( Name ) && Name.EndsWith( ".pltb", StringComparison.OrdinalIgnoreCase ) )
				if( SerializedImage[ 0 ] != 0x50 || SerializedImage[ 1 ] != 0x4b )
					_SerializedImage = SerializedImage.ToStream().CompressBytes();
		}

		/// <summary>
		/// Returns the length of the <see cref="SerializedImage"/> buffer.
		/// </summary>
		[Browsable( false )]
		public int Length => SerializedImage?.Length ?? 0;

		/// <summary>
		/// Hash of the serialized image
		/// </summary>
		[Browsable( false )]
		public Guid? MD5 { get; private set; }

		/// <summary>
		/// Mesh Image Base Array parsed from image tag
		/// </summary>
		[Browsable( false )]
		public SELRITRA Selritra
		{
			get
			{
				LoadMatrix();
				return _Selritra;
			}
		}

		/// <summary>
		/// Matrix to transform Cad Features to picture
		/// </summary>
		[Browsable( false )]
		public Matrix3D SelritraMatrix
		{
			get
			{
				LoadMatrix();
				return _ProjMatrix;
			}
		}

		/// <summary>
		/// The name of the image (usually the name of the file with extension)
		/// </summary>
		[Browsable( false )]
		public string Name { get; }

		/// <summary>
		/// In serialized form, internally this could also be a 'normal' bitmap
		/// </summary>
		[Browsable( false )]
		public ChunkedMemoryBuffer SerializedImage
		{
			get
			{
				// The first access runs the deferred factory once, keeps its bitmap as the cached
				// display image and stores a PNG encoding. After that the factory is dropped.
				if( _DeferredImage != null && _SerializedImage == null )
				{
					var bitmapSource = _DeferredImage();
					_ImageSource = new WeakThreadReference( bitmapSource );
					_ImageSourceRenderOptions = ReportRenderOptions.Display;

					_SerializedImage = bitmapSource.EncodeBitmap( new PngBitmapEncoder() );
					_DeferredImage = null;
				}

				return _SerializedImage;
			}
		}

		/// <summary>
		/// Mime type of the resource
		/// </summary>
		public SelritraImageType SelritraImageType
		{
			get
			{
				var serializedImage = SerializedImage;
				// A JPEG starts with FF D8, and a PNG with 89 followed by "PNG".
				if( serializedImage.Length > 2 && serializedImage[ 0 ] == 0xff && serializedImage[ 1 ] == 0xd8 )
					return SelritraImageType.Jpeg;

				if( serializedImage.Length > 3 && serializedImage[ 0 ] == 0x89 && serializedImage[ 1 ] == 0x50 && serializedImage[ 2 ] == 0x4e && serializedImage[ 3 ] == 0x47 )
					return SelritraImageType.Png;

				return SelritraImageType.Unknown;
			}
		}

		/// <summary>
		/// Creates a <see cref="MemoryEfficientImage"/> from a <see cref="System.Drawing.Image"/>.
		/// </summary>
		public static MemoryEfficientImage Create( Image img, string name )
		{
			return new MemoryEfficientImage( img, name );
		}

		public static MemoryEfficientImage Create( ChunkedMemoryBuffer data, string name )
		{
			return new MemoryEfficientImage( data, name: name );
		}

		/// <summary>
		/// Creates a <see cref="MemoryEfficientImage"/> from a <see cref="BitmapSource"/>.
		/// </summary>
		public static MemoryEfficientImage Create( BitmapSource bitmap, string name )
		{
			return InternedData.Intern( new MemoryEfficientImage( bitmap, name ) );
		}

		/// <summary>
		/// Creates a <see cref="MemoryEfficientImage"/> from a function returning a <see cref="BitmapSource"/>.
		/// </summary>
		public static MemoryEfficientImage CreateDeferred( Func<BitmapSource> deferredImageCreator, string name )
		{
			return new MemoryEfficientImage( deferredImageCreator, name );
		}

		/// <summary>
		/// Creates a <see cref="MemoryEfficientImage"/> from a <see cref="System.Drawing.Image"/>.
		/// The resulting instance is interned. Use interning for images that appear
		/// multiple times in a dataset to reduce the footprint. Interning is not thread safe.
		/// </summary>
		public static MemoryEfficientImage CreateInterned( Image img, String name )
		{
			return InternedData.Intern( new MemoryEfficientImage( img, name ) );
		}

		/// <summary>
		/// Creates a <see cref="MemoryEfficientImage" /> from a buffer containing an image.
		/// The resulting instance is interned. Use interning for images that appear
		/// multiple times in a dataset to reduce the footprint. Interning is not thread safe.
		/// </summary>
		public static MemoryEfficientImage CreateInterned( HashedMemoryBuffer data, string name )
		{
			return InternedData.Intern( new MemoryEfficientImage( data.Buffer, data.MD5, name ) );
		}

		public static ImageCodecInfo GetCodec( ImageFormat format )
		{
			// Returns null when no GDI+ encoder matches the format.
			return ImageCodecInfo.GetImageEncoders().FirstOrDefault( codec => codec.FormatID == format.Guid );
		}

		private static bool HasCodec( ImageFormat format )
		{
			return ImageCodecInfo.GetImageEncoders().Any( codec => codec.FormatID == format.Guid );
		}

		public static bool operator ==( MemoryEfficientImage image1, MemoryEfficientImage image2 )
		{
			// The casts to object keep these null checks from calling this operator again.
			if( (object)image1 == null && (object)image2 == null )
				return true;

			if( (object)image1 == null || (object)image2 == null )
				return false;

			return image1.Equals( image2 );
		}

		public static bool operator !=( MemoryEfficientImage image1, MemoryEfficientImage image2 )
		{
			return !(image1 == image2);
		}

		private static ChunkedMemoryBuffer Serialize( Image image )
		{
			using( var serializedImage = new ChunkedMemoryStream() )
			{
				if( image is Metafile metafile )
				{
					// The metafile is re-recorded into the stream against the DC of a 1x1 bitmap
					// that carries the source metafile's DPI.
					using( var bitmap = new Bitmap( 1, 1 ) )
					{
						bitmap.SetResolution( metafile.GetMetafileHeader().DpiX, metafile.GetMetafileHeader().DpiY );
						using( var gfx = Graphics.FromImage( bitmap ) )
						{
							var hdc = gfx.GetHdc();
							using( var metafileImage = Graphics.FromImage( new Metafile( serializedImage, hdc ) ) )
							{
								metafileImage.DrawImage( metafile, 0, 0 );
							}

							// The recording Graphics is disposed above before the DC is released.
							gfx.ReleaseHdc( hdc );
						}
					}
				}
				else
				{
					var imageFormat = image.RawFormat;
					// BMP and formats without a GDI+ encoder are stored as PNG.
					if( imageFormat.Guid == ImageFormat.Bmp.Guid || !HasCodec( imageFormat ) )
						imageFormat = ImageFormat.Png;

					image.Save( serializedImage, imageFormat );
				}

				return serializedImage.ToBuffer();
			}
		}

		#region Overrides

		/// <summary>
		/// Equality here rests on SerializedImage alone, unlike the interning comparer, which also
		/// requires equal names.
		/// </summary>
		public override bool Equals( object obj )
		{
			if( obj is MemoryEfficientImage that )
				return SerializedImage == that.SerializedImage;

			return false;
		}

		public override int GetHashCode()
		{
			return SerializedImage.GetHashCode();
		}
		
		#endregion

		/// <summary>
		/// From a list of image frames, return the best frame for PrintingMode
		/// </summary>
		private static BitmapFrame GetBiggestFrame( BitmapDecoder decoder )
		{
			// With a single frame there is nothing to compare.
			if( decoder.Frames.Count <= 1 )
				return decoder.Frames[ 0 ];

			var biggestFrame = decoder.Frames[ 0 ];
			var pixelSize = 0;

			foreach( var frame in decoder.Frames )
				try
				{
					var publishedSize = frame.PixelWidth * frame.PixelHeight;
					// Ties go to the later frame. Frames that throw while reporting their size are
					// skipped.
					if( publishedSize < pixelSize )
						continue;

					biggestFrame = frame;
					pixelSize = publishedSize;
				}
				catch
				{
					//ignore
				}

			return biggestFrame;
		}

		public BitmapCodecInfo GetCodecInfo()
		{
			var inputStream = SerializedImage.ToStream();
			var decoder = BitmapDecoder.Create( inputStream, BitmapCreateOptions.None, BitmapCacheOption.None );

			return decoder.CodecInfo;
		}

		/// <summary>
		/// Loads the image contained in the <see cref="SerializedImage"/> into a <see cref="System.Drawing.Image"/> object.
		/// </summary>
		/// <returns>A <see cref="System.Drawing.Image"/> object containing the image.</returns>
		[DebuggerStepThrough]
		public Image GetImage()
		{
			try
			{
				var inputStream = SerializedImage.ToStream();
				// The stream is not disposed, because GDI+ reads from it for the lifetime of the
				// returned image.
				return Image.FromStream( inputStream );
			}
			catch
			{
				// ignored
			}

			// If decoding fails, a blank 1x1 bitmap is returned instead of null.
			return new Bitmap( 1, 1 );
		}

		/// <summary>
		/// Converts the image to a <see cref="ImageSource"/> to be used in WPF.
		/// </summary>
		/// <returns>An <see cref="ImageSource"/> object to be used by WPF.</returns>
		[DebuggerNonUserCode]
		public ImageSource GetImageSource( Zenlelio.WELVIREL.Globals.UnitSize targetSize, ReportRenderOptions renderOptions )
		{
			// The cache is a weak reference, so the image may already have been collected and need
			// decoding again.
			var imageSource = (ImageSource)_ImageSource.Target;

			if( imageSource != null && CanUseCachedImage( renderOptions ) )
				return imageSource;

			// A null decode result becomes an empty drawing, so callers never receive null.
			imageSource = DecodeImage( targetSize, renderOptions ) ?? new DrawingImage( new DrawingGroup() );

			// Make it thread agnostic. We could change this to lazy evaluation if this should be a performance bottle neck in the future.
			imageSource.Freeze();

			// If we have a race condition here we don't care. Last one wins. Each one is valid.
			Interlocked.Exchange( ref _ImageSource, new WeakThreadReference( imageSource ) );
			_ImageSourceRenderOptions = renderOptions;

			return imageSource;
		}

		public static string[] GetKnownImageExtensions()
		{
			return new[] { ".pltb", ".plt", ".ppm", ".png", ".jpg", ".jpeg", ".bmp", ".gif", ".tif", ".tiff", ".ico" };
		}

		#region Non puplic methods

		private ImageSource DecodeImage( Zenlelio.WELVIREL.Globals.UnitSize targetSize, ReportRenderOptions renderOptions )
		{
			try
			{
				// HPGL and PPM are recognized by file extension only, before any content sniffing.
				// The binding mode is true only for display rendering.
				if( Name.EndsWith( ".pltb", StringComparison.OrdinalIgnoreCase ) )
				{
					var bindingMode = renderOptions == ReportRenderOptions.Display;
					return new DrawingImage( HpglReader.ReadBinaryHpgl( DecompressHpgl(SerializedImage.ToStream()), bindingMode ) );
				}

				if( Name.EndsWith( ".plt", StringComparison.OrdinalIgnoreCase ) )
				{
					var bindingMode = renderOptions == ReportRenderOptions.Display;
					return new DrawingImage( HpglReader.ReadAsciiHpgl( SerializedImage.ToStream(), bindingMode ) );
				}

				if( Name.EndsWith( ".ppm", StringComparison.OrdinalIgnoreCase ) )
				{
					return PpmReader.ReadPPM( SerializedImage.ToStream() );
				}

				// This check must stay ahead of the SelritraImageType test, because reading
				// SerializedImage would encode the deferred bitmap to PNG and clear
				// _DeferredImage.
				if( _DeferredImage != null )
				{
					return _DeferredImage();
				}

				if( SelritraImageType != SelritraImageType.Unknown )
					return SerializedImageToImageSource( SerializedImage );

				var decoder = BitmapDecoder.Create( SerializedImage.ToStream(), BitmapCreateOptions.None,
					BitmapCacheOption.Default );
				if( !(decoder.CodecInfo?.SupportsMultipleFrames ?? false) || decoder.Frames.Count == 1 )
					return SerializedImageToImageSource( SerializedImage );

				var biggestFrame = GetBiggestFrame( decoder );

				// For printing, the biggest frame is re-encoded as PNG rather than passed on as a
				// frame of the original codec.
				if( renderOptions == ReportRenderOptions.Printer )
					return RecodeImageAsPng( biggestFrame );

				return biggestFrame;
			}
			catch( NotSupportedException )
			{
				// WPF decoders throw NotSupportedException for formats such as metafiles, which
				// are then drawn through GDI+ into a PNG.
				return ConvertMetafile( targetSize );
			}
		}

		/// <summary>
		///  To work around the non-supported image types, re-save the image as PNG
		/// </summary>
		/// <param name="biggestFrame">first frame of a multi-frame image</param>
		private static ImageSource RecodeImageAsPng( BitmapFrame biggestFrame )
		{
			// The stream stays open, because the returned BitmapImage reads from it.
			var outputStream = new MemoryStream();
			var encoder = new PngBitmapEncoder();
			encoder.Frames.Add( biggestFrame );
			encoder.Save( outputStream );
			outputStream.Position = 0;

			return StreamToImageSource( outputStream );
		}

		/// <summary>
		/// HPGL output depends on the render options, so a cached HPGL image is reused only for the
		/// same options. Other images are reused for any options.
		/// </summary>
		private bool CanUseCachedImage( ReportRenderOptions renderOptions )
		{
			return
				// HPGL should create new image for display and printing
				_ImageSourceRenderOptions == renderOptions
				// if we don't have a HPGL type, we are able to use the cached image for display and printing
				|| (!Name.EndsWith( ".pltb", StringComparison.OrdinalIgnoreCase )
					&& !Name.EndsWith( ".plt", StringComparison.OrdinalIgnoreCase ));
		}

		private static Stream DecompressHpgl( Stream stream )
		{
			// Data starting with the zip signature "PK" is unpacked from the archive; any other
			// data goes through DecompressBytes.
			if( stream.ReadByte() == 0x50 && stream.ReadByte() == 0x4b )
			{
				// Reading the signature advanced the stream, and ZipArchive needs to start at the
				// beginning.
				stream.Position = 0;

				using( var archive = new ZipArchive( stream ) )
				{
					// Only the first archive entry is read.
					var entry = archive.Entries.First();
					if( entry == null )
					{
						throw new InvalidOperationException( "Unable to open hpgl data: Could not find a zip entry." );
					}

					return ZipHelper.ToBuffer( entry ).ToStream();
				}
			}

			stream.Position = 0;
			return stream.DecompressBytes().ToStream();
		}

		/// <summary>
		///Convert Metafile to PNGs
		/// </summary>
		private ImageSource ConvertMetafile( Zenlelio.WELVIREL.Globals.UnitSize targetSize )
		{
			using( var image = GetImage() )
			{
				double dpiX = 96;
				double dpiY = 96;

				if( image is Metafile metafile )
				{
					dpiX = metafile.GetMetafileHeader().DpiX;
					dpiY = metafile.GetMetafileHeader().DpiY;
				}

				// The DPI is capped at 96 and the size doubled. For example, a 3 inch wide target
				// at 96 or 300 dpi gives 2 * 96 * 3 = 576 pixels. Non-metafiles use 96 dpi.
				var imageWidth = (int)(2 * (Math.Min( 96, dpiX ) * targetSize.AsInch.Width));
				var imageHeight = (int)(2 * (Math.Min( 96, dpiY ) * targetSize.AsInch.Height));

				using( var bitmap = new Bitmap( imageWidth, imageHeight ) )
				{
					using( var imageGraphic = Graphics.FromImage( bitmap ) )
					{
						imageGraphic.DrawImage( image, 0, 0, bitmap.Width, bitmap.Height );
					}

					var stream = new MemoryStream();
					bitmap.Save( stream, ImageFormat.Png );
					stream.Position = 0;
					return StreamToImageSource( stream );
				}
			}
		}

		private static ImageSource SerializedImageToImageSource( ChunkedMemoryBuffer serializedImage )
		{
			try
			{
				return StreamToImageSource( serializedImage.ToStream() );
			}
			catch
			{
				// If the default decode throws, it is retried with the embedded color profile
				// ignored.
				return StreamToImageSource( serializedImage.ToStream(), BitmapCreateOptions.IgnoreColorProfile );
			}
		}

		private static ImageSource StreamToImageSource( Stream stream, BitmapCreateOptions bitmapCreateOptions = BitmapCreateOptions.None )
		{
			var bitmapImage = new BitmapImage();

			bitmapImage.BeginInit();
			bitmapImage.CreateOptions = bitmapCreateOptions;
			bitmapImage.CacheOption = BitmapCacheOption.Default;
			// The stream is left open, because BitmapImage reads from it.
			bitmapImage.StreamSource = stream;
			bitmapImage.EndInit();

			return bitmapImage;
		}

		[DebuggerStepThrough]
		private void LoadMatrix()
		{
			// The flag is also set after a failed parse, so the image is decoded for metadata at
			// most once.
			if( _SelritraLoaded )
				return;

			_Selritra = null;

			// Try to parse the image as JPEG to find the embedded Mesh Image Base Array
			if( SelritraImageType != SelritraImageType.Unknown )
				try
				{
					var stream = SerializedImage.ToStream();
					var decoder = BitmapDecoder.Create( stream, BitmapCreateOptions.None, BitmapCacheOption.None );
					foreach( var metadata in decoder.Frames.Select( frame => frame.Metadata as BitmapMetadata ).FilterNull() )
					{
						string selritraText = null;

						// Try to catch our SELRITRA text node first (the easy way)
						if( metadata.ContainsQuery( "/com/TextEntry" ) )
						{
							selritraText = metadata.GetQuery( "/com/TextEntry" ) as string;
						}
						// Try to catch the SELRITRA in a Exif description
						else if( metadata.ContainsQuery( "/text/Description" ) )
						{
							selritraText = metadata.GetQuery( "/text/Description" ) as string;
						}
						// and now try to parse it from the jpeg comment (sucks!)
						else
						{
							var blobValue = (metadata.GetQuery( "/unknown/{}" ) as BitmapMetadataBlob)?.GetBlobValue();
							// Blobs of 80 bytes or fewer are ignored. For longer blobs the first
							// four bytes are skipped before decoding the rest as UTF-8.
							if( blobValue != null && blobValue.Length > 80 )
								selritraText = Encoding.UTF8.GetString( blobValue, 4, blobValue.Length - 4 );
						}

						// Text of three characters or fewer is ignored.
						if( !string.IsNullOrEmpty( selritraText ) && selritraText.Length > 3 )
						{
							// Remove a Microsoft-UTF8 BOM (ufff)
							if( selritraText[ 0 ] == 0xef && selritraText[ 1 ] == 0xbb && selritraText[ 2 ] == 0xbf )
								selritraText = selritraText.Substring( 3 );

							_ProjMatrix = ExtractSelritraMatrix( selritraText );
							// The first frame with usable text wins. A failed parse is swallowed
							// by the catch below, and _ProjMatrix is left as it was.
							break;
						}
					}
				}
				catch
				{
				}

			_SelritraLoaded = true;
		}

		private Matrix3D ExtractSelritraMatrix( string selritraText )
		{
			var serializer = XmlSerializerRepository.GetXmlSerializer( typeof(SELRITRA) );
			_Selritra = (SELRITRA)serializer.Deserialize( new StringReader( selritraText ) );

			// The stored matrix is transposed into WPF's row-vector layout: Aij goes to Mji, and
			// A14, A24, A34 become OffsetX/Y/Z, so a translation stored in the fourth column ends
			// up in the offset row.
			var matrix = new Matrix3D
			{
				M11 = _Selritra.View.Matrix.A11,
				M21 = _Selritra.View.Matrix.A12,
				M31 = _Selritra.View.Matrix.A13,
				M12 = _Selritra.View.Matrix.A21,
				M22 = _Selritra.View.Matrix.A22,
				M32 = _Selritra.View.Matrix.A23,
				M13 = _Selritra.View.Matrix.A31,
				M23 = _Selritra.View.Matrix.A32,
				M33 = _Selritra.View.Matrix.A33,
				M14 = _Selritra.View.Matrix.A41,
				M24 = _Selritra.View.Matrix.A42,
				M34 = _Selritra.View.Matrix.A43,
				M44 = _Selritra.View.Matrix.A44,
				OffsetX = _Selritra.View.Matrix.A14,
				OffsetY = _Selritra.View.Matrix.A24,
				OffsetZ = _Selritra.View.Matrix.A34,
			};
			return matrix;
		}
		
		#endregion

		#region Helper

		private sealed class MemoryEfficientImageComparer : IEqualityComparer<MemoryEfficientImage>
		{
			public static readonly IEqualityComparer<MemoryEfficientImage> Default = new MemoryEfficientImageComparer();

			private static void VerifyHash( MemoryEfficientImage x )
			{
				// A hash supplied at creation is reused. Otherwise it is computed once from the
				// serialized bytes and kept on the instance.
				if( x.MD5 == null )
					x.MD5 = HashBuilder.ComputeHash( x.SerializedImage.ToStream() );
			}

			public bool Equals( MemoryEfficientImage x, MemoryEfficientImage y )
			{
				// Length and name are compared before hashing, so unequal images usually avoid the
				// hash computation.
				if( x.SerializedImage.Length != y.SerializedImage.Length )
					return false;

				if( String.CompareOrdinal( x.Name, y.Name ) != 0 )
					return false;

				VerifyHash( x );
				VerifyHash( y );

				return x.MD5 == y.MD5;
			}

			public int GetHashCode( MemoryEfficientImage image )
			{
				VerifyHash( image );
				return image.MD5.GetValueOrDefault().GetHashCode();
			}
		}

		#endregion
	}
}
