using System.Drawing;
using Zenlelio.WELVIREL.PiWeb.UI.Util;

namespace Zenlelio.WELVIREL.NGPS.Globals
{
    /// <summary>
    /// Extended the ams layer
    /// </summary>
    public static class AmsLayerExtensions
    {
        /// <summary>
        /// Creates the image out of the specified layer.
        /// </summary>
        /// <param name="layer">The layer.</param>
        /// <returns>A bitmap.</returns>
        public static Bitmap CreateImage(this AmsLayer layer)
        {
            // Always a 16x16 bitmap; the caller owns it and must dispose it.
            var bitmap = new Bitmap(16, 16);
            using (var g = Graphics.FromImage(bitmap))
            using (var brush = new SolidBrush(WpfTools.ConvertColor(layer.Color)))
                g.FillRectangle(brush, 3, 2, bitmap.Width - 6, bitmap.Height - 4);
            return bitmap;
        }
    }
}
