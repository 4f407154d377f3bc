using System;
using System.Windows;
using System.Windows.Media;
using Zenlelio.WELVIREL.Globals;

namespace Zenlelio.WELVIREL.NGPS.Element
{
	/// <summary>
	/// Represents an edge of the trimming rectangle of an <see cref="ImageElement"/>.
	/// </summary>
	public class ImageTrimmingModificationPoint : DefaultModificationPoint
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ImageTrimmingModificationPoint"/> class.
		/// </summary>
		/// <param name="element">Element. Not nullable.</param>
		/// <param name="modificationType">Modification type.</param>
		public ImageTrimmingModificationPoint( ImageElement element, DefaultModificationPointType modificationType ) : base( element, modificationType )
		{
			// Trimming works one edge at a time, so corners and None are rejected at construction
			// rather than failing later in the switch statements.
			if ( modificationType == DefaultModificationPointType.TopLeft ||
			     modificationType == DefaultModificationPointType.TopRight ||
			     modificationType == DefaultModificationPointType.BottomLeft ||
			     modificationType == DefaultModificationPointType.BottomRight ||
			     modificationType == DefaultModificationPointType.None )
			{
				throw new NotSupportedException( "Trimming is not possible at specified kind of modification point." );
			}
		}

		/// <summary>
		/// Gets the size of the modification point indicator.
		/// </summary>
		public override UnitSize ModifyPointGripSize
		{
			get
			{
				// The grip is 1.5 mm by 10 mm, a thin bar along a left or right edge. It is
				// swapped to 10 mm by 1.5 mm for the top and bottom edges.
				var size = new UnitSize( 1.5, 10, PageUnit.Mm );

				if ( Type == DefaultModificationPointType.Top || Type == DefaultModificationPointType.Bottom )
				{
					// Swap the unit vectors of the element bounds depending on the current Type (-> width and height are different)
					size = new UnitSize( size.Height, size.Width );
				}

				return size;
			}
		}

		/// <summary>
		/// Returns the location of the modification point.
		/// </summary>
		public override UnitPoint Location
		{
			get
			{
				Point relativePosition = default( Point );

				switch ( Type )
				{
					case DefaultModificationPointType.Top:
						relativePosition = new Point( 0.5, 0 );
						break;
					case DefaultModificationPointType.Bottom:
						relativePosition = new Point( 0.5, 1 );
						break;
					case DefaultModificationPointType.Left:
						relativePosition = new Point( 0, 0.5 );
						break;
					case DefaultModificationPointType.Right:
						relativePosition = new Point( 1, 0.5 );
						break;
				}

				Rect elementBounds = Element.GetBounds( BoundsReference.Local );

				// Relative positions 0, 0.5 and 1 place each handle at the middle of its edge of
				// the local bounds.
				return new UnitPoint( elementBounds.Left + ( elementBounds.Width * relativePosition.X ), elementBounds.Top + ( elementBounds.Height * relativePosition.Y ), PageUnit.Mm );
			}
		}

		/// <summary>
		/// Creates the modification.
		/// </summary>
		/// <param name="locationDelta">The location delta.</param>
		/// <param name="context">Context of the modification.</param>
		/// <returns>Instance of modification.</returns>
		public override Modification CreateModification( Vector locationDelta, Element[] context )
		{
			return new ImageTrimmingModification( this, context, locationDelta );
		}

		/// <summary>
		/// Visualizes the element modification points on the specified DrawingContext.
		/// </summary>
		/// <param name="dc">Non-nullable DrawingContext used for drawing the modification points.</param>
		/// <param name="highlight">Specifies whether this point is highlighted.</param>
		/// <param name="zoom">Current zoom.</param>
		public override void Draw( DrawingContext dc, bool highlight, double zoom )
		{
			// The grip is divided by zoom so it keeps the same on-screen size at every zoom level.
			dc.DrawRectangle( SystemColors.HighlightBrush, null, new Rect( Location.AsMm - (Vector)ModifyPointGripSize.AsMm / zoom / 2, (Vector)ModifyPointGripSize.AsMm / zoom ) );

			// Draw transparent Border-Lines
			Brush brush = SystemColors.HighlightBrush.Clone();
			brush.Opacity = 0.5;

			// One device-independent pixel in millimeters
			dc.DrawGeometry( null, new Pen( brush, 0.26458333333333334 / zoom ), Element.ElementPath );
		}
	}
}
