using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Zenlelio.WELVIREL.PiWeb.UI.Util;
using Point = System.Windows.Point;
using Vector = System.Windows.Vector;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
	/// <summary>
	/// Modification point of Formplot characteristic
	/// </summary>
	public class FormplotBaseModificationPoint<TPlot, TPoint, TGeometry> : ModificationPoint
		where TPlot : Formplot<TPoint, TGeometry>, new()
		where TPoint : Point<TPoint, TGeometry>, new()
		where TGeometry : Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat.Geometry, new()
	{
		/// <summary>
		/// Reference of Formplot
		/// </summary>
		protected readonly GenericFormplotBase<TPlot, TPoint, TGeometry> Plot;

		/// <summary>
		/// Initializes a new instance of the <see cref="FormplotBaseModificationPoint{TPlot,TPoint,TGeometry}" /> class.
		/// </summary>
		/// <param name="plot">reference of Formplot</param>
		protected FormplotBaseModificationPoint( GenericFormplotBase<TPlot, TPoint, TGeometry> plot ) : base( plot )
		{
			Plot = plot;
		}

		/// <summary>
		/// Gets or sets location
		/// </summary>
		public override UnitPoint Location =>
			new UnitPoint( Plot.Transform.Size.Width * Plot.CoordinateSystemLocation.X, Plot.Transform.Size.Height * Plot.CoordinateSystemLocation.Y );

		/// <summary>
		/// Gets mouse cursor to display
		/// </summary>
		public override Cursor MouseCursor => Cursors.Cross;

		/// <summary>
		/// Gets the fill brush of modification point
		/// </summary>
		protected virtual bool Filled => true;

		/// <summary>
		/// Draw modifier
		/// </summary>
		/// <param name="dc">Zeichenkontext.</param>
		/// <param name="highlight">Hervorhebung einschalten.</param>
		/// <param name="zoom">Zoomfaktor.</param>
		public override void Draw( DrawingContext dc, bool highlight, double zoom )
		{
			// Equal end colours with a yellow stop at 0.5 draw a light fill with a yellow band in
			// the middle.
			var fillBrush = new LinearGradientBrush( Colors.WhiteSmoke, Colors.WhiteSmoke, 90 );
			fillBrush.GradientStops[ 0 ].Offset = 0.1;
			fillBrush.GradientStops[ 1 ].Offset = 0.9;
			fillBrush.GradientStops.Add( new GradientStop( Color.FromArgb( 255, 237, 233, 37 ), 0.5 ) );
			fillBrush.Freeze();

			// 0.26458333 mm equals one pixel at 96 dpi; dividing by zoom keeps the outline one
			// screen pixel wide.
			var strokePen = new Pen( new SolidColorBrush( Color.FromArgb( 255, 121, 126, 134 ) ), 0.26458333333333334 / zoom );
			strokePen.Freeze();

			dc.DrawGeometry( Filled ? fillBrush : null, strokePen, GetGraphicsPath( zoom ) );
		}

		/// <summary>
		/// Get graphics path
		/// </summary>
		/// <param name="zoom">zoom level of designer</param>
		public override System.Windows.Media.Geometry GetGraphicsPath( double zoom )
		{
			// The grip is 1.2 times the standard size and divided by zoom so its screen size stays
			// constant.
			var size = 1.2 * (Vector)ModifyPointGripSize.AsMm / zoom;
			var area = new Rect( Location.AsMm - size / 2, size );

			// A diamond is formed by the midpoints of the four sides of the square centred on
			// Location.
			return WpfTools.CreatePolygonGeometry( true, false, new Point( area.Left, area.Top + area.Height / 2 ), new Point( area.Left + area.Width / 2, area.Top ), new Point( area.Right, area.Top + area.Height / 2 ),
				new Point( area.Left + area.Width / 2, area.Bottom ) );
		}
	}
}
