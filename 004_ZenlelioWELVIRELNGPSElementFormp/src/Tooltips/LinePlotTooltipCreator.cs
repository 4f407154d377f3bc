/*
 * Line-plot point tooltips. The position is shown as one "Position" line, and the direction entry
 * is null. Whether X is formatted with the element's position formatter or as an angle depends on
 * the plot type of the segment's form plot.
 */
using System;
using System.Windows.Media.Media3D;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Math;
using Zenlelio.WELVIREL.NGPS.Data.Tooltips;
using Zenlelio.WELVIREL.Globals;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Tooltips
{
    public class LinePlotTooltipCreator : FormPlotBaseTooltipCreator<StraightnessPlot, LinePoint, LineGeometry>
    {
        private readonly ValueRepresentationFormatter _PositionFormatter;

        public LinePlotTooltipCreator(LineplotElement element, DirPoint<LinePoint, LineGeometry> point, ValueRepresentationFormatter deviationValueFormatter, ValueRepresentationFormatter positionFormatter)
            : base(element, point, deviationValueFormatter)
        {
            // The position formatter is required; a null value fails construction with an
            // ArgumentNullException.
            _PositionFormatter = positionFormatter ?? throw new ArgumentNullException("positionFormatter");
        }

        #pragma warning disable 1591, 612, 618, 659, 672, CA1305, CA1031, CS1591

        protected override ITooltipEntry CreateDirection(DirPoint<LinePoint, LineGeometry> value)
        {
            return null;
        }

        protected override ITooltipEntry CreatePosition(DirPoint<LinePoint, LineGeometry> value)
        {
            // Without a point value, segment or form plot the plot type can't be read, so no
            // position entry is produced.
            if(value.Value?.Segment?.Formplot == null)
            {
                return null;
            }

            return TooltipFactory.CreateLine<LineplotElement>(GetNumericTooltipValue(value.Value.Segment.Formplot, value.Position.X), "Position", ResourceHelper.Get<FormplotBase>("Position"));
        }

        /// <summary>
        /// Flatness and Angle plots treat X as an angle: it is passed through Angle.AdjustAngle,
        /// without any degree conversion, and uses the decimal-degree formatter. All other types
        /// use the position formatter, which appends the unit and corrects precision.
        /// </summary>
        private NumericTooltipValue GetNumericTooltipValue(Formplot plot, double value)
        {
            if (plot.OriginalFormplotType != FormplotTypes.Flatness && plot.OriginalFormplotType != FormplotTypes.Angle)
            {
                return new NumericTooltipValue(value,
                                               new ValueRepresentationTooltipValueFormatter(_PositionFormatter)
                                               {
                                                   AppendUnit = true,
                                                   CorrectPrecision = true,
                                               });
            }

            return new NumericTooltipValue(Angle.AdjustAngle(value), FormPlotTooltipFactory.CreateFormatterForAngleValue(TypeOfMeasureUnit.AngleAsDecimalDegree));
        }
    }
}
