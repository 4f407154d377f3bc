/*
 * A formplot point modification for a plot's mini-table handle; it adds typed access to the
 * affected mini-table.
 */
using System.Windows;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Point = System.Windows.Point;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
	public class FormplotMiniTableModification<TPlot, TPoint, TGeometry> : 
        FormplotBasePointFModification<TPlot, TPoint, TGeometry>
        where TPlot : Formplot<TPoint, TGeometry>, new()
        where TPoint : Point<TPoint, TGeometry>, new()
        where TGeometry : Geometry, new()
    {
		public FormplotMiniTableModification(FormplotMiniTableModificationPoint<TPlot, TPoint, TGeometry> modPoint, Element[] context, Point delta)
            : base(modPoint, context, delta)
		{
		}

        /// <summary>
        /// Casts the base ModificationPoint back to the mini-table point type to read its
        /// MiniTable. This only works while ModificationPoint holds a mini-table modification
        /// point.
        /// </summary>
        public MiniTable MiniTable => ((FormplotMiniTableModificationPoint<TPlot, TPoint, TGeometry>)ModificationPoint).MiniTable;
    }
}
