// Stand-in for the outside texture types of Zenlelio.DortaRa.SimpleX: a texture keeps the image bytes it was
// created from; the sampling settings are data only.
using System.IO;

namespace Zenlelio.DortaRa.SimpleX
{
	public sealed class Texture
	{
		private Texture( byte[] data )
		{
			Data = data;
		}

		public byte[] Data { get; }

		public static Texture FromStream( RenderDevice device, Stream stream )
		{
			using( var copy = new MemoryStream() )
			{
				stream.CopyTo( copy );
				return new Texture( copy.ToArray() );
			}
		}
	}

	public sealed class TextureReference
	{
		public TextureReference( Texture texture )
		{
			Texture = texture;
		}

		public Texture Texture { get; }
	}

	public enum TextureAddressMode
	{
		Wrap,
		Mirror,
		Clamp,
		ClampToBorder
	}

	public enum TextureFilterMode
	{
		Point,
		Linear,
		Anisotropic
	}

	public enum TexturingHint
	{
		Default,
		AlwaysDisplay
	}

	public sealed class TextureSamplingParameters
	{
		public TextureSamplingParameters( TextureAddressMode addressU, TextureAddressMode addressV, TextureFilterMode minFilter, TextureFilterMode magFilter, TextureFilterMode mipFilter )
		{
			AddressU = addressU;
			AddressV = addressV;
			MinFilter = minFilter;
			MagFilter = magFilter;
			MipFilter = mipFilter;
		}

		public TextureAddressMode AddressU { get; }
		public TextureAddressMode AddressV { get; }
		public TextureFilterMode MinFilter { get; }
		public TextureFilterMode MagFilter { get; }
		public TextureFilterMode MipFilter { get; }
	}
}
