// Stand-in for the outside inspection plan UI library: the icons of characteristics; this stand-in has no art, so each icon is a blank placeholder.
using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan.UI
{
	public enum IconSize
	{
		Small16x16 = 16,
		x64 = 64,
		Size96pt = 96
	}

	/// <summary>An icon, as an image and as PNG data.</summary>
	public class CharacteristicImageDescription
	{
		public CharacteristicImageDescription( ImageSource image, byte[] data )
		{
			Image = image;
			Data = data;
			using( var md5 = System.Security.Cryptography.MD5.Create() )
				MD5 = new Guid( md5.ComputeHash( data ) );
		}

		public ImageSource Image { get; }

		public byte[] Data { get; }

		/// <summary>The MD5 checksum of <see cref="Data"/>.</summary>
		public Guid MD5 { get; }
	}

	public static class InspectionPlanEntityIconHelper
	{
		/// <summary>The icon of the entity in the size; a blank placeholder of that size.</summary>
		public static CharacteristicImageDescription GetCharacteristicIcon( this IInspectionPlanEntity entity, IconSize size = IconSize.Small16x16 )
		{
			if( entity == null )
				return null;

			var pixels = (int)size;
			var image = BitmapSource.Create( pixels, pixels, 96, 96, PixelFormats.Bgra32, null, new byte[ pixels * pixels * 4 ], pixels * 4 );
			image.Freeze();
			var encoder = new PngBitmapEncoder();
			encoder.Frames.Add( BitmapFrame.Create( image ) );
			using( var stream = new MemoryStream() )
			{
				encoder.Save( stream );
				return new CharacteristicImageDescription( image, stream.ToArray() );
			}
		}
	}
}
