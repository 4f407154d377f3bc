/*
 * Describes one gallery entry: display texts, a preview image, and a creation delegate that
 * produces the elements for the entry. An optional callback can initialize those elements. The
 * provider, creation handler and image are get-only and set only by the full constructor; the
 * parameterless constructor leaves them null.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.Gallery
{
    using System;
    using System.Windows.Media;
    
    public class GalleryItem
    {
        private string _Name;

        private string _Category;

        private string _Description;

        /// <summary>
        /// Neither constructor sets this field; it is assigned only through the Identifier setter.
        /// </summary>
        private string _Identifier;

        public GalleryItem()
        { }

        public GalleryItem(GalleryProvider provider, string name, string description, string category, ImageSource image, GalleryItemElementCreationHandler elementCreationHandler)
        {
            GalleryProvider = provider;
            _Name = name;
            _Description = description;
            ElementCreationHandler = elementCreationHandler;
            _Category = category;
            Image = image;
        }

        public GalleryProvider GalleryProvider { get; }

        /// <summary>
        /// The text properties never return null: an unset or null backing field reads as an empty
        /// string.
        /// </summary>
        public string Name
        {
            get => _Name ?? "";
            set => _Name = value;
        }

        public string Category
        {
            get => _Category ?? "";
            set => _Category = value;
        }

        public string Description
        {
            get => _Description ?? "";
            set => _Description = value;
        }

        public string Identifier
        {
            get => _Identifier ?? "";
            set => _Identifier = value;
        }

        public GalleryItemElementCreationHandler ElementCreationHandler { get; }

        public Action<Element[]> ElementInitializationHandler { get; set; }

        public ImageSource Image { get; }

        public object Tag { get; set; }

        /// <summary>
        /// The handler receives the item itself, so one delegate can serve several items and tell
        /// them apart, for example by Tag.
        /// </summary>
        public delegate Element[] GalleryItemElementCreationHandler(IElementResolver elementResolver, GalleryItem galleryItem);
    }
}
