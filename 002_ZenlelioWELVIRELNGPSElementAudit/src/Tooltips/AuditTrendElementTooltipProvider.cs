/*
 * Supplies trend element tooltips: an optional warning shape plus one rectangle per trend column
 * that has an average. Each rectangle is bound to its column's data. When shown, it builds its
 * tooltip through AuditTrendTooltipCreator, using the element's grouping type, previous-bundle
 * setting and decimal places. Trend column i is located in table column i + 1. Rectangles are
 * placed in plot coordinates, shifted by the coordinate system origin and then by the element's
 * global transform.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.Audit.Tooltips;

using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Zenlelio.WELVIREL.NGPS.Data.Tooltips;
using Zenlelio.WELVIREL.NGPS.Element.Tooltips;
using Zenlelio.WELVIREL.PiWeb.CodeStyleGuard;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;

[ReviewTargetVersion("7.2.0.0")]
public class AuditTrendElementTooltipProvider : GenericElementTooltipProvider<AuditTrendElement>
{
	public AuditTrendElementTooltipProvider()
	{
		this.TooltipPointDetermination = TooltipPointDetermination.ClosestDistanceOnShapeOutline;
	}

	private ElementTooltip GetTooltip(AuditTrendElement.TrendColumnData trendColumnData)
	{
		AuditTrendTooltipCreator tooltipCreator = new AuditTrendTooltipCreator(this.TooltipElement.GroupingType, this.TooltipElement.UsePreviousBundleAverage, trendColumnData, this.TooltipElement.DecimalPlacesCount);

		TooltipCollection tooltipEntries = tooltipCreator.CreateTooltipCollection();
		TooltipLine tooltipTitle = tooltipCreator.CreateTitle();
		return new ElementTooltip(tooltipEntries, tooltipTitle);
	}

	public override IEnumerable<TooltipShape> GetTooltipShapes(ToolTipShapesFilterType toolTipShapesFilterType = ToolTipShapesFilterType.All)
	{
		// With no trend columns, or any filter other than All, no shapes are returned.
		if (this.TooltipElement.TrendColumns.IsEmpty() || toolTipShapesFilterType != ToolTipShapesFilterType.All)
		{
			return Enumerable.Empty<TooltipShape>();
		}

		List<TooltipShape> shapes = new List<TooltipShape>();

		if (!string.IsNullOrEmpty(this.TooltipElement.Warning.Item1))
		{
			shapes.Add(AuditTooltipFactory.CreateWarningShape(this.TooltipElement.Warning.Item2, this.TooltipElement.Warning.Item1, this.TooltipElement.GlobalRenderTransform));
		}

		for (int i = 0; i < this.TooltipElement.TrendColumns.Count; i++)
		{
			AuditTrendElement.TrendColumnData columnData = this.TooltipElement.TrendColumns[i];

			// Columns without an average get no shape, but i still advances, so the column index
			// offset stays aligned.
			if (columnData.Average.HasValue)
			{
				Rect columnClientRect = this.TooltipElement.TableData.GetColumnBounds(i + 1);
				// The rectangle spans 20% to 80% of the column width. For example, left 100 and
				// width 50 give x from 110 to 140. Vertically it runs from the plot position of
				// the average to that of value 1.
				Point tl = new Point(columnClientRect.Left + columnClientRect.Width * 0.2, this.TooltipElement.GetPlotYPos(columnData.Average.Value));
				Point br = new Point(columnClientRect.Left + columnClientRect.Width * 0.8, this.TooltipElement.GetPlotYPos(1));

				// TransformGroup applies its children in order: first the shift by the origin's Y,
				// then the global render transform.
				TransformGroup transformGroup = new TransformGroup();
				transformGroup.Children.Add(new TranslateTransform(0, this.TooltipElement.CoordinateSystemOrigin.Y));
				transformGroup.Children.Add(this.TooltipElement.GlobalRenderTransform);

				shapes.Add(new TooltipRectangleShape<AuditTrendElement.TrendColumnData>(new Rect(tl, br), transformGroup.Value, columnData, this.GetTooltip));
			}
		}

		return shapes;

	}
}
