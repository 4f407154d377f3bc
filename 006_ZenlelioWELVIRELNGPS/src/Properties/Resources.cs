using System.Drawing;
using System.IO;

namespace Zenlelio.WELVIREL.NGPS.Properties
{
	/// <summary>
	/// The engine's own icon and cursor resources. The original art is not part of the project, so
	/// each resource is a blank (fully transparent) placeholder of the right format.
	/// </summary>
	internal static class Resources
	{
		/// <summary>The icon used for element types that carry no icon of their own.</summary>
		internal static Icon DefaultIcon => new Icon(new MemoryStream(CreateBlankIconFile(1)));

		/// <summary>The cursor shown over a rotation handle, as the bytes of a .cur file.</summary>
		internal static byte[] RotateElement => CreateBlankIconFile(2);

		// Text resources, named by the callers through nameof() for ResourceHelper lookups; no
		// text of their own exists, so each gives its key (for the hyperlink editors).
		internal static string InvalidPageNumber => nameof(InvalidPageNumber);
		internal static string PageNumberTooLow => nameof(PageNumberTooLow);
		internal static string PageNumberTooHigh => nameof(PageNumberTooHigh);
		internal static string OpenFavorite => nameof(OpenFavorite);
		internal static string FavoriteFilter => nameof(FavoriteFilter);
		internal static string OpenReport => nameof(OpenReport);
		internal static string ReportFilter => nameof(ReportFilter);

		/// <summary>
		/// Builds a 16x16, 32 bit, fully transparent icon (type 1) or cursor (type 2, hotspot in the middle) file.
		/// </summary>
		private static byte[] CreateBlankIconFile(short type)
		{
			const int size = 16;
			const int imageLength = 40 + size * size * 4 + size * 4;
			using (var stream = new MemoryStream())
			using (var writer = new BinaryWriter(stream))
			{
				// file header and the one directory entry
				writer.Write((short)0);
				writer.Write(type);
				writer.Write((short)1);
				writer.Write((byte)size);
				writer.Write((byte)size);
				writer.Write((byte)0);
				writer.Write((byte)0);
				writer.Write((short)(type == 2 ? size / 2 : 1));
				writer.Write((short)(type == 2 ? size / 2 : 32));
				writer.Write(imageLength);
				writer.Write(6 + 16);

				// bitmap header (height counts the colour and the mask rows), then colour and mask rows
				writer.Write(40);
				writer.Write(size);
				writer.Write(size * 2);
				writer.Write((short)1);
				writer.Write((short)32);
				writer.Write(0);
				writer.Write(size * size * 4 + size * 4);
				writer.Write(0);
				writer.Write(0);
				writer.Write(0);
				writer.Write(0);
				writer.Write(new byte[size * size * 4]);
				for (var row = 0; row < size; row++)
					writer.Write(new byte[] { 0xFF, 0xFF, 0, 0 });

				writer.Flush();
				return stream.ToArray();
			}
		}
	}
}
