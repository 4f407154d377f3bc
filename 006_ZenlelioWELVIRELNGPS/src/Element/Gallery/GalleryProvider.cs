/*
 * Serves as the base for sources of gallery items. Subclasses build their list in
 * CreateGalleryItems. GetGalleryItems keeps the first non-null result and returns it on later
 * calls; when IsDynamic is true, it rebuilds the list and replaces the cache on every call. The
 * constructor sets the defaults: a 32 by 32 preview image, shown, and not hidden.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.Gallery
{
    using System.Collections.Generic;
    using System.Windows;

    using Zenlelio.WELVIREL.NGPS.Globals;

    public abstract class GalleryProvider
    { 
        private IReadOnlyList<GalleryItem> _CachedGalleryItems;

        public abstract string GalleryName { get; }

        protected GalleryProvider()
        {
            PreferedImageSize = new Size(32, 32);
            ShowPreviewImage = true;
            IsHidden = false;
        }

        protected virtual bool IsDynamic => false;

        public virtual int MinGalleryColumns => 1;

        public virtual bool SupportsDefaultItem => false;

        public string DefaultGalleryItemIdentifier { get; set; }

        public Size PreferedImageSize { get; protected set;  }

        public bool ShowPreviewImage { get; protected set; }

        public bool SupportsMultiElements { get; protected set; }
        public bool IsHidden { get; protected set; }

        public IEnumerable<GalleryItem> GetGalleryItems(IController controller)
        {
            // Once cached, the list ignores the controller argument: later calls get the list
            // built for the first controller. A null result is not cached, so the next call builds
            // the list again.
            if (IsDynamic || _CachedGalleryItems == null)
                return _CachedGalleryItems = CreateGalleryItems(controller);
            return _CachedGalleryItems;
        }

        protected abstract IReadOnlyList<GalleryItem> CreateGalleryItems(IController controller);

        public virtual GalleryItem GetDefaultGalleryItem() => null;
    }
}
