using System.Windows;
using System.Windows.Media;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Point = System.Windows.Point;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
	/// <summary>
	/// Modification point of the Formplot scale
	/// </summary>
	public class FormplotScaleModificationPoint<TPlot, TPoint, TGeometry> : FormplotBaseModificationPoint<TPlot, TPoint, TGeometry>
		where TPlot : Formplot<TPoint, TGeometry>, new()
		where TPoint : Point<TPoint, TGeometry>, new()
		where TGeometry : Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat.Geometry, new()
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="FormplotScaleModificationPoint{TPlot,TPoint,TGeometry}" /> class.
		/// </summary>
		/// <param name="plot">reference of Formplot</param>
		public FormplotScaleModificationPoint( GenericFormplotBase<TPlot, TPoint, TGeometry> plot ) : base( plot ) { }

		/// <summary>
		/// Gets the fill brush of modification point
		/// </summary>
		protected override bool Filled => false;

		/// <summary>
		/// Gets or sets location
		/// </summary>
		public override UnitPoint Location =>
			new UnitPoint( Plot.Transform.Size.Width * Plot.FormplotScale.ScaleLocation.X, Plot.Transform.Size.Height * Plot.FormplotScale.ScaleLocation.Y );

		/// <summary>
		/// Get graphics path
		/// </summary>
		/// <param name="zoom">zoom level of designer</param>
		public override System.Windows.Media.Geometry GetGraphicsPath( double zoom )
		{
			// An empty geometry is returned so a hidden scale draws nothing and cannot be hit.
			if ( !Plot.FormplotScale.ScaleVisible )
				return new RectangleGeometry( Rect.Empty );

			// Font size in 96-dpi pixels converted to millimetres; for example, 12 becomes about
			// 3.18 mm.
			var fontHeight = Plot.AxisTextFont.Size / 96 * 25.4; // !!! nicht dpi-aware !!!
			// Adds a 2 mm margin on each side and room for text above and below the scale line.
			var size = new Size( Plot.FormplotScale.ActualScaleLength + 4, 4 + 2 * fontHeight );
			var angle = Plot.FormplotScale.RotationAngle;
			var area = new Point( Location.AsMm.X - 2, Location.AsMm.Y - 2 - fontHeight );

			return new RectangleGeometry( new Rect( area, size ) ) { Transform = new RotateTransform( angle, area.X + 0.5 * size.Width, area.Y + 0.5 * size.Height ) };
		}
	}
}
