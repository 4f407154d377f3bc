using Zenlelio.WELVIREL.NGPS.Element;

namespace Zenlelio.WELVIREL.NGPS.Globals;

using System.Linq;
using System.Windows.Media;
using Zenlelio.WELVIREL.Globals;

/// <summary>
/// Holds the images of an image element content and creates image elements from them.
/// </summary>
public class ImageElementContentProvider
{
    #region Construction and Destruction

    /// <summary>
    /// Initializes a new instance of the <see cref="ImageElementContentProvider"/> class.
    /// </summary>
    /// <param name="name">The display name of the image element content.</param>
    /// <param name="minGalleryColumns">The minimum number of gallery columns.</param>
    /// <param name="images">The images to display in the gallery element.</param>
    public ImageElementContentProvider(string name, int minGalleryColumns, MemoryEfficientImage[] images)
    {
        // The array is stored as given, not copied.
        this.Name = name;
        this.MinGalleryColumns = minGalleryColumns;
        this.Images = images;
    }

    #endregion

    public int MinGalleryColumns { get; set; }

    public string Name { get; set; }

    public MemoryEfficientImage[] Images { get; set; }

    /// <summary>
    /// Creates a (valid) image element from the resolved image.
    /// </summary>
    /// <param name="elementResolver">The report to build for.</param>
    /// <param name="img">The image to display.</param>
    /// <returns>The created image element.</returns>
    public static Element.Element[] CreateElement(IElementResolver elementResolver, MemoryEfficientImage img)
    {
        // The source is requested only to read its size. The 10 x 10 cm value is just a size hint
        // for the image source.
        var source = img.GetImageSource(new UnitSize(10, 10, PageUnit.Mm), ReportRenderOptions.Display);
        var imgElem = elementResolver.Create<ImageElement>();
        imgElem.Image = img;
        // Dividing the source size (in 1/96 inch units) by 96 gives inches. For example, 480 x 288
        // becomes 5 x 3 inches.
        imgElem.Transform.Size = new UnitSize(source.Width / 96, source.Height / 96, PageUnit.Inch);

        return new Element.Element[] { imgElem };
    }
}
