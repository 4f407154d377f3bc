/*
 * Draws a tendency as a horizontal arrow filling the element's area minus its margin. Derived
 * styles supply the deviation. Nothing is drawn when the deviation is missing or its magnitude
 * does not exceed the display limit, so a value equal to the limit stays hidden. Positive values
 * point right and negative values left; the Invert setting swaps this.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Zenlelio.WELVIREL.Globals;

namespace Zenlelio.WELVIREL.NGPS.Element.Label
{
    /// <summary>
    /// Base class for element backgrounds.
    /// </summary>
    public abstract class TendencyElementBackgroundStyle<TDefinition, TStyle> : ElementBackgroundStyle<TDefinition, TStyle>
        where TDefinition : TendencyBackgroundStyle<TDefinition, TStyle>
        where TStyle : TendencyElementBackgroundStyle<TDefinition, TStyle>
    {
        /// <summary>
        /// Gets the tendency for the given target element.
        /// </summary>
        protected abstract Double? GetDeviation(Element target);

        /// <inheritdoc />
        public override void Render(Element targetElement, DrawingContext dc, ReportRenderOptions renderOptions)
        {
            Double? inspectionValue = GetDeviation(targetElement);

            // Draw if we have an inspection result whose value creates a deviation large enough to display.
            if (inspectionValue.HasValue && (Math.Abs(inspectionValue.Value) > StyleDefinition.DisplayLimit))
            {
                Boolean invert = Math.Sign(inspectionValue.Value) == -1;
                if (StyleDefinition.Invert)
                {
                    invert = !invert;
                }

                // The bounds are the element's size from the origin minus the configured margin.
                Rect bounds = StyleDefinition.Margin.Apply(UnitPoint.Zero, targetElement.Transform.Size);

                var geometry = new StreamGeometry();

                using (StreamGeometryContext context = geometry.Open())
                {
                    Double x1 = bounds.Left;
                    Double y1 = bounds.Top;
                    Double x2 = bounds.Right;
                    Double y2 = bounds.Bottom;

                    // With bounds 0,0,10,8: centerY is 4, the shaft runs between y 3 and 5, and
                    // the head starts at x 8, spanning the full height to the tip at (10,4).
                    // Inverted, the shaft starts at x 10, the head at x 2 and the tip is at (0,4).
                    Double centerY = bounds.Top + bounds.Height * 0.5;
                    Double arrowY1 = centerY - bounds.Height * 0.125;
                    Double arrowY2 = centerY + bounds.Height * 0.125;
                    Double arrowX = bounds.Right - bounds.Width * 0.2;
                    if (invert)
                    {
                        x1 = bounds.Right;
                        x2 = bounds.Left;
                        arrowX = bounds.Left + bounds.Width * 0.2;
                    }

                    // The figure is filled and closed, so the last point joins back to the start.
                    context.BeginFigure(new Point(x1, arrowY1), true, true);
                    context.LineTo(new Point(arrowX, arrowY1), true, true);
                    context.LineTo(new Point(arrowX, y1), true, true);
                    context.LineTo(new Point(x2, centerY), true, true);
                    context.LineTo(new Point(arrowX, y2), true, true);
                    context.LineTo(new Point(arrowX, arrowY2), true, true);
                    context.LineTo(new Point(x1, arrowY2), true, true);
                }
                // A new pen and brush are created from the style settings on every render.
                dc.DrawGeometry(StyleDefinition.Brush.CreateBrush(), StyleDefinition.Pen.CreatePen(), geometry);
            }
        }
    }
}
