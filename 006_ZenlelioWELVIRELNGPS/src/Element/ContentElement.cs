/*
 * A page part whose height is read from its transform size. It can be built without a page at zero
 * size, or by the internal factory with a given page and size. It supplies its own modification
 * helper and hides the Printable and Visible properties in the property grid.
 */
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Layout;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;

namespace Zenlelio.WELVIREL.NGPS.Element;

[Icon(typeof(ContentElement))]
[I18NTooltip("Tooltip", typeof(ContentElement))]
[I18NDescription("Description", typeof(ContentElement))]
public class ContentElement : PagePart
{
    public ContentElement(ILayoutProvider layoutProvider): this(layoutProvider, null, UnitSize.Zero)
    {
    }
    private ContentElement(ILayoutProvider layoutProvider, Page page, UnitSize size) : base(layoutProvider, page, size)
    {
    }

    public UnitValue Height => Transform.Size.Height;

    /// <summary>
    /// Since the full constructor is private, this is how other code in the assembly attaches a
    /// page and size.
    /// </summary>
    internal static ContentElement Create(ILayoutProvider layoutProvider, Page page, UnitSize size)
    {
        return new ContentElement(layoutProvider, page, size);
    }

    protected override ModificationHelper InitializeModificationHelper()
    {
        return new ContentElementModificationHelper(this);
    }

    public override void AdjustProperties(DescriptorCollection<PropertyDescriptor> propertyDescriptors)
    {
        // The base adjustment runs first, so the two removals apply to the collection it leaves
        // behind.
        base.AdjustProperties(propertyDescriptors);
        propertyDescriptors.Remove("Printable");
        propertyDescriptors.Remove("Visible");
    }
}
