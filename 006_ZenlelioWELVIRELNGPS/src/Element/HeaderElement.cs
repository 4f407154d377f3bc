/*
 * A page's header part with an editable height. When the height changes, the page's content area
 * is resized by the opposite amount, so header and content heights still add up to the same total.
 * The height setter does nothing until the element belongs to a page that has a report. Instances
 * tied to a page come from the internal Create factory. Their property grid shows Height first and
 * LayoutDefinition second.
 */
using System;
using System.Drawing.Design;
using System.Windows.Media;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Layout;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;

namespace Zenlelio.WELVIREL.NGPS.Element
{
  [Icon( typeof( HeaderElement ) )]
  [I18NTooltip( "Tooltip", typeof( HeaderElement ) )]
  [I18NDescription( "Description", typeof( HeaderElement ) )]
  public class HeaderElement : PagePart
  {
    #region [Constructor]
    /// <summary>
    /// Builds a header with no page and zero size.
    /// </summary>
    public HeaderElement ( ILayoutProvider layoutProvider )
      : this( layoutProvider, null, UnitSize.Zero )
    {
    }

    private HeaderElement ( ILayoutProvider layoutProvider, Page page, UnitSize size )
      : base( layoutProvider, page, size )
    {
    }

    #endregion

    #region [Properties]

    [I18NName( "Prop.Height", typeof( HeaderElement ) )]
    [I18NDescription( "Height", typeof( HeaderElement ) )]
    [I18NCategory( "Appearance", typeof( WellKnownCategories ) )]
    [EditorProperty]
    public UnitValue Height
    {
      get
      {
        return Transform.Size.Height;
      }
      set
      {
        if( Page?.Report == null )
          return;
        // Limits the height to between 0 and the paper height minus the footer height and the
        // minimum element size. For example, with 297 mm paper and a 20 mm footer, the most it
        // allows is 277 mm less that minimum.
        value = new UnitValue( Math.Max(0d, Math.Min( value.AsMm, (Page.PaperSize.Height - Page.Footer.Height - Element.MinElementSize).AsMm) ), PageUnit.Mm );
        if( value != Height )
        {
          // The delta is the old height minus the new one, so growing the header by 10 mm shrinks
          // the content by 10 mm.
          var delta = new UnitSize( UnitValue.Zero, Height - value );
          Transform.Size = new UnitSize( Transform.Size.Width, value );
          // Adds the two sizes as vectors in millimetres.
          Page.Content.Transform.Size = new UnitSize( (System.Windows.Vector)Page.Content.Transform.Size.AsMm + (System.Windows.Vector)delta.AsMm );
        }
      }
    }
    #endregion

    /// <summary>
    /// Hides the base Create so that callers get a HeaderElement.
    /// </summary>
    internal static new HeaderElement Create ( ILayoutProvider layoutProvider, Page page, UnitSize size )
    {
      return new HeaderElement( layoutProvider, page, size );
    }

    protected override ModificationHelper InitializeModificationHelper()
    {
      return new HeaderFooterModificationHelper( this );
    }

    public override void AdjustProperties ( DescriptorCollection<PropertyDescriptor> propertyDescriptors )
    {
      base.AdjustProperties( propertyDescriptors );

      // These descriptor names must match the property names.
      propertyDescriptors[ "Height" ].EditorProperties.Position = 1;
      propertyDescriptors[ "LayoutDefinition" ].EditorProperties.Position = 2;
    }
  }
}
