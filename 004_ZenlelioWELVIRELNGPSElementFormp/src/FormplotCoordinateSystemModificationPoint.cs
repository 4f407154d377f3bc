using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
	/// <summary>
	/// Modification point of Formplots coordinate system
	/// </summary>
	public class FormplotCoordinateSystemModificationPoint<TPlot, TPoint, TGeometry> : FormplotBaseModificationPoint<TPlot, TPoint, TGeometry>
		where TPlot : Formplot<TPoint, TGeometry>, new()
		where TPoint : Point<TPoint, TGeometry>, new()
		where TGeometry : Geometry, new()
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="FormplotCoordinateSystemModificationPoint{TPlot,TPoint,TGeometry}" /> class.
		/// </summary>
		/// <param name="plot">Referenz zum Formplot.</param>
		public FormplotCoordinateSystemModificationPoint( GenericFormplotBase<TPlot, TPoint, TGeometry> plot ) : base( plot ) { }

		/// <summary>
		/// Gets or sets location
		/// </summary>
		public override UnitPoint Location =>
			new UnitPoint( Plot.Transform.Size.Width * Plot.CoordinateSystemLocation.X, Plot.Transform.Size.Height * Plot.CoordinateSystemLocation.Y );
	}
}
