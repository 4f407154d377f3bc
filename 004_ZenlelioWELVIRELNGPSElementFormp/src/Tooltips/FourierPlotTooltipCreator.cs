/*
 * Fourier-point tooltips. The position entry is reduced to a single "H" line taken from the
 * position's X component, formatted as a length without a unit. The direction override returns
 * null, so this creator supplies no direction entry.
 */
using System.Windows.Media.Media3D;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;
using Zenlelio.WELVIREL.NGPS.Data.Tooltips;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Tooltips
{
    public class FourierPlotTooltipCreator : FormPlotBaseTooltipCreator<FourierPlot, FourierPoint, EmptyGeometry>
    {
        public FourierPlotTooltipCreator(FourierplotElement element, DirPoint<FourierPoint, EmptyGeometry> point, ValueRepresentationFormatter deviationValueFormatter)
        : base(element, point, deviationValueFormatter) { }

        protected override ITooltipEntry CreatePosition(DirPoint<FourierPoint, EmptyGeometry> value)
        {
            // Only Position.X is read; the key "PositionH" is scoped to FourierplotElement, and
            // passing false to the formatter helper turns off unit appending.
            return FormPlotTooltipFactory.CreateNumericValueLine<FourierplotElement>("PositionH", "H", value.Position.X, valueFormatter: FormPlotTooltipFactory.CreateFormatterForLengthValue(false));
        }

        protected override ITooltipEntry CreateDirection(DirPoint<FourierPoint, EmptyGeometry> value)
        {
            return null;
        }
    }
}
