/*
 * Treats a fixed WPF Geometry as a tagged tooltip hit shape. The base class keeps the data and the
 * tooltip factory. Outline, distance and closest-point queries all go to TooltipGeometryHelper
 * using that same geometry.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Element.Tooltips;
using TooltipAdorner = Zenlelio.WELVIREL.NGPS.Element.ElementTooltip;
namespace Zenlelio.WELVIREL.NGPS.Element.Tooltips
{
    public class TooltipGeometryShape<T> : TaggedTooltipShape<T>
    {
        private readonly Geometry _Geometry;

        public TooltipGeometryShape(Geometry geo, T data, Func<T, TooltipAdorner> tooltipCreator) : base(data, tooltipCreator)
        {
            _Geometry = geo;
        }

        /// <summary>
        /// The zoom argument is ignored, so the same geometry instance is returned at every zoom
        /// level. The point shape, by contrast, shrinks its outline as zoom grows.
        /// </summary>
        public override Geometry GetOutline(double zoom)
        {
            return _Geometry;
        }


        public override UnitValue DistanceTo(UnitPoint pt)
        {
            return TooltipGeometryHelper.DistanceTo(_Geometry, pt);
        }

        public override UnitPoint GetClosestPointOnOutlinePath(UnitPoint pt, double zoom = 1d)
        {
            return TooltipGeometryHelper.GetClosestPointOnOutlinePath(_Geometry, pt);
        }
    }
}
