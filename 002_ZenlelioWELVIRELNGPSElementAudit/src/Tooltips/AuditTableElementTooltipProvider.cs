/*
 * Supplies hover tooltips for an audit table element: an optional warning shape plus one rectangle
 * over the first table column, carrying the current build phase. The rectangle's tooltip is built
 * by GetTooltip only when it is shown. GetTooltip picks a creator by supplier mode, feeding it
 * either the weighted audit functions or the data's audit parts. The element's grouping type, sort
 * mode and decimal places shape the result.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.Audit.Tooltips;

using System.Collections.Generic;
using System.Windows;
using Zenlelio.WELVIREL.NGPS.Data.Tooltips;
using Zenlelio.WELVIREL.NGPS.Element.Tooltips;
using Zenlelio.WELVIREL.PiWeb.CodeStyleGuard;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;

[ReviewTargetVersion("7.2.0.0")]
public class AuditTableElementTooltipProvider : GenericElementTooltipProvider<AuditTableElement>
{
	public AuditTableElementTooltipProvider()
	{
		this.TooltipPointDetermination = TooltipPointDetermination.ClosestDistanceOnShapeOutline;
	}

	private ElementTooltip GetTooltip(AuditBuildPhase buildPhase)
	{
		AuditBuildPhaseTooltipCreator tooltipCreator;
		// Outside supplier mode the functions come from CurrentBuildPhase, not from the argument.
		// Both match because the rectangle shape is bound to CurrentBuildPhase.
		if (!this.TooltipElement.SupplierMode)
		{
			tooltipCreator = new AuditBuildPhaseTooltipCreator(new[] { buildPhase }, this.TooltipElement.CurrentBuildPhase.GetWeightedAuditFunctions(this.TooltipElement.SortMode, this.TooltipElement.GroupingType == AuditFunctionGroupingType.FunctionGroup).ToArray(), this.TooltipElement.GroupingType == AuditFunctionGroupingType.FunctionGroup, this.TooltipElement.DecimalPlacesCount);
		}
		else
		{
			tooltipCreator = new AuditBuildPhaseTooltipCreator(new[] { buildPhase }, this.TooltipElement.Data?.AuditParts, this.TooltipElement.DecimalPlacesCount);
		}

		var tooltipEntries = tooltipCreator.CreateTooltipCollection();
		var tooltipTitle = tooltipCreator.CreateTitle();
		return new ElementTooltip(tooltipEntries, tooltipTitle);
	}

	public override IEnumerable<TooltipShape> GetTooltipShapes(ToolTipShapesFilterType toolTipShapesFilterType = ToolTipShapesFilterType.All)
	{
		// Without data, with an index of -1 or below, or for any filter other than All, no shapes
		// are offered.
		if (this.TooltipElement.Data == null || this.TooltipElement.AuditDataIndex <= -1 || toolTipShapesFilterType != ToolTipShapesFilterType.All)
		{
			return new TooltipShape[0];
		}

		// The capacity is 2 because at most a warning shape and one column shape are added.
		var shapes = new List<TooltipShape>(2);

		// Warning pairs the text (Item1) with its rectangle (Item2); an empty or null text means
		// no warning shape.
		if (!string.IsNullOrEmpty(this.TooltipElement.Warning.Item1))
		{
			shapes.Add(AuditTooltipFactory.CreateWarningShape(this.TooltipElement.Warning.Item2, this.TooltipElement.Warning.Item1, this.TooltipElement.GlobalRenderTransform));
		}

		if (this.TooltipElement.TableData != null)
		{
			// Only column 0 gets a shape, so hovering elsewhere in the table yields no build phase
			// tooltip.
			shapes.Add(new TooltipRectangleShape<AuditBuildPhase>(this.TooltipElement.TableData.GetColumnBounds(0), this.TooltipElement.GlobalRenderTransform.Value, this.TooltipElement.CurrentBuildPhase, this.GetTooltip));
		}

		return shapes;

	}
}
