/*
 * A formplot point modification for the coordinate-system handle; all of its behavior comes from
 * the shared base class.
 */
using System.Windows;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Point = System.Windows.Point;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
    public class FormplotCoordinateSystemModification<TPlot, TPoint, TGeometry> : 
        FormplotBasePointFModification<TPlot, TPoint, TGeometry>
        where TPlot : Formplot<TPoint, TGeometry>, new()
        where TPoint : Point<TPoint, TGeometry>, new()
        where TGeometry : Geometry, new()
    {
        /// <summary>
        /// The delta and the context elements are passed straight through to the base class.
        /// </summary>
        public FormplotCoordinateSystemModification(FormplotCoordinateSystemModificationPoint<TPlot, TPoint, TGeometry> modPoint, Element[] context, Point delta)
            : base(modPoint, context, delta)
        {
        }
    }
}
