using Common;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Tooltips;

public partial class FormPlotBaseTooltipCreator<TPlot, TPoint, TGeometry>
{
    /// <summary>
    /// Shows the lower and upper tolerance of the point in the deviation unit; a point without
    /// tolerance gets no tolerance group.
    /// </summary>
    protected virtual ITooltipEntry CreateTolerances(DirPoint<TPoint, TGeometry> value)
    {
        var tolerance = value.Value?.GetTolerance();
        if (tolerance == null || (!tolerance.Lower.HasValue && !tolerance.Upper.HasValue))
            return null;

        var tooltipValueFormatter = new ValueRepresentationTooltipValueFormatter(DeviationValueFormatter);
        return FormPlotTooltipFactory.CreateLimitGroup(WellKnownToleranceLimits.Tolerance,
            new NumericTooltipValue(tolerance.Lower, null, tooltipValueFormatter),
            new NumericTooltipValue(tolerance.Upper, null, tooltipValueFormatter));
    }
}
