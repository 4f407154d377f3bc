/*
 * Tooltip hit shape for a single point, with the location stored in millimetres. Distance is the
 * straight-line length from that location. The outline is a circle whose radius is 2 divided by
 * zoom, so radius times zoom always stays 2.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Element.Tooltips;

namespace Zenlelio.WELVIREL.NGPS.Element.Tooltips
{
    public class TooltipPointShape<T> : TaggedTooltipShape<T>
    {
        public TooltipPointShape(UnitPoint location, T data, Func<T, ElementTooltip> tooltipCreator) : base(data, tooltipCreator)
        {
            Location = location.AsMm;
        }

        public Point Location { get; }

        public override UnitValue DistanceTo(UnitPoint pt)
        {
            var vector = Location - pt.AsMm;
            return new UnitValue(vector.Length, PageUnit.Mm, false);
        }

        public override Geometry GetOutline(double zoom)
        {
            // Example: zoom 4 gives a radius of 0.5 mm, and zoom 1 gives 2 mm.
            var clickRadius = 2d / zoom;
            return new EllipseGeometry(Location, clickRadius, clickRadius);
        }

        public override UnitPoint GetClosestPointOnOutlinePath(UnitPoint pt, double zoom = 1d)
        {
            // The closest point lies on the zoom-dependent circle, found from its bounding box,
            // not at the location itself. It is returned in millimetres.
            var circle = GetOutline(zoom);
            var pointOfCircle = TooltipGeometryHelper.GetClosestPointOnCirclePath(circle.Bounds, pt);
            return new UnitPoint(pointOfCircle, PageUnit.Mm);
        }
    }
}
