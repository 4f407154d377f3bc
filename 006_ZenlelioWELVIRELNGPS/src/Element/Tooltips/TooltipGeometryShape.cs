/*
 * Holds a WPF Geometry and a parameterless tooltip factory, as the untagged counterpart of the
 * generic geometry shape. Outline, distance and closest-point queries are answered through
 * TooltipGeometryHelper on that geometry. The tooltip is built only when GetTooltip is called.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Element.Tooltips;
using TooltipAdorner = Zenlelio.WELVIREL.NGPS.Element.ElementTooltip;

namespace Zenlelio.WELVIREL.NGPS.Element.Tooltips
{
    public class TooltipGeometryShape : TooltipShape
    {
        private readonly Func<TooltipAdorner> _TooltipCreator;
        private readonly Geometry _Geometry;

        public TooltipGeometryShape(Geometry geo, Func<TooltipAdorner> tooltipCreator)
        {
            // Only the factory is checked for null, and a null factory throws here at construction
            // rather than when a tooltip is first requested.
            _TooltipCreator = tooltipCreator ?? throw new ArgumentNullException(nameof(tooltipCreator));
            _Geometry = geo;
        }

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


        /// <summary>
        /// Calls the factory on every request and caches nothing, so each call returns whatever the
        /// delegate produces at that moment.
        /// </summary>
        public override TooltipAdorner GetTooltip()
        {
            return _TooltipCreator();
        }
    }
}
