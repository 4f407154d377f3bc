/*
 * Builds the tooltip contents for one form plot point: a title line plus a collection of entries
 * for general information, tolerances, deviation, a fallback numeric line, position, direction and
 * status. The plot, the point and the deviation formatter are fixed at construction. The public
 * CreateTitle and CreateTooltipCollection work on that stored point. The protected virtual Create
 * methods produce one entry each, so subclasses can replace single entries without changing the
 * order in which CreateTooltipCollection assembles them.
 */
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.NGPS.Data.Tooltips;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;
using Zenlelio.WELVIREL.PiWeb.Tooltips.ViewModels;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Tooltips;

public partial class FormPlotBaseTooltipCreator<TPlot,TPoint,TGeometry> : ITooltipCreator where TPlot : Formplot<TPoint, TGeometry>, new() where TPoint : Point<TPoint, TGeometry>, new() where TGeometry : Geometry, new()
{
    protected readonly GenericFormplotBase<TPlot,TPoint, TGeometry> Plot;
    protected readonly DirPoint<TPoint,TGeometry> Point;
    protected readonly Zenlelio.WELVIREL.Globals.ValueRepresentationFormatter DeviationValueFormatter;

    public FormPlotBaseTooltipCreator(GenericFormplotBase<TPlot,TPoint,TGeometry> plot, DirPoint<TPoint,TGeometry> point, Zenlelio.WELVIREL.Globals.ValueRepresentationFormatter deviationValueFormatter)
    {
        Plot = plot;
        Point = point;
        // Only the deviation formatter is checked for null, because CreateDelta needs it for every
        // point; plot and point are stored as given.
        this.DeviationValueFormatter = deviationValueFormatter ?? throw new ArgumentNullException(nameof(deviationValueFormatter));
    }

    protected virtual ITooltipEntry CreatePosition(DirPoint<TPoint,TGeometry> value)
    {
        return FormPlotTooltipFactory.CreatePositionGroup<FormplotBase>(value.Position);
    }

    protected virtual ITooltipEntry CreateDirection(DirPoint<TPoint,TGeometry> value)
    {
        return FormPlotTooltipFactory.CreateDirectionGroup<FormplotBase>(value.Direction);
    }

    protected virtual ITooltipEntry CreateDelta(DirPoint<TPoint,TGeometry> value)
    {
        // The shared deviation formatter is wrapped for the tooltip on each call, so the delta
        // line follows the formatter the element passed in.
        var tooltipValueFormatter = new ValueRepresentationTooltipValueFormatter(DeviationValueFormatter);
        return FormPlotTooltipFactory.CreateDeltaLine<FormplotBase>(value.Deviation, null, tooltipValueFormatter);
    }

    protected virtual ITooltipEntry CreateFallback(DirPoint<TPoint,TGeometry> value)
    {
        return FormPlotTooltipFactory.CreateNumericValueLine("FALLBACKLINE", "", value.Deviation);
    }

    protected virtual TooltipCollection CreateTooltipCollection(DirPoint<TPoint,TGeometry> value)
    {
        var result = new TooltipCollection();

        // The empty point gets an empty collection, with no general, tolerance or status entries.
        if (value == DirPoint<TPoint,TGeometry>.Empty)
            return result;

        var generalInfoLines = new List<TooltipLine>
        {
            FormPlotTooltipFactory.CreatePointNrLine<FormplotBase>(value.Value?.Index ?? 0, true)
        };

        if (value.Value != null)
        {
            // The characteristic line is only added when the segment belongs to a form plot; if
            // the plot lookup returns null, the name shown is an empty string.
            if (value.Value.Segment?.Formplot != null)
                generalInfoLines.Add(FormPlotTooltipFactory.CreateCharacteristicLine<FormplotBase>(Plot.GetPlot(value.Value.Segment)?.Name ?? ""));

            generalInfoLines.Add(FormPlotTooltipFactory.CreateSegmentLine<FormplotBase>(value.Value));
        }
        // Entries are appended in this fixed sequence: general group, tolerances, delta, fallback,
        // position, direction, then status, so subclasses change content but not placement.
        result.AddIfNotNull(TooltipFactory.CreateGroup<FormplotBase>(generalInfoLines, "GeneralInformation"));
        result.AddIfNotNull(CreateTolerances(value));
        result.AddIfNotNull(CreateDelta(value));
        result.AddIfNotNull(CreateFallback(value));
        result.AddIfNotNull(CreatePosition(value));
        result.AddIfNotNull(CreateDirection(value));
        // The status line is added with Add rather than AddIfNotNull, even when the point's value
        // is null.
        result.Add(FormPlotTooltipFactory.CreateStatusLine<FormplotBase>(value.Value));
        return result;
    }
        
    public ITooltipExtensionViewModel CreateExtension()
    {
        // No extension view model is supplied, so the tooltip consists only of the title and
        // collection.
        return null;
    }

    public virtual TooltipLine CreateTitle()
    {
        return FormPlotTooltipFactory.CreateTitle<FormplotBase>(Point.Value);
    }

    public virtual TooltipCollection CreateTooltipCollection()
    {
        // Uses the point passed to the constructor, so each creator serves exactly one point.
        return CreateTooltipCollection(Point);
    }
}
