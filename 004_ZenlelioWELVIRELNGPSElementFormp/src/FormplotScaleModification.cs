/*
 * A formplot point modification for the scale handle; the constructor forwards the point, context
 * elements and delta to the shared base class.
 */
using System.Windows;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Point = System.Windows.Point;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
	public class FormplotScaleModification<TPlot, TPoint, TGeometry> : 
        FormplotBasePointFModification<TPlot, TPoint, TGeometry>
        where TPlot : Formplot<TPoint, TGeometry>, new()
        where TPoint : Point<TPoint, TGeometry>, new()
        where TGeometry : Geometry, new()
    {
		public FormplotScaleModification(FormplotScaleModificationPoint<TPlot, TPoint, TGeometry> modPoint, Element[] context, Point delta)
            : base(modPoint, context, delta)
		{
		}
    }
}
