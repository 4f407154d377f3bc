/*
 * Draws a scale bar onto a drawing context: a line of the given paper length starting at Position,
 * with short ticks at both ends, optionally labelled with its length and with the
 * plot-unit-to-paper ratio. The whole drawing is rotated about the bar's midpoint by
 * RotationAngleOfScale.
 */
using System.Windows;
using System.Windows.Media;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Util;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Scale {
    public class ScaleRenderer {
        public Point Position { get; set; }
        public double RotationAngleOfScale { get; set; }
        public double OnePlotUnitOnPaperInMm { get; set; }
        public double LengthOnPaperInMm { get; set; }
        public double ScaleDeltaFactor { get; set; }
        public PageUnit PrintUnit { get; set; }
        public bool ShowScalingFactor { get; set; }
        public bool ShowScalingLength { get; set; }

        public void DrawScale(DrawingContext dc, Pen drawingPen, FontStyle labelFont) {

            // A zero or negative plot unit size draws nothing; this also keeps the division below
            // from dividing by zero.
            if(OnePlotUnitOnPaperInMm.IsLessThanOrEqualTo(0.0)) return;

            // A non-zero ScaleDeltaFactor overrides the computed value; otherwise a 20 mm bar with
            // 4 mm per plot unit shows 5.
            var value = !ScaleDeltaFactor.IsEqualTo(0.0) ? ScaleDeltaFactor : LengthOnPaperInMm / OnePlotUnitOnPaperInMm;

            var valueRepresentation = ValueRepresentationFormatter.CreateConverterForMillimeterValues(true);

            // Values under 0.1 get a smaller unit prefix, micro for inch printing and milli
            // otherwise.
            if(value.IsLessThan(0.1 /* mm */)) {
                valueRepresentation.DestinationPrefix = PrintUnit == PageUnit.Inch ? UnitPrefix.Micro : UnitPrefix.Milli;
            }

            var cultInfo = System.Globalization.CultureInfo.CurrentCulture;
            var valueString = valueRepresentation.FormatValue(value, true, GlobalSettings.Settings.DecimalPrecision, true);

            // The rotation centre is the bar's midpoint, so the bar turns in place; this push is
            // undone by the Pop at the end.
            dc.PushTransform(new RotateTransform(RotationAngleOfScale, Position.X + (LengthOnPaperInMm / 2.0), Position.Y));

            // find points
            var start = Position;
            var end = new Point(start.X + LengthOnPaperInMm, start.Y);
            var midPoint = new Point((start.X + end.X) / 2.0, (start.Y + end.Y) / 2.0);

            // build the scale
            dc.DrawLine(drawingPen, start, end);
            // End ticks run one unit above and one below the line.
            var offset = new Point(start.X, start.Y - 1);
            var offset2 = new Point(start.X, start.Y + 1);
            dc.DrawLine(drawingPen, offset, offset2);
            offset = new Point(end.X, end.Y - 1);
            offset2 = new Point(end.X, end.Y + 1);
            dc.DrawLine(drawingPen, offset, offset2);

            if(ShowScalingLength) {
                // draw value
                var valueFormatted = labelFont.CreateFormattedText(valueString);
                valueFormatted.TextAlignment = TextAlignment.Center;
                // Lifting the text by its height plus one leaves its bottom one unit above the
                // line, centred on the midpoint.
                dc.DrawText(valueFormatted, new Point(midPoint.X, midPoint.Y - (1 + valueFormatted.Height)));
            }
            if(ShowScalingFactor) {
                // draw factor
                var factorFormatted = labelFont.CreateFormattedText(OnePlotUnitOnPaperInMm.ToString(cultInfo) + " : 1");
                factorFormatted.TextAlignment = TextAlignment.Center;
                dc.DrawText(factorFormatted, new Point(midPoint.X, midPoint.Y + 1));
            }
            // Matches the PushTransform above so later drawing on this context is not rotated.
            dc.Pop();
        }
    }
}
