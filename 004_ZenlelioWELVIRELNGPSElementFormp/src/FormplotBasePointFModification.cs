using System.Windows;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Point = System.Windows.Point;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
	/// <summary>
	/// Modification, that uses a simple point as additional information.
	/// </summary>
	public class FormplotBasePointFModification<TPlot, TPoint, TGeometry> : Modification
		where TPlot : Formplot<TPoint, TGeometry>, new()
		where TPoint : Point<TPoint, TGeometry>, new()
		where TGeometry : Geometry, new()
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="FormplotBasePointFModification{TPlot,TPoint,TGeometry}" /> class.
		/// </summary>
		/// <param name="modPoint">Modifikationspunkt der Modifikation.</param>
		/// <param name="context">Kontext.</param>
		/// <param name="delta">Verschiebungsdelta.</param>
		protected FormplotBasePointFModification( FormplotBaseModificationPoint<TPlot, TPoint, TGeometry> modPoint, Element[] context, Point delta ) : base( modPoint, context )
		{
			// Delta is a fraction of the element size, not millimetres; callers scale it by width
			// and height.
			Delta = delta;
		}

		/// <summary>
		/// Gets the delta.
		/// </summary>
		public Point Delta { get; }
	}
}
