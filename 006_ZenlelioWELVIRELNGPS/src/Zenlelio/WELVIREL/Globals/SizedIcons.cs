/*
 * Supplies one icon as GDI+ bitmaps at 16, 24 and 32 pixels and as frozen WPF image sources at the
 * same sizes. The source icon is either passed in directly or decoded from a stream the first time
 * any size is requested, and each sized bitmap is produced once from it through Lazy fields. WPF
 * images are built from those bitmaps and, when a cache key is set, stored in a cache shared by
 * all instances so equal keys reuse the same images.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Interop;

namespace Zenlelio.WELVIREL.Globals
{
    /// <summary>
    /// Represents an image in 16x16, 24x24 and 32x32 pixel sizes.
    /// </summary>
    public sealed class SizedIcons : ISizedIcons
    {
        #region Fields

        #region Images

        /// <summary>
        /// All four Lazy fields use ExecutionAndPublication, so each factory runs at most once even
        /// under concurrent first access, which matters for MakeIcon because it consumes the
        /// stream. A factory that throws rethrows the same exception on later reads.
        /// </summary>
        private readonly Lazy<Icon> _Icon;
        private readonly Lazy<Bitmap> _Icon16;
        private readonly Lazy<Bitmap> _Icon24;
        private readonly Lazy<Bitmap> _Icon32;

        /// <summary>
        /// Stays null when built from an Icon; a null or empty key turns off WPF image caching for
        /// the instance.
        /// </summary>
        private readonly string _CacheKey;
        /// <summary>
        /// Static, so it spans all instances for the life of the process; keys are the cache key
        /// followed by the pixel size.
        /// </summary>
        private static readonly ConcurrentDictionary<string, System.Windows.Media.ImageSource> CachedWpfImages = new ConcurrentDictionary<string, System.Windows.Media.ImageSource>();

        /// <summary>
        /// Held only until MakeIcon reads it, then set to null.
        /// </summary>
        private Stream _ResourceStream;

        #endregion

        #endregion

        #region Construction

        [SuppressMessage("Microsoft.Portability", "CA1903:UseOnlyApiFromTargetedFramework", MessageId = "System.Threading.LazyThreadSafetyMode", Justification = "This is used for .NET 4.0, which is fine.")]
        public SizedIcons(
            Icon icon)
        {
            if (icon == null)
                throw new ArgumentNullException("icon");

            // The given icon is returned as is; with no cache key set, every WPF image read builds
            // a new image.
            _Icon = new Lazy<Icon>(() => icon, LazyThreadSafetyMode.ExecutionAndPublication);
            _Icon16 = new Lazy<Bitmap>(() => SizeIcon(16), LazyThreadSafetyMode.ExecutionAndPublication);
            _Icon24 = new Lazy<Bitmap>(() => SizeIcon(24), LazyThreadSafetyMode.ExecutionAndPublication);
            _Icon32 = new Lazy<Bitmap>(() => SizeIcon(32), LazyThreadSafetyMode.ExecutionAndPublication);
        }

        [SuppressMessage("Microsoft.Portability", "CA1903:UseOnlyApiFromTargetedFramework", MessageId = "System.Threading.LazyThreadSafetyMode", Justification = "This is used for .NET 4.0, which is fine.")]
        public SizedIcons(
            string cacheKey,
            Stream resourceStream)
        {
            _CacheKey = cacheKey;
            // The cache key is not checked; the stream is read lazily, so it must stay readable
            // until the first icon access.
            _ResourceStream = resourceStream ?? throw new ArgumentNullException("resourceStream");

            _Icon = new Lazy<Icon>(MakeIcon, LazyThreadSafetyMode.ExecutionAndPublication);
            _Icon16 = new Lazy<Bitmap>(() => SizeIcon(16), LazyThreadSafetyMode.ExecutionAndPublication);
            _Icon24 = new Lazy<Bitmap>(() => SizeIcon(24), LazyThreadSafetyMode.ExecutionAndPublication);
            _Icon32 = new Lazy<Bitmap>(() => SizeIcon(32), LazyThreadSafetyMode.ExecutionAndPublication);
        }

        private Icon MakeIcon()
        {
            // Lazy allows only one call; the assertion catches a second read of the released
            // stream in debug builds.
            Debug.Assert(_ResourceStream != null, "Resource can't be used twice.");

            var icon = new Icon(_ResourceStream);
            _ResourceStream = null;

            return icon;
        }


        #endregion

        #region Implementation

        private Bitmap SizeIcon(int size)
        {
            Icon icon = _Icon.Value;

            // Icons already at the requested size are converted directly; otherwise the Icon(Icon,
            // width, height) constructor picks the closest size stored in the icon data.
            if (icon.Width != size || icon.Height != size)
            {
                icon = new Icon(icon, size, size);
            }

            return icon.ToBitmap();
        }

        #endregion

        #region ISizedIcons Members

        /// <summary>
        /// Gets image in 16x16 pixels size (as <see cref="Bitmap"/>).
        /// </summary>
        public Bitmap Icon16
        {
            get
            {
                return _Icon16.Value;
            }
        }

        /// <summary>
        /// Gets image in 24x24 pixels size.
        /// </summary>
        public Bitmap Icon24
        {
            get
            {
                return _Icon24.Value;
            }
        }

        /// <summary>
        /// Gets image in 32x32 pixels size.
        /// </summary>
        public Bitmap Icon32
        {
            get
            {
                return _Icon32.Value;
            }
        }

        /// <summary>
        /// Gets image in 16x16 pixels size (as <see cref="BitmapSource"/>).
        /// </summary>
        public System.Windows.Media.ImageSource IconWpf16
        {
            get
            {
                // With a key, the first read builds and freezes the image and later reads from any
                // instance sharing the key get that same object; two threads here at once may each
                // build one, the later write replaces the earlier, and both return frozen images.
                if (!string.IsNullOrEmpty(_CacheKey))
                {
                    string name = _CacheKey + "16";
                    System.Windows.Media.ImageSource cachedImg;
                    if (!CachedWpfImages.TryGetValue(name, out cachedImg))
                    {
                        cachedImg = Icon16.ToImageSource();
                        // Freezing makes the image read-only and usable from any thread, which
                        // sharing it through the static cache needs.
                        cachedImg.Freeze();
                        CachedWpfImages[name] = cachedImg;
                    }
                    return cachedImg;
                }
                else
                {
                    // Without a key every read creates and freezes a new image.
                    var img = Icon16.ToImageSource();
                    img.Freeze();
                    return img;
                }
            }
        }

        /// <summary>
        /// Gets image in 32x32 pixels size (as <see cref="BitmapSource"/>).
        /// </summary>
        public System.Windows.Media.ImageSource IconWpf32
        {
            get
            {
                if (!string.IsNullOrEmpty(_CacheKey))
                {
                    string name = _CacheKey + "32";
                    System.Windows.Media.ImageSource cachedImg;
                    if (!CachedWpfImages.TryGetValue(name, out cachedImg))
                    {
                        cachedImg = Icon32.ToImageSource();
                        cachedImg.Freeze();
                        CachedWpfImages[name] = cachedImg;
                    }
                    return cachedImg;
                }
                else
                {
                    var img = Icon32.ToImageSource();
                    img.Freeze();
                    return img;
                }
            }
        }

        /// <summary>
        /// Gets image in 24x24 pixels size (as <see cref="BitmapSource"/>).
        /// </summary>
        public System.Windows.Media.ImageSource IconWpf24
        {
            get
            {
                if (!string.IsNullOrEmpty(_CacheKey))
                {
                    string name = _CacheKey + "24";
                    System.Windows.Media.ImageSource cachedImg;
                    if (!CachedWpfImages.TryGetValue(name, out cachedImg))
                    {
                        cachedImg = Icon24.ToImageSource();
                        cachedImg.Freeze();
                        CachedWpfImages[name] = cachedImg;
                    }
                    return cachedImg;
                }
                else
                {
                    var img = Icon24.ToImageSource();
                    img.Freeze();
                    return img;
                }
            }
        }

        #endregion
    }
}
