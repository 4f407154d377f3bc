using System;
using System.IO;
using System.Text;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Zenlelio.WELVIREL.NGPS.UI
{
	/// <summary>
	/// Reads images in the portable pixmap format (PPM), in its text (P3) and binary (P6) form.
	/// </summary>
	public static class PpmReader
	{
		/// <summary>Reads a PPM image; samples above 255 are scaled to 8 bits.</summary>
		public static BitmapSource ReadPPM(Stream stream)
		{
			if (stream == null)
				throw new ArgumentNullException(nameof(stream));

			var magic = ReadToken(stream);
			if (magic != "P3" && magic != "P6")
				throw new InvalidDataException("The data is no PPM image (P3 or P6).");

			var width = int.Parse(ReadToken(stream));
			var height = int.Parse(ReadToken(stream));
			var maxValue = int.Parse(ReadToken(stream));
			if (width <= 0 || height <= 0 || maxValue <= 0 || maxValue > 65535)
				throw new InvalidDataException("The PPM header is invalid.");

			var pixels = new byte[width * height * 3];
			for (var i = 0; i < pixels.Length; i++)
			{
				int sample;
				if (magic == "P3")
					sample = int.Parse(ReadToken(stream));
				else if (maxValue < 256)
					sample = ReadByte(stream);
				else
					sample = (ReadByte(stream) << 8) | ReadByte(stream);

				pixels[i] = (byte)Math.Min(255, sample * 255 / maxValue);
			}

			var bitmap = BitmapSource.Create(width, height, 96, 96, PixelFormats.Rgb24, null, pixels, width * 3);
			bitmap.Freeze();
			return bitmap;
		}

		/// <summary>The next token of the header or of a P3 body; '#' starts a comment up to the line end.</summary>
		private static string ReadToken(Stream stream)
		{
			var token = new StringBuilder();
			int c;
			while ((c = stream.ReadByte()) >= 0)
			{
				if (c == '#')
				{
					while ((c = stream.ReadByte()) >= 0 && c != '\n' && c != '\r')
					{
					}
				}

				if (char.IsWhiteSpace((char)c) || c < 0)
				{
					if (token.Length > 0)
						break;
					continue;
				}

				token.Append((char)c);
			}

			if (token.Length == 0)
				throw new EndOfStreamException("The PPM data ends too early.");
			return token.ToString();
		}

		private static int ReadByte(Stream stream)
		{
			var b = stream.ReadByte();
			if (b < 0)
				throw new EndOfStreamException("The PPM data ends too early.");
			return b;
		}
	}
}
