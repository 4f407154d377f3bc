using System;
using System.ComponentModel;
using System.Windows;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Layout;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using PropertyDescriptor = Zenlelio.WELVIREL.PiWeb.PropertyGrid.PropertyDescriptor;

namespace Zenlelio.WELVIREL.NGPS.Element
{
  [Icon( typeof( FooterElement ) )]
  [I18NTooltip( "Tooltip", typeof( FooterElement ) )]
  [I18NDescription( "Description", typeof( FooterElement ) )]
  public class FooterElement : PagePart
  {
    #region Constructors

    // do not remove, otherwise the simple controller factory does not work any more
    // ReSharper disable once UnusedMember.Global
    public FooterElement( ILayoutProvider layoutProvider )
      : this( layoutProvider, null, UnitSize.Zero )
    {
    }

    FooterElement( ILayoutProvider layoutProvider, Page page, UnitSize size )
      : base( layoutProvider, page, size )
    {
    }

    #endregion

    #region Properties

    /// <summary>
    ///     Gets or sets the height of the footer.
    ///     The height of the page content is automatically adjusted if the footer height is changed.
    /// </summary>
    /// <value>
    ///     A <see cref="UnitValue" /> that represents the height of the footer in a unit.
    /// </value>
    [I18NName( "Prop.Height", typeof( FooterElement ) )]
    [I18NDescription( "Height", typeof( FooterElement ) )]
    [I18NCategory( "Appearance", typeof( WellKnownCategories ) )]
    [EditorProperty]
    public UnitValue Height
    {
      get { return this.Transform.Size.Height; }
      set
      {
        var report = this.Page?.Report;
        // Without a page or report, the assignment is silently ignored.
        if ( report == null ) return;

        // Clamps to 0 and to the paper height minus the header height minus MinElementSize, and
        // stores the result in mm. For 297 mm paper and a 20 mm header, the cap is 277 mm minus
        // MinElementSize.
        value = new UnitValue( Math.Max( 0, Math.Min( value.AsMm, ( this.Page.PaperSize.Height - this.Page.Header.Height - MinElementSize ).AsMm ) ), PageUnit.Mm, false );
        // An unchanged value leaves the content size untouched.
        if ( value == this.Height ) return;

        // The delta must be taken before Transform.Size is set, because Height reads from
        // Transform. Its X is zero, so the content width stays the same.
        var contentDelta = new Vector( 0, ( value - this.Height ).AsMm );
        this.Transform.Size = new UnitSize( this.Transform.Size.Width, value );
        this.Page.Content.Transform.Size = new UnitSize( (Vector)this.Page.Content.Transform.Size.AsMm - contentDelta, PageUnit.Mm );
      }
    }

    #endregion

    #region Methods

    internal static FooterElement Create( ILayoutProvider layoutProvider, Page page, UnitSize size )
    {
      return new FooterElement( layoutProvider, page, size );
    }


    protected override ModificationHelper InitializeModificationHelper()
    {
      return new HeaderFooterModificationHelper( this );
    }


    public override void AdjustProperties( DescriptorCollection<PropertyDescriptor> propertyDescriptors )
    {
      base.AdjustProperties( propertyDescriptors );

      // Runs after the base call so these positions win.
      propertyDescriptors[ "Height" ].EditorProperties.Position = 1;
      propertyDescriptors[ "LayoutDefinition" ].EditorProperties.Position = 2;
    }

    #endregion
  }
}
