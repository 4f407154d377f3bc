using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Zenlelio.WELVIREL.Globals
{
    /// <summary>
    /// Helper class to convert Icons
    /// </summary>
    public static class IconUtilities
    {
        /// <summary>
        /// Deletes the object.
        /// </summary>
        /// <param name="hObject">The h object.</param>
        /// <returns></returns>
        [DllImport("gdi32.dll", SetLastError = true)]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Converts the Icon as a bitmap to a windows image
        /// </summary>
        /// <param name="bitmap">The source.</param>
        /// <returns>The resulting windows image</returns>
        public static ImageSource ToImageSource(this Bitmap bitmap)
        {
            // GetHbitmap allocates a GDI bitmap that the garbage collector does not free. It is
            // released with DeleteObject once the BitmapSource has been created from it.
            IntPtr handle = bitmap.GetHbitmap();
            BitmapSource bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(handle, new IntPtr(), Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            if (!DeleteObject(handle))
            {
                // Win32Exception without arguments reads the last Win32 error, which SetLastError
                // on the import keeps available.
                throw new Win32Exception();
            }
            return bitmapSource;
        }
    }
}
