using System;
using Zenlelio.WELVIREL.NGPS.Element.Gallery;

namespace Zenlelio.WELVIREL.NGPS.Attributes
{
    /// <summary>
    /// Attribute for a element to resolve a gallery provider
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class GalleryAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GalleryAttribute"/> class.
        /// </summary>
        /// <param name="galleryProviderType"> The type of the gallery provider class</param>
        /// <exception cref="System.ArgumentException">The type of galleryProviderType must inherit from GalleryProvider.</exception>
        public GalleryAttribute(Type galleryProviderType)
        {
            // Inherited = false, so a derived element does not pick up its base class's gallery
            // provider.
            GalleryProviderType = galleryProviderType;

            //Sanity check for argument
            if(!typeof (GalleryProvider).IsAssignableFrom(GalleryProviderType))
            {
                // Also thrown for a null type, because IsAssignableFrom is false for null. The
                // error shows up when the attribute is instantiated through reflection.
                throw new ArgumentException("Type must inherit from GalleryProvider!", nameof(galleryProviderType));
            }
        }

        /// <summary>
        /// Gets the gallery provider type.
        /// </summary>
        /// <value>
        /// The type of the gallery provider class.
        /// </value>
        public Type GalleryProviderType { get; }
    }
}
