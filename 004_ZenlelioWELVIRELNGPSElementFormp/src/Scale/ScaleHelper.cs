/*
 * Picks a scale bar length in millimetres for an element of a given width. Millimetre output uses
 * 5 mm or 10 mm steps, switching above 50 mm of element width; any other print unit uses 0.125 or
 * 0.5 inch steps, switching above 2 inches.
 */
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Util;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Scale {
    public static class ScaleHelper {
        public static double ComputeAutoScaleLengthInMm(ScaleRenderer scaleRenderer, double elementWidthInMm) {
            double minimumScaleDistance;
            double target, distance, subDistance, plotUnitLength;

            if(scaleRenderer.PrintUnit == PageUnit.Mm) {
                minimumScaleDistance = elementWidthInMm;
                target = 50;
                distance = 5 /* mm */;
                subDistance = 10 /* mm */;
                plotUnitLength = scaleRenderer.OnePlotUnitOnPaperInMm;
            } else {
                // inch and standard/internal are using inch
                minimumScaleDistance = new UnitValue(elementWidthInMm, PageUnit.Mm).AsInch;
                target = 2;
                distance = 0.125 /* inch */;
                subDistance = 0.5 /* inch */;
                plotUnitLength = new UnitValue(scaleRenderer.OnePlotUnitOnPaperInMm, PageUnit.Mm).AsInch;
            }

            // Chosen step divided by the paper length of one plot unit; in millimetres, an 80 mm
            // wide element picks 10 mm, and with 2 mm per plot unit this gives 5 plot units.
            var tmpLength = (minimumScaleDistance.IsGreaterThan(target) ? subDistance : distance) / plotUnitLength;

            var rounded = PlotBaseHelper.RoundValueToNearest(scaleRenderer.PrintUnit == PageUnit.Mm ? tmpLength : tmpLength / 25.4);
            // Inch lengths were rounded in inch, so the result is brought back to millimetres
            // before scaling.
            if(PageUnit.Inch == scaleRenderer.PrintUnit) rounded *= 25.4;

            // The rounded length in plot units is multiplied by one plot unit's paper length to
            // give millimetres on paper.
            return rounded * scaleRenderer.OnePlotUnitOnPaperInMm;
        }

    }
}
