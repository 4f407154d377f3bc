// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.UI.Util.PixelImage: an image whose pixels are set one by
// one, turned into a WPF bitmap afterwards.
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Zenlelio.WELVIREL.PiWeb.UI.Util
{
	public class PixelImage
	{
		private readonly int[] _Pixels;

		public PixelImage(int width, int height)
		{
			if (width < 0 || height < 0)
				throw new ArgumentOutOfRangeException(width < 0 ? nameof(width) : nameof(height));

			Width = width;
			Height = height;
			_Pixels = new int[width * height];
		}

		public int Width { get; }

		public int Height { get; }

		/// <summary>Sets the pixel; points outside the image are ignored.</summary>
		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= Width || y >= Height)
				return;

			_Pixels[y * Width + x] = (color.A << 24) | (color.R << 16) | (color.G << 8) | color.B;
		}

		/// <summary>A frozen bitmap of the pixels.</summary>
		public BitmapSource CreateImageSource()
		{
			var bitmap = BitmapSource.Create(Math.Max(1, Width), Math.Max(1, Height), 96, 96, PixelFormats.Bgra32, null, Width * Height == 0 ? new int[1] : _Pixels, Math.Max(1, Width) * 4);
			bitmap.Freeze();
			return bitmap;
		}

		/// <summary>Writes the pixels into the top left part of the bitmap, as far as they fit.</summary>
		public void WriteImage(WriteableBitmap bitmap)
		{
			var width = Math.Min(Width, bitmap.PixelWidth);
			var height = Math.Min(Height, bitmap.PixelHeight);
			if (width == 0 || height == 0)
				return;

			bitmap.WritePixels(new Int32Rect(0, 0, width, height), _Pixels, Width * 4, 0);
		}
	}
}
