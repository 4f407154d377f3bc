/*
 * Supplies the tooltip shapes for a form plot element by turning each entry of the element's
 * position-to-value map into a point shape. Each shape carries its point value and a callback that
 * builds the tooltip through a creator from GetTooltipCreator. Subclasses override that method to
 * supply a specialised creator.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Element.Tooltips;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;
using Zenlelio.WELVIREL.PiWeb.Tooltips.ViewModels;
using PageUnit = Zenlelio.WELVIREL.Globals.PageUnit;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Tooltips;

public abstract class FormPlotBaseTooltipProvider<T, TPlot, TPoint, TGeometry> : GenericElementTooltipProvider<T> where T : GenericFormplotBase<TPlot,TPoint,TGeometry> where TPlot : Formplot<TPoint, TGeometry>, new() where TPoint : Point<TPoint, TGeometry>, new() where TGeometry : Geometry, new()
{
    protected FormPlotBaseTooltipProvider()
    {
        // Tooltips are matched by the nearest distance on a shape's outline rather than by its
        // area.
        TooltipPointDetermination = TooltipPointDetermination.ClosestDistanceOnShapeOutline;
    }

    public override IEnumerable<TooltipShape> GetTooltipShapes(ToolTipShapesFilterType toolTipShapesFilterType = ToolTipShapesFilterType.NearestSegment)
    {
        // No shapes are returned when the element has no mapped positions or when any filter other
        // than NearestSegment is requested.
        if (TooltipElement.PositionToValueMap.IsEmpty() || toolTipShapesFilterType != ToolTipShapesFilterType.NearestSegment)
            return [];

        // Map keys are in millimetres in element space and are converted to global coordinates;
        // the map value for the same key becomes the shape's point.
        return TooltipElement.PositionToValueMap.Keys.Select(point => new TooltipPointShape<DirPoint<TPoint,TGeometry>>(TooltipElement.Element2Global(new UnitPoint(point, PageUnit.Mm)), TooltipElement.PositionToValueMap[point], GetTooltip)).ToArray();
    }

    private ElementTooltip GetTooltip(DirPoint<TPoint,TGeometry> dirPoint)
    {
        // A new creator is made for every tooltip request, and the collection is built before the
        // title.
        var toolTipCreator = GetTooltipCreator(dirPoint);
        var tooltipCollection = toolTipCreator.CreateTooltipCollection();
        var title = toolTipCreator.CreateTitle();
        return new ElementTooltip(tooltipCollection, title, null, SizeToContent.WidthAndHeight);
    }

    protected virtual FormPlotBaseTooltipCreator<TPlot,TPoint,TGeometry> GetTooltipCreator(DirPoint<TPoint,TGeometry> point)
    {
        // The element serves as both plot and deviation formatter source, and the constructor
        // rejects a null formatter.
        return new FormPlotBaseTooltipCreator<TPlot,TPoint,TGeometry>(TooltipElement, point, TooltipElement.DeviationValueFormatter);
    }
}
