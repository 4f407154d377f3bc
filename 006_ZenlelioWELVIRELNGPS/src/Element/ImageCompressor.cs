/*
 * Prepares image data for storage, re-encoding files whose extension is registered for TIFF or BMP
 * as PNG and passing all others through unchanged. The static constructor fills an extension
 * table, and a file name's extension decides whether an image is decoded and saved again. The path
 * overload reads the file from disk. The image overload returns the given instance untouched when
 * no conversion applies. Converted results are created as interned images whose name has a .png
 * extension.
 */
namespace Zenlelio.WELVIREL.NGPS.Element
{
    using System.Collections.Generic;
    using System.IO;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Linq;

    using Zenlelio.WELVIREL.PiWeb.Common.IO;

    public static class ImageCompressor
    {
        private const string ExtensionDestination = ".png";

        /// <summary>
        /// Only the extension lists are consulted when deciding; the format keys just group them.
        /// </summary>
        private static readonly Dictionary<ImageFormat, List<string>> CompressExtensions = new Dictionary<ImageFormat, List<string>>();
        private static readonly ImageFormat FormatDestination = ImageFormat.Png;

        static ImageCompressor()
        {
            AddFormat(ImageFormat.Tiff, new List<string> { ".tif", ".tiff" });
            AddFormat(ImageFormat.Bmp, new List<string> { ".bmp" });
        }

        private static void AddFormat(ImageFormat format, List<string> extensions)
        {
            // A format already registered keeps its first extension list, and a later one is
            // ignored.
            if (!CompressExtensions.ContainsKey(format))
            {
                CompressExtensions.Add(format, extensions);
            }
        }

        private static bool CanCompressImage(string fileName)
        {
            // Matching is an exact, case-sensitive comparison of the extension with its dot, so
            // "scan.tif" matches but "scan.TIF" does not.
            return CompressExtensions.Any(value => value.Value.Contains(Path.GetExtension(fileName)));
        }

        private static string ReplaceExtension(string file)
        {
            // For example, "scan.tiff" becomes "scan.png".
            return Path.ChangeExtension(file, ExtensionDestination);
        }

        public static MemoryEfficientImage GetCompressedImage(string path)
        {
            ChunkedMemoryBuffer data;
            string name;

            if (!CanCompressImage(path))
            {
                name = Path.GetFileName(path);
                data = ChunkedMemoryBuffer.ReadAllBytes(path);
            }
            else
            {
                // FileShare.Read lets other readers keep the file open while it is decoded.
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (var newStream = new MemoryStream())
                    {
                        // The whole image is decoded and re-encoded as PNG into memory before any
                        // buffer is built.
                        Image.FromStream(stream).Save(newStream, FormatDestination);

                        data = new ChunkedMemoryBuffer(newStream.ToArray());
                        // Only the file name is kept; the directory part of the path is dropped.
                        name = ReplaceExtension(Path.GetFileName(path));
                    }
                }
            }

            return MemoryEfficientImage.CreateInterned(new HashedMemoryBuffer(data), name);
        }

        public static MemoryEfficientImage GetCompressedImage(MemoryEfficientImage image)
        {
            var name = image.Name;

            if (!CanCompressImage(name))
            {
                // Returns the same instance, without copying or re-interning it.
                return image;
            }

            using (var newStream = new MemoryStream())
            {
                Image.FromStream(image.SerializedImage.ToStream()).Save(newStream, FormatDestination);

                return MemoryEfficientImage.CreateInterned(new HashedMemoryBuffer(newStream.ToArray()), ReplaceExtension(name));
            }
        }
    }
}
