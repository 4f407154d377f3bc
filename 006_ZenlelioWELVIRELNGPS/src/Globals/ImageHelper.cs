using System.Runtime.InteropServices;
using Zenlelio.WELVIREL.PiWeb.Common.IO;

namespace Zenlelio.WELVIREL.NGPS.Globals;

using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.UI.Util;
using Image = System.Drawing.Image;

/// <summary>
/// Helping methods for image processing.
/// </summary>
public static class ImageHelper
{
    /// <summary>
    /// Converts an image from drawing to media image.
    /// </summary>
    /// <param name="img">The image.</param>
    /// <param name="freezeImage">if set to <c>true</c> [freeze image].</param>
    /// <returns>The converted image.</returns>
    public static BitmapSource ConvertImage(Bitmap img, bool freezeImage = true)
    {
        // GetHbitmap allocates a GDI bitmap that the caller must free. The finally block releases
        // it even if the conversion throws.
        var backbuffer = img.GetHbitmap();
        try
        {
            var result = Imaging.CreateBitmapSourceFromHBitmap(backbuffer, IntPtr.Zero, new Int32Rect(0, 0, img.Width, img.Height), BitmapSizeOptions.FromEmptyOptions());
            // A frozen source can be used across threads and is immutable.
            if(freezeImage)
                result.Freeze();
            return result;
        }
        finally
        {
            DeleteObject(backbuffer);
        }
    }

    [DllImport("gdi32", CharSet = CharSet.Auto)]
    private static extern bool DeleteObject(IntPtr hObject);

    /// <summary>
    /// Converts an image from MediaImage to Drawing image.
    /// </summary>
    /// <param name="img">The image.</param>
    /// <param name="width">The width.</param>
    /// <param name="height">The height.</param>
    /// <param name="alpha">The alpha.</param>
    /// <returns>The converted image.</returns>
    public static Image ConvertImage(BitmapSource img, int width, int height, double alpha)
    {
        if (img == null)
            return null;

        var transformed = false;

        // The scale factors use DIP width and height. If the image DPI is not 96, the result size
        // can differ from the pixel size that was asked for.
        if(width != img.PixelWidth || height != img.PixelHeight)
        {
            img = new TransformedBitmap(img, new ScaleTransform(width / img.Width, height / img.Height));
            transformed = true;
        }

        Stream imgStream;

        // An opacity other than 1 is applied by drawing into a DrawingGroup and rendering that to
        // a new bitmap.
        if (!alpha.IsEqualTo(1d))
        {
            var imageGroup = new DrawingGroup();
            using (var imageContext = imageGroup.Open())
            {
                imageContext.PushOpacity(alpha);
                imageContext.DrawImage(img, new Rect(0, 0, img.Width, img.Height));
                imageContext.Pop();
            }
            img = imageGroup.ToBitmap(img.PixelWidth, img.PixelHeight, img.DpiX, img.DpiY);
            transformed = true;
        }

        var imgOrignal = img as BitmapImage;
        // The original encoded bytes are reused only when the image was not scaled or faded and
        // its stream is still readable. Otherwise the image is re-encoded as PNG.
        if (!transformed && imgOrignal != null && imgOrignal.StreamSource != null && imgOrignal.StreamSource.CanRead)
        {
            var chunks = imgOrignal.StreamSource as ChunkedMemoryStream;
            if (chunks != null)
                imgStream = new ChunkedMemoryStream(chunks.ToBuffer()); //Creates a clone, otherwise the stream can only be used once!
            else
                imgStream = new MemoryStream(StreamHelper.StreamToArray(imgOrignal.StreamSource));
        }
        else
        {
            var data = EncodeBitmap(img);
            imgStream = new MemoryStream(data);
        }

        // The stream is never disposed, because GDI+ needs it to stay open for the life of the
        // Image.
        return Image.FromStream(imgStream);
    }

    /// <summary>
    /// Encodes a media image.
    /// </summary>
    /// <param name="img">The image.</param>
    /// <returns>The image data.</returns>
    public static byte[] EncodeBitmap(BitmapSource img)
    {
        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(img));

        var stream = new MemoryStream();
        encoder.Save(stream);
        return stream.ToArray();
    }

    /// <summary>
    /// Encodes a drawing image.
    /// </summary>
    /// <param name="img">The image.</param>
    /// <returns>The image data.</returns>
    public static byte[] EncodeBitmap(Image img)
    {
        var stream = new MemoryStream();
        img.Save(stream, ImageFormat.Png);
        return stream.ToArray();
    }
        
    /// <summary>
    /// Gets the <see cref="ImageFileFormat"/> of a byte array.
    /// </summary>
    /// <param name="data">The data.</param>
    /// <returns>The <see cref="ImageFileFormat"/> of the provided byte array.</returns>
    public static ImageFileFormat GetFileFormat(byte[] data)
    {
        if (data != null)
        {
            // Png          : 89 50 4E 47 0D 0A 1A 0A
            // Jpeg (JFIF)  : FF D8
            if (data.Length > 3 && data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47)
            {
                return ImageFileFormat.Png;
            }
            // The Length check requires more than two bytes, so a two-byte array returns Unknown.
            if (data.Length > 2 && data[0] == 0xFF && data[1] == 0xD8)
            {
                return ImageFileFormat.Jpeg;
            }
        }
        return ImageFileFormat.Unknown;
    }

    /// <summary>
    /// Gets an icon from an image.
    /// </summary>
    /// <param name="img">The image.</param>
    /// <returns>The icon as WPF control.</returns>
    public static System.Windows.Controls.Image GetIcon(Bitmap img)
    {
        return GetIcon(ConvertImage(img));
    }

    /// <summary>
    /// Gets an icon from an image.
    /// </summary>
    /// <param name="img">The image.</param>
    /// <returns>The icon as WPF control.</returns>
    public static System.Windows.Controls.Image GetIcon(ImageSource img)
    {
        // The icon is fixed at 16x16 and scaled uniformly, so the aspect ratio is kept.
        return new()
        {
            Source = img,
            Width = 16,
            Height = 16,
            Stretch = Stretch.Uniform
        };
    }
}
