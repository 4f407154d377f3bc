/*
 * Turns designer drags on a formplot's scale, coordinate system origin and mini tables into moves
 * of those parts, on top of the base element's own grips. ModificationPoints decides which grips
 * exist from the plot's current visibility settings. CreateModification converts a drag in
 * millimetres into a Delta that is a fraction of the plot's width and height. PreviewModification
 * draws that Delta while dragging, and PerformModification adds it to the stored relative
 * location. Each case first checks that the modification's source has this element's ID and
 * otherwise does nothing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.Data;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Zenlelio.WELVIREL.PiWeb.UI.Util;
using Point = System.Windows.Point;
using Vector = System.Windows.Vector;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
	/// <summary>
	/// This ModificationHelper is only used for FormplotBase Elements
	/// </summary>
	/// <typeparam name="TPlot">Formplot</typeparam>
	/// <typeparam name="TPoint">Formplotpoint</typeparam>
	/// <typeparam name="TGeometry">Formplotgeometry</typeparam>
	public partial class FormplotBaseModificationHelper<TPlot, TPoint, TGeometry> : ModificationHelper
		where TPlot : Formplot<TPoint, TGeometry>, new()
		where TPoint : Point<TPoint, TGeometry>, new()
		where TGeometry : Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat.Geometry, new()
	{
		/// <summary>
		/// Initializes a new instance of the FormplotBaseModificationHelper class.
		/// </summary>
		/// <param name="plot">Defines the plot.</param>
		public FormplotBaseModificationHelper( GenericFormplotBase<TPlot, TPoint, TGeometry> plot ) : base( plot ) { }

		/// <summary>
		/// Gets the plot.
		/// </summary>
		private GenericFormplotBase<TPlot, TPoint, TGeometry> Plot => (GenericFormplotBase<TPlot, TPoint, TGeometry>)Element;

		/// <summary>
		/// Gets the modification points.
		/// </summary>
		public override IEnumerable<ModificationPoint> ModificationPoints
		{
			get
			{
				// The base element's grips come first, and the formplot grips follow in a fixed
				// order.
				var modPoints = new List<ModificationPoint>( base.ModificationPoints );

				if ( Plot.FormplotScale.ScaleVisible )
					modPoints.Add( new FormplotScaleModificationPoint<TPlot, TPoint, TGeometry>( Plot ) );

				if ( Plot.ShowCoordinateSystem )
					modPoints.Add( new FormplotCoordinateSystemModificationPoint<TPlot, TPoint, TGeometry>( Plot ) );

				// The data table grip needs both a data table and its visibility, while the info
				// table grip is added only when it is visible and has data.
				if ( Plot.HasDataTable && Plot.DataTable.Visible )
					modPoints.Add( new FormplotMiniTableModificationPoint<TPlot, TPoint, TGeometry>( Plot, Plot.DataTable ) );

				if ( Plot.InfoTable.Visible && !Plot.InfoTable.TableData.IsEmpty )
					modPoints.Add( new FormplotMiniTableModificationPoint<TPlot, TPoint, TGeometry>( Plot, Plot.InfoTable ) );

				return modPoints;
			}
		}

		/// <summary>
		/// Shows a preview of the modification
		/// </summary>
		/// <param name="dc">Zeichenkontext.</param>
		/// <param name="modification">Anzuwendende Modifikation.</param>
		/// <param name="zoom">zoom level at designer</param>
		/// <param name="snapToGrid">snap to grid enabled</param>
		public override void PreviewModification( DrawingContext dc, Modification modification, double zoom, bool snapToGrid )
		{
			switch ( modification )
			{
				case FormplotCoordinateSystemModification<TPlot, TPoint, TGeometry> cm:
					// A modification from another element is ignored here and does not fall
					// through to the base preview.
					if ( cm.Source.ID != Element.ID )
						break;

					// The relative origin plus Delta is clamped to 0..1 and then scaled to
					// millimetres. For example, X 0.8 plus Delta 0.3 clamps to 1, which on a 180
					// mm wide plot gives 180 mm, the right edge.
					var cs = new Point(
						Plot.Transform.Size.AsMm.Width * Math.Max( 0, Math.Min( 1, cm.Delta.X + Plot.CoordinateSystemLocation.X ) ),
						Plot.Transform.Size.AsMm.Height * Math.Max( 0, Math.Min( 1, cm.Delta.Y + Plot.CoordinateSystemLocation.Y ) ) );
					// Dividing by zoom keeps the preview dot about the same size on screen at
					// every zoom level.
					var gripSize = 2 / zoom;

					dc.PushTransform( Element.GlobalRenderTransform );
					dc.DrawEllipse( ModificationPreviewPen.Brush, null, cs, gripSize / 2, gripSize / 2 );
					dc.Pop();
					break;
				case FormplotScaleModification<TPlot, TPoint, TGeometry> _:
				case FormplotMiniTableModification<TPlot, TPoint, TGeometry> _:
					if ( modification.Source.ID != Element.ID )
						break;

					// Both cases are read through this type to get Delta and the grip whose
					// outline is drawn.
					var transformModification = (FormplotBasePointFModification<TPlot, TPoint, TGeometry>)modification;

					dc.PushTransform( Element.GlobalRenderTransform );
					// Delta is a fraction of the plot size, so it is scaled by the width and
					// height in millimetres before it shifts the grip outline.
					dc.PushTransform( new TranslateTransform( Element.Transform.Size.AsMm.Width * transformModification.Delta.X, Element.Transform.Size.AsMm.Height * transformModification.Delta.Y ) );
					dc.DrawGeometry( null, new Pen( ModificationPreviewPen.Brush, 0.1 ), transformModification.ModificationPoint.GetGraphicsPath( zoom ) );
					// Pops undo the translation first and then the element's render transform, in
					// reverse push order.
					dc.Pop();
					dc.Pop();
					break;
				default:
					base.PreviewModification( dc, modification, zoom, snapToGrid );
					break;
			}
		}

		/// <summary>
		/// Apply modification
		/// </summary>
		/// <param name="modification">modification to be executed</param>
		/// <param name="snapToGrid">snap to grid enabled</param>
		public override void PerformModification( Modification modification, bool snapToGrid )
		{
			switch ( modification )
			{
				case FormplotCoordinateSystemModification<TPlot, TPoint, TGeometry> cm:
					if ( cm.Source.ID != Element.ID )
						break;

					// The origin is stored relative to the plot size, so the fractional Delta is
					// added directly. The 0..1 clamp used in the preview is not applied here.
					Plot.CoordinateSystemLocation = new Point( Plot.CoordinateSystemLocation.X + cm.Delta.X, Plot.CoordinateSystemLocation.Y + cm.Delta.Y );
					break;
				case FormplotScaleModification<TPlot, TPoint, TGeometry> sm:
					if ( sm.Source.ID != Element.ID )
						break;

					Plot.FormplotScale.ScaleLocation = new Point( Plot.FormplotScale.ScaleLocation.X + sm.Delta.X, Plot.FormplotScale.ScaleLocation.Y + sm.Delta.Y );
					break;
				case FormplotMiniTableModification<TPlot, TPoint, TGeometry> mtm:
					if ( mtm.Source.ID != Element.ID )
						break;

					// The modification carries its own mini table, so the same code moves either
					// the data table or the info table.
					var miniTable = mtm.MiniTable;

					miniTable.Location = new Point( miniTable.Location.X + mtm.Delta.X, miniTable.Location.Y + mtm.Delta.Y );
					break;
				default:
					base.PerformModification( modification, snapToGrid );
					break;
			}
		}

		/// <summary>
		/// Create modification
		/// </summary>
		/// <param name="point">modification point selected</param>
		/// <param name="context">context tree</param>
		/// <param name="locationDelta">location delta</param>
		/// <param name="zoom">zoom level</param>
		public override Modification CreateModification( ModificationPoint point, Element[] context, Vector locationDelta, double zoom )
		{
			switch ( point )
			{
				case FormplotCoordinateSystemModificationPoint<TPlot, TPoint, TGeometry> csmp:
					// The drag in millimetres is divided by the plot size. For example, 18 mm on a
					// 180 mm wide plot gives a Delta of 0.1.
					return new FormplotCoordinateSystemModification<TPlot, TPoint, TGeometry>( csmp, context,
						new Point( locationDelta.X / Plot.Transform.Size.Width.AsMm, locationDelta.Y / Plot.Transform.Size.Height.AsMm ) );

				case FormplotMiniTableModificationPoint<TPlot, TPoint, TGeometry> mmp:
					return new FormplotMiniTableModification<TPlot, TPoint, TGeometry>( mmp, context,
						new Point( locationDelta.X / Plot.Transform.Size.Width.AsMm, locationDelta.Y / Plot.Transform.Size.Height.AsMm ) );

				case FormplotScaleModificationPoint<TPlot, TPoint, TGeometry> smp:
					return new FormplotScaleModification<TPlot, TPoint, TGeometry>( smp, context,
						new Point( locationDelta.X / Plot.Transform.Size.Width.AsMm, locationDelta.Y / Plot.Transform.Size.Height.AsMm ) );

				// Grips not handled here, such as the base element's own, go to the base helper.
				default:
					return base.CreateModification( point, context, locationDelta, zoom );
			}
		}
	}
}
