using System.Windows;
using System.Windows.Media;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Vector = System.Windows.Vector;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
	/// <summary>
	/// Modification point of scale table
	/// </summary>
	public class FormplotMiniTableModificationPoint<TPlot, TPoint, TGeometry> : FormplotBaseModificationPoint<TPlot, TPoint, TGeometry>
		where TPlot : Formplot<TPoint, TGeometry>, new()
		where TPoint : Point<TPoint, TGeometry>, new()
		where TGeometry : Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat.Geometry, new()
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="FormplotMiniTableModificationPoint{TPlot,TPoint,TGeometry}" /> class.
		/// </summary>
		/// <param name="plot">reference of Formplot</param>
		/// <param name="minitable">reference of minitable(defines the adjusted MiniTable)</param>
		public FormplotMiniTableModificationPoint( GenericFormplotBase<TPlot, TPoint, TGeometry> plot, MiniTable minitable ) : base( plot )
		{
			MiniTable = minitable;
		}

		/// <summary>
		/// Reference of looked at MiniTable
		/// </summary>
		public MiniTable MiniTable { get; }

		/// <summary>
		/// Gets or sets location
		/// </summary>
		public override UnitPoint Location => MiniTable.GetLocation();

		/// <summary>
		/// Gets the fill brush of modification point
		/// </summary>
		protected override bool Filled => MiniTable.GetSize().AsMm.Width.IsEqualTo( 0, 1e-12 ) || MiniTable.GetSize().AsMm.Height.IsEqualTo( 0, 1e-12 );

		/// <summary>
		/// Get graphics path
		/// </summary>
		/// <param name="zoom">zoom level of designer</param>
		public override System.Windows.Media.Geometry GetGraphicsPath( double zoom )
		{
			var size = MiniTable.GetSize().AsMm;
			var angle = MiniTable.RotationAngle;
			var area = Location.AsMm;

			// The 1e-12 tolerance treats a near-zero width or height as empty.
			if ( !size.Width.IsEqualTo( 0, 1e-12 ) && !size.Height.IsEqualTo( 0, 1e-12 ) )
			{
				// Rotates about the rectangle centre so the outline matches how the table is
				// drawn.
				return new RectangleGeometry( new Rect( area, size ) ) { Transform = new RotateTransform( angle, area.X + 0.5 * size.Width, area.Y + 0.5 * size.Height ) };
			}

			// With no extent, a zoom-scaled default grip is drawn at the table location instead.
			return new RectangleGeometry( new Rect( area, (Vector)DefaultModifyPointGripSize.AsMm / zoom ) );
		}
	}
}
